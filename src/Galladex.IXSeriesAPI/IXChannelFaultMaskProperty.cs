/*
 * Combines several boolean fault-mask elements of one channel, one per enum value, into a single
 * switch. Each enum value becomes an IXChannelArrayItemProperty<bool> on the same DBKey and
 * channel. SetValue writes the same value to every element in turn. Each element's change
 * notification recomputes whether all elements are true, and ValueChanged is raised only when that
 * combined result flips. GetValue returns the cached result and does not read the device.
 */
using Galladex.Utilities;

namespace Galladex.IXSeriesAPI
{
    /// <summary>
    /// Represents a channel fault mask property in the IX Series API.
    /// </summary>
    public class IXChannelFaultMaskProperty
    {
        /// <summary>
        /// Stays false until a mask change notification arrives, even if every element is already
        /// true on the device.
        /// </summary>
        private bool maskStatus;

        public string MethodName
        {
            get
            {
                // The setter writes every element, so the first element stands for all of them
                // unless one was changed directly.
                if (masks.Count > 0)
                    return masks[0].MethodName;
                else
                    return "setIsChannelStateFlagCollected";
            }
            set
            {
                foreach (var mask in masks)
                {
                    mask.MethodName = value;
                }
            }
        }
        public string JsonInputName
        {
            get
            {
                // Elements start with an empty JsonInputName, so this returns "" once masks exist,
                // although SetValue then still sends the key "channel".
                if (masks.Count > 0)
                    return masks[0].JsonInputName;
                else
                    return "channel";
            }
            set
            {
                foreach (var mask in masks)
                {
                    mask.JsonInputName = value;
                }
            }
        }

        private List<IXChannelArrayItemProperty<bool>> masks = new List<IXChannelArrayItemProperty<bool>>();

        // Event lock object
        protected object eventLock = new object();

        /// <summary>
        /// Constructor for a single index.
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="path"></param>
        /// <param name="channelIdx"></param>
        /// <param name="index"></param>
        public IXChannelFaultMaskProperty(IXController controller, string path, int channelIdx, Enum index)
        {
            Init(controller, path, channelIdx, index);
        }

        /// <summary>
        /// Constructor for multiple indices.
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="path"></param>
        /// <param name="channelIdx"></param>
        /// <param name="indices"></param>
        public IXChannelFaultMaskProperty(IXController controller, string path, int channelIdx, Enum[] indices)
        {
            Init(controller, path, channelIdx, indices);
        }

        /// <summary>
        /// Constructor for multiple indices.
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="path"></param>
        /// <param name="channelIdx"></param>
        /// <param name="indices"></param>
        public IXChannelFaultMaskProperty(IXController controller, string path, int channelIdx, List<Enum> indices)
        {
            Init(controller, path, channelIdx, indices.ToArray());
        }

        private void Init(IXController controller, string path, int channelIdx, params Enum[] indices)
        {
            for (int i = 0; i < indices.Length; i++)
            {
                // DBKey is set in the initializer before the subscription on the next line,
                // because an element registers its device callback only for its first subscriber.
                // The enum's numeric value becomes the element index and GetDescription supplies
                // the index name. If that name is null or empty, the constructor throws
                // ArgumentNullException.
                masks.Add(new IXChannelArrayItemProperty<bool>(controller, Convert.ToInt32(indices[i]), indices[i].GetDescription(), channelIdx) { DBKey = path, MethodName = "setIsChannelStateFlagCollected" });
                masks[i].ValueChangedWithIndex += OnMaskChanged;
            }
        }

        public bool GetValue()
        {
            return maskStatus;
        }

        public async Task SetValue(bool value)
        {
            // Each element sends its own command and is awaited before the next, so an exception
            // stops the remaining writes.
            foreach (var mask in masks)
            {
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
