using Galladex.Utilities;

#nullable enable

namespace Galladex.VZXSeriesAPI
{
    /// <summary>
    /// Represents a collection of VZX fault flag properties the will return true if any flags are true.
    /// </summary>
    public class VZXFaultFlagProperty
    {
        private List<VZXReadOnlyArrayItemProperty<bool>> flags = new List<VZXReadOnlyArrayItemProperty<bool>>();

        /// <summary>
        /// Cached OR of all flags. It starts false, so no event fires until some flag first becomes
        /// true.
        /// </summary>
        private bool flagStatus = false;

        /// <summary>
        /// Object used for lock <see cref="ValueChanged"/>.
        /// </summary>
        protected object eventLock = new object();

        /// <summary>
        /// Constructs this property with the given parameters.
        /// </summary>
        /// <param name="controller">Controller this property interfaces with.</param>
        /// <param name="path">Database path of the collection array..</param>
        /// <param name="index">Index of the flag item in the collection array.</param>
        public VZXFaultFlagProperty(VZXController controller, string path, Enum index) =>
            Init(controller, path, new List<Enum>() { index }.ToArray());

        /// <summary>
        /// Constructs this property with the given parameters.
        /// </summary>
        /// <param name="controller">Controller this property interfaces with.</param>
        /// <param name="path">Database path of the collection array..</param>
        /// <param name="indices">List containting the indicies of the flags in the collection array.</param>
        public VZXFaultFlagProperty(VZXController controller, string path, Enum[] indices) =>
            Init(controller, path, indices);

        /// <summary>
        /// Constructs this property with the given parameters.
        /// </summary>
        /// <param name="controller">Controller this property interfaces with.</param>
        /// <param name="path">Database path of the collection array..</param>
        /// <param name="indices">List containting the indicies of the flags in the collection array.</param>
        public VZXFaultFlagProperty(VZXController controller, string path, List<Enum> indices) =>
            Init(controller, path, indices.ToArray());

        /// <summary>
        /// Initializes this property with the given parameters.
        /// </summary>
        /// <param name="controller">Controller this property interfaces with.</param>
        /// <param name="path">Database path of the collection array..</param>
        /// <param name="indices">List containting the indicies of the flags in the collection array.</param>
        private void Init(VZXController controller, string path, params Enum[] indices)
        {
            for (int i = 0; i < indices.Length; ++i)
            {
                flags.Add(new VZXReadOnlyArrayItemProperty<bool>(controller, indices[i]) { DBKey = path });
                // Adding the first handler makes each item register its database callback.
                // flags[i] is the item just added because the list starts empty and Init runs
                // once.
                flags[i].ValueChangedWithIndex += OnFlagChanged;
            }
        }

        /// <summary>
        /// Returns <see langword="true" /> if any flags are <see langword="true" />.
        /// </summary>
        public bool? GetValue()
        {
            // Returns the cached status, not a fresh read. It stays false until at least one flag
            // change has been handled.
            return flagStatus;
        }

        /// <summary>
        /// Event handler for a fault flag value change.
        /// </summary>
        private void OnFlagChanged(object? sender, IndexedEventArgs<bool> e)
        {
            // Recomputes over every flag instead of using e, so the result holds whichever flag
            // changed and in whatever order changes arrive.
            bool anyFaultFlag = flags.Any(flag => flag.GetValue()!);

            // Raise only on a transition, so changes that leave the OR unchanged stay silent.
            if (flagStatus != anyFaultFlag)
            {
                flagStatus = anyFaultFlag;
                RaiseValueChangedEvent(flagStatus);
            }
        }

        /// <summary>
        /// This event is fired when the value of this property has changed.
        /// </summary>
        public event EventHandler<Galladex.Utilities.EventArgs<bool>>? ValueChanged;

        /// <summary>
        /// Raises the <see cref="ValueChanged"/> event with the <paramref name="value"/> as the event data.
        /// </summary>
        /// <param name="value">EventArgs to be raised in <see cref="ValueChanged"/></param>
        protected virtual void RaiseValueChangedEvent(bool value)
        {
            EventHandler<Galladex.Utilities.EventArgs<bool>>? handler;

            // Copy the delegate under the lock and invoke it outside, so handlers run without
            // holding the lock and a concurrent unsubscribe cannot null the field between check
            // and call.
            lock (eventLock)
            {
                handler = ValueChanged;
            }

            handler?.Invoke(this, new Galladex.Utilities.EventArgs<bool>(value));
        }
    }
}
