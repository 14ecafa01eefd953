/*
 * Combines several device-level boolean fault-mask elements, one per enum value, into a single
 * switch. Each enum value becomes an IXArrayItemProperty<bool> on the shared DBKey with the method
 * setIsDeviceStateFlagCollected. SetValue writes the same value to each element in turn. Every
 * element change recomputes whether all elements are true, and ValueChanged is raised only when
 * that result flips.
 */
using Galladex.Utilities;

namespace Galladex.IXSeriesAPI
{
    /// <summary>
    /// Represents a fault mask property in the IX Series API.
    /// </summary>
    public class IXFaultMaskProperty
    {
        /// <summary>
        /// Cached combined result that GetValue returns; it stays false until the first element
        /// notification.
        /// </summary>
        private bool maskStatus;
        private List<IXArrayItemProperty<bool>> masks = new List<IXArrayItemProperty<bool>>();

        // Event lock object
        protected object eventLock = new object();

        /// <summary>
        /// Constructor for a single index.
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="path"></param>
        /// <param name="index"></param>
        public IXFaultMaskProperty(IXController controller, string path, Enum index)
        {
            Init(controller, path, index);
        }

        /// <summary>
        /// Constructor for multiple indices.
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="path"></param>
        /// <param name="indices"></param>
        public IXFaultMaskProperty(IXController controller, string path, Enum[] indices)
        {
            Init(controller, path, indices);
        }

        /// <summary>
        /// Constructor for multiple indices.
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="path"></param>
        /// <param name="indices"></param>
        public IXFaultMaskProperty(IXController controller, string path, List<Enum> indices)
        {
            Init(controller, path, indices.ToArray());
        }

        private void Init(IXController controller, string path, params Enum[] indices)
        {
            for (int i = 0; i < indices.Length; i++)
            {
                // DBKey is assigned before subscribing because an element registers with the
                // controller data only for its first subscriber. If an enum's GetDescription is
                // null or empty, the element constructor throws.
                masks.Add(new IXArrayItemProperty<bool>(controller, Convert.ToInt32(indices[i]), indices[i].GetDescription()) { DBKey = path, MethodName = "setIsDeviceStateFlagCollected" });
                masks[i].ValueChangedWithIndex += OnMaskChanged;
            }
        }

        public bool GetValue()
        {
            return maskStatus;
        }

        public async Task SetValue(bool value)
        {
            foreach (var mask in masks)
            {
                // Each element sends its own command and is awaited before the next, so an
                // exception stops the remaining writes.
                await mask.SetValue(value);
            }
        }

        private void OnMaskChanged(object? sender, IndexedEventArgs<bool> e)
        {
            bool allMasksSet = masks.All(mask => mask.GetValue());

            // Only a flip of the combined value raises the event, so toggling one element while
            // another stays false raises nothing.
            if (maskStatus != allMasksSet)
            {
                maskStatus = allMasksSet;
                RaiseValueChangedEvent(maskStatus);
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
            handler?.Invoke(this, new Utilities.EventArgs<bool>(value));
        }
    }
}
