using Galladex.Utilities;

namespace Galladex.IXSeriesAPI
{
    /// <summary>
    /// Represents a fault flag property in the IX Series API.
    /// </summary>
    public class IXFaultFlagProperty
    {
        /// <summary>
        /// Starts false, so no event fires until some flag first reads true. With no indices it
        /// stays false forever.
        /// </summary>
        private bool flagStatus;
        private List<IXReadOnlyArrayItemProperty<bool>> flags = new List<IXReadOnlyArrayItemProperty<bool>>();

        // Event lock object
        protected object eventLock = new object();

        /// <summary>
        /// Constructor for a single index.
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="path"></param>
        /// <param name="index"></param>
        public IXFaultFlagProperty(IXController controller, string path, Enum index)
        {
            Init(controller, path, index);
        }

        /// <summary>
        /// Constructor for multiple indices.
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="path"></param>
        /// <param name="indices"></param>
        public IXFaultFlagProperty(IXController controller, string path, Enum[] indices)
        {
            Init(controller, path, indices);
        }

        /// <summary>
        /// Constructor for multiple indices.
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="path"></param>
        /// <param name="indices"></param>
        public IXFaultFlagProperty(IXController controller, string path, List<Enum> indices)
        {
            Init(controller, path, indices.ToArray());
        }

        private void Init(IXController controller, string path, params Enum[] indices)
        {
            for (int i = 0; i < indices.Length; i++)
            {
                flags.Add(new IXReadOnlyArrayItemProperty<bool>(controller, indices[i]) { DBKey = path });
                // flags[i] is the item just added only because the list starts empty and Init runs
                // once per instance.
                flags[i].ValueChangedWithIndex += OnFlagChanged;
            }
        }

        public bool? GetValue()
        {
            return flagStatus;
        }

        private void OnFlagChanged(object? sender, IndexedEventArgs<bool> e)
        {
            // Recomputed over every flag rather than read from e, so the result is the OR of all
            // flags. Only a value equal to true counts.
            bool atLeastOneTrue = flags.Any(flag => flag.GetValue() == true);

            // Raised only when the combined value flips, not on every flag change.
            if (flagStatus != atLeastOneTrue)
            {
                flagStatus = atLeastOneTrue;
                RaiseValueChangedEvent(flagStatus);
            }
        }

        public event EventHandler<Utilities.EventArgs<bool>>? ValueChanged;

        protected virtual void RaiseValueChangedEvent(bool value)
        {
            EventHandler<Utilities.EventArgs<bool>>? handler = null;
            lock (eventLock)
            {
                handler = ValueChanged;
            }
            // Invoked outside the lock so handlers never run while eventLock is held.
            handler?.Invoke(this, new Utilities.EventArgs<bool>(value));
        }
    }
}
