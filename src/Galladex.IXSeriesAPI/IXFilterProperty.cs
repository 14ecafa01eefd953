/*
 * Writes a setting that belongs to one filter of one channel and sends both numbers with every
 * command.
 */
namespace Galladex.IXSeriesAPI
{
    /// <summary>
    /// Represents a property in the IX Series API that can be read and written to a filter.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class IXFilterProperty<T> : IXChannelProperty<T>
    {
        protected int filterIndex;
        public IXFilterProperty(IXController controller, int channelIdx, int filterIdx) : base(controller, channelIdx)
        {
            // The base constructor runs first, so a negative channel is reported before a negative
            // filter.
            if (filterIdx < 0)
            {
                throw new ArgumentOutOfRangeException("Filter index cannot be negative.");
            }

            filterIndex = filterIdx;
        }

        public override async Task SetValue(T value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value", "Value cannot be null.");
            }
            // As in the base class, coercion happens only after the null check.
            if (CoerceValue != null)
            {
                value = CoerceValue(value);
            }
            if (string.IsNullOrEmpty(MethodName))
            {
                LogWarning("IXFilterProperty: MethodName is not defined. Cannot set value.");
                return;
            }

            // Both index keys are fixed; only the value key can be renamed. Example: channel 1,
            // filter 3 and value 2.0 send {"channelIndex": 1, "filterIndex": 3, "value": 2.0}.
            Dictionary<string, Object> parameters = new Dictionary<string, Object>
            {
                { "channelIndex", channelIndex },
                { "filterIndex", filterIndex },
                { string.IsNullOrEmpty(JsonPropertyName)? "value":JsonPropertyName,  value }
            };

            await controller.SendCommand(MethodName, parameters);
        }
    }
}
