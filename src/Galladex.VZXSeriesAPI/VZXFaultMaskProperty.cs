using Galladex.Utilities;

namespace Galladex.VZXSeriesAPI
{
    /// <summary>
    /// Represents a collection of VZX fault exclusion flag properties that will return true
    /// if and only if all flags in the collection are true.
    /// </summary>
    public class VZXFaultMaskProperty
    {
        /// <summary>
        /// Cached AND of all masks. It starts false even if every mask is already true, and stays
        /// so until a mask change is handled.
        /// </summary>
        bool maskStatus = false;

        private List<VZXArrayItemProperty<bool>> masks = new List<VZXArrayItemProperty<bool>>();

        /// <summary>
        /// Object used to lock <see cref="ValueChanged"/>.
        /// </summary>
        protected object eventLock = new object();

        /// <summary>
        /// Constructs this property with the given parameters.
        /// </summary>
        /// <param name="controller">Controller this property interfaces with.</param>
        /// <param name="path">Database path of the collection array.</param>
        /// <param name="index">Index of the mask in the collection array.</param>
        public VZXFaultMaskProperty(VZXController controller, string path, Enum index) =>
            Init(controller, path, new Enum[] { index });

        /// <summary>
        /// Constructs this property with the given parameters.
        /// </summary>
        /// <param name="controller">Controller this property interfaces with.</param>
        /// <param name="path">Database path of the collection array.</param>
        /// <param name="indices">List containting the indicies of the masks in the collection array.</param>
        public VZXFaultMaskProperty(VZXController controller, string path, Enum[] indices) =>
            Init(controller, path, indices);

        /// <summary>
        /// Constructs this property with the given parameters.
        /// </summary>
        /// <param name="controller">Controller this property interfaces with.</param>
        /// <param name="path">Database path of the collection array.</param>
        /// <param name="indices">List containting the indicies of the masks in the collection array.</param>
        public VZXFaultMaskProperty(VZXController controller, string path, List<Enum> indices) =>
            Init(controller, path, indices.ToArray());

        /// <summary>
        /// Initializes this property with the given parameters.
        /// </summary>
        /// <param name="controller">Controller this property interfaces with.</param>
        /// <param name="path">Database path of the collection array.</param>
        /// <param name="indices">List containting the indicies of the masks in the collection array.</param>
        private void Init(VZXController controller, string path, params Enum[] indices)
        {
            for (int i = 0; i < indices.Length; ++i)
            {
                // Each mask gets both its numeric index and its description, and writes go through
                // setIsDeviceStateFlagCollected.
                masks.Add(new VZXArrayItemProperty<bool>(controller, Convert.ToInt32(indices[i]), indices[i].GetDescription())
                {
                    DBKey = path,
                    MethodName = "setIsDeviceStateFlagCollected",
                });

                // Adding the first handler makes each item register its database callback, so
                // changes from the device reach OnMaskChanged.
                masks[i].ValueChangedWithIndex += OnMaskChanged;
            }
        }

        /// <summary>
        /// Returns <see langword="true" /> if all masks are <see langword="true" />.
        /// </summary>
        public bool GetValue() => maskStatus;

        /// <summary>
        /// Sets all masks in the collection to <paramref name="value"/>
        /// </summary>
        public async Task SetValue(bool value)
        {
            // Masks are written one after another. If a send throws, the remaining masks are not
            // written and the earlier ones keep the new value.
            foreach (var mask in masks)
            {
                await mask.SetValue(value);
            }
        }

        /// <summary>
        /// Event handler for a fault mask value change.
        /// </summary>
        private void OnMaskChanged(object? sender, IndexedEventArgs<bool> e)
        {
            // All over an empty list is true, but with no masks no change ever fires, so the value
            // then stays false.
            bool allMasks = masks.All(mask => mask.GetValue());

            // Raise only on a transition, so changes that leave the AND unchanged stay silent.
            if (maskStatus != allMasks)
            {
                maskStatus = allMasks;
                RaiseValueChangedEvent(maskStatus);
            }
        }

        /// <summary>
        /// This event is fired when the value of this property has changed.
        /// </summary>
        public event EventHandler<Utilities.EventArgs<bool>>? ValueChanged;

        /// <summary>
        /// Raises the <see cref="ValueChanged"/> event with the <paramref name="value"/> as the event data.
        /// </summary>
        /// <param name="value">EventArgs to be raised in <see cref="ValueChanged"/></param>
        protected virtual void RaiseValueChangedEvent(bool value)
        {
            EventHandler<Utilities.EventArgs<bool>>? handler;

            // Copy the delegate under the lock and invoke it outside, so handlers run without
            // holding the lock.
            lock (eventLock)
            {
                handler = ValueChanged;
            }

            handler?.Invoke(this, new Utilities.EventArgs<bool>(value));
        }
    }
}
