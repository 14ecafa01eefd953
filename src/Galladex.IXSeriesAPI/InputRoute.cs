/*
 * Sends a channel's input routing to the device as a list of route strings. Callers pass either a
 * ready string list or ChannelInputRoute values, which are turned into their descriptions first.
 * Both paths end in one SendCommand call carrying the channel index and the list.
 */
using Galladex.Utilities;

namespace Galladex.IXSeriesAPI
{
    public class InputRoute
        : IXChannelProperty<List<string>>
    {
        public InputRoute(IXController controller, int channelIdx) : base(controller, channelIdx)
        {
        }

        public override async Task SetValue(List<string> value)
        {
            if (string.IsNullOrEmpty(MethodName))
            {
                LogWarning("InputRoute: MethodName is not defined. Cannot set value.");
                return;
            }

            var args = new Dictionary<string, object>
            {
                { "channelIndex", channelIndex },
                { string.IsNullOrEmpty(JsonPropertyName) ? "value" : JsonPropertyName, value }
            };
            await controller.SendCommand(MethodName, args);
        }

        /// <summary>
        /// Each route becomes one description string and the order is kept, so three routes give a
        /// three-item list. A null or empty array only logs a warning.
        /// </summary>
        public async Task SetValue(params ChannelInputRoute[] routes)
        {
            if (routes == null || routes.Length == 0)
            {
                LogWarning("InputRoute: No routes given. Cannot set value.");
                return;
            }

            IEnumerable<string> inputRoutes = routes.Select(r => r.GetDescription());
            await SetValue(inputRoutes.ToList());
        }
    }
}
