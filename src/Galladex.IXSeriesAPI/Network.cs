/*
 * Groups network settings: the writable mode and multicast whitelist, plus read-only primary and
 * secondary interfaces. Every key is built by appending to the same path prefix.
 */
using Galladex.Utilities;

namespace Galladex.IXSeriesAPI
{
    public class Network
    {
        private IXProperty<string> mode;
        private IXProperty<List<string>> multicastWhiteList;
        private NetworkInterface primary;
        private NetworkInterface secondary;


        public IIXProperty<string> Mode { get => mode; }
        public IIXProperty<List<string>> MulticastWhiteList { get => multicastWhiteList; }
        public NetworkInterface Primary { get => primary; }
        public NetworkInterface Secondary { get => secondary; }

        public Network(IXController controller, string path)
        {
            mode = new(controller)
            {
                DBKey = $"{path}mode",
                MethodName = "setNetworkMode",
                JsonPropertyName = "mode",
                Formatter = v => v switch
                {
                    "NM_GLITCHFREE" => "Glitchfree",
                    "NM_TRANSPARENT" => "Transparent",
                    _ => "Unknown",
                }
            };

            multicastWhiteList = new(controller)
            {
                DBKey = $"{path}multicastWhiteList",
                MethodName = "setNetworkMulticastWhitelist",
            };

            // Each interface gets its own sub-path, so a prefix P gives keys under P + "primary/"
            // and P + "secondary/".
            primary = new(controller, $"{path}primary/");
            secondary = new(controller, $"{path}secondary/");
        }

        /// <summary>
        /// Converts the enum to its description string and writes it through the mode property. It
        /// therefore goes out as setNetworkMode with a "mode" argument, like a direct write.
        /// </summary>
        public async Task SetNetworkMode(NetworkMode mode)
        {
            await this.mode.SetValue(mode.GetDescription());
        }
    }
}
