/*
 * Exposes one network output's name, source route and pilot tone as channel properties keyed under
 * the given path. The route is stored as a string, and SetNetOutputInputRoute converts a
 * NetOutputInputRoute with GetDescription() before setting it.
 */
using Galladex.Utilities;

namespace Galladex.IXSeriesAPI;

public class NetOutput
{
    private IXChannelProperty<string> name;
    private IXChannelProperty<string> inputRoute;
    private IXChannelProperty<bool> pilotToneActive;
    private IXChannelProperty<float> pilotToneLevelInDb;

    public IIXProperty<string> Name => name;
    public IIXProperty<string> InputRoute => inputRoute;
    public IIXProperty<bool> PilotToneActive => pilotToneActive;
    public IIXProperty<float> PilotToneLevelInDb => pilotToneLevelInDb;

    public NetOutput(IXController controller, string path, int channelIdx)
    {
        name = new IXChannelProperty<string>(controller, channelIdx)
        {
            DBKey = $"{path}name",
            MethodName = "setNetOutputName",
            JsonPropertyName = "name"
        };
        // The JSON name is 'source' although the key is 'inputRoute'.
        inputRoute = new IXChannelProperty<string>(controller, channelIdx)
        {
            DBKey = $"{path}inputRoute",
            MethodName = "setNetOutputInputRoute",
            JsonPropertyName = "source"
        };
        pilotToneActive = new IXChannelProperty<bool>(controller, channelIdx)
        {
            DBKey = $"{path}pilotToneActive",
            MethodName = "setPilotToneActive",
            JsonPropertyName = "value"
        };
        // The pilot level clamps to -80..0 dB, so +3 becomes 0. It is shown with no decimals, so
        // -20.4 reads '-20 dB'. Both pilot properties send their value under the JSON name
        // 'value'.
        pilotToneLevelInDb = new IXChannelProperty<float>(controller, channelIdx)
        {
            DBKey = $"{path}pilotToneLevelInDb",
            MethodName = "setPilotToneLevel",
            JsonPropertyName = "value",
            CoerceValue = v => Math.Max(-80f, Math.Min(0f, v)),
            Formatter = v => $"{v:F0} dB"
        };
    }

    public async Task SetNetOutputInputRoute(NetOutputInputRoute source) => await inputRoute.SetValue(source.GetDescription());
}
