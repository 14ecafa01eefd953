
/*
 * Writes a setting that belongs to one channel and sends the channel number with every command;
 * reading and notifications are inherited unchanged.
 */
namespace Galladex.IXSeriesAPI
{
    /// <summary>
    /// Represents a property in the IX Series API that can be read and written to a channel.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class IXChannelProperty<T> : IXProperty<T>
    {
        /// <summary>
        /// Fixed at construction. SetValue always sends it under the key "channelIndex", which,
        /// unlike the value key, cannot be renamed.
        /// </summary>
        protected int channelIndex;
        public IXChannelProperty(IXController controller, int channelIdx) : base(controller)
        {
            if (channelIdx < 0)
            {
                throw new ArgumentOutOfRangeException("Channel index cannot be negative.");
            }
            channelIndex = channelIdx;
        }

        public override async Task SetValue(T value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value", "Value cannot be null.");
            }
            // Coercion runs after the null check, so CoerceValue receives only non-null input.
            if (CoerceValue != null)
            {
                value = CoerceValue(value);
            }
            if (string.IsNullOrEmpty(MethodName))
            {
                LogWarning("IXChannelProperty: MethodName is not defined. Cannot set value.");
                return;
            }

            // Example: channel 2 and value 0.5 with no JsonPropertyName send {"channelIndex": 2,
            // "value": 0.5}.
            Dictionary<string, Object> parameters = new Dictionary<string, Object>
            {
                { "channelIndex", channelIndex },
                { string.IsNullOrEmpty(JsonPropertyName)? "value" : JsonPropertyName, value }
            };

            await controller.SendCommand(MethodName, parameters);
        }
    }
}
