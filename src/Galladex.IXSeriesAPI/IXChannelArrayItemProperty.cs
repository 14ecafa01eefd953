
/*
 * Extends the array-item writer with a channel number, so SetValue addresses one element on one
 * channel. The base constructors validate the element index and this class validates the channel.
 * SetValue repeats the base steps and adds the channel to the parameters.
 */
namespace Galladex.IXSeriesAPI
{
    public class IXChannelArrayItemProperty<T> : IXArrayItemProperty<T>
    {
        protected int channel;
        /// <summary>
        /// Parameter key for the channel; when it is empty, SetValue uses "channel".
        /// </summary>
        public string JsonInputName { get; set; } = "";

        public IXChannelArrayItemProperty(IXController controller, int itemIdx, int channelIdx)
            : base(controller, itemIdx)
        {
            // Runs after the base constructor has already rejected a negative item index.
            if (channelIdx < 0)
            {
                throw new ArgumentOutOfRangeException("channelIdx", "Channel index cannot be negative.");
            }
            channel = channelIdx;
        }

        public IXChannelArrayItemProperty(IXController controller, int itemIdx, string itemIdxName, int channelIdx)
            : base(controller, itemIdx, itemIdxName)
        {
            if (channelIdx < 0)
            {
                throw new ArgumentOutOfRangeException("channelIdx", "Channel index cannot be negative.");
            }
            channel = channelIdx;
        }

        public override async Task SetValue(T value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value", "Value cannot be null.");
            }

            if (CoerceValue != null)
            {
                value = CoerceValue(value);
            }

            if (string.IsNullOrEmpty(MethodName))
            {
                LogWarning("MethodName is not defined. Cannot set value.");
                return;
            }

            // Example: item 2, channel 1, default names and value true give {"index": 2,
            // "channel": 1, "value": true}.
            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                { string.IsNullOrEmpty(JsonIndexName) ? "index" : JsonIndexName, string.IsNullOrEmpty(indexName) ? index : indexName },
                { string.IsNullOrEmpty(JsonInputName) ? "channel" : JsonInputName, channel },
                { string.IsNullOrEmpty(JsonPropertyName) ? "value" : JsonPropertyName, value }
            };

            await controller.SendCommand(MethodName, parameters);
        }
    }
}
