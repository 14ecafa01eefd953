/*
 * Holds the bypass, cutoff frequency and slope of one channel's high-pass filter, choosing
 * mic-input or net-input method names by whether path contains "micInput". Slope is stored as a
 * string, and SetSlope converts the enum type imported from the VZX series namespace into that
 * string.
 */
using DspHipassSlopeType = Galladex.VZXSeriesAPI.DspHipassSlopeType;
using Galladex.Utilities;

namespace Galladex.IXSeriesAPI;

public class DspHipassFilter
{
    private IXChannelProperty<bool> bypass;
    public IIXProperty<bool> Bypass => bypass;

    private IXChannelProperty<float> frequency;
    public IIXProperty<float> Frequency => frequency;

    private IXChannelProperty<string> slope;
    public IIXProperty<string> Slope => slope;

    public DspHipassFilter(IXController controller, string path, int channelIdx)
    {
        // Any path lacking "micInput" gets the net-input method names.
        bool isMicInput = path.Contains("micInput");
        bypass = new IXChannelProperty<bool>(controller, channelIdx)
        {
            DBKey = path + "bypass",
            JsonPropertyName = "bypass"
        };
        if (isMicInput)
            bypass.MethodName = "setMicInputHipassBypass";
        else
            bypass.MethodName = "setNetInputHipassBypass";

        // Frequency clamps to 20 through 20000 Hz and uses the JSON name "freq", shorter than the
        // "frequency" used by the EQ filter classes.
        frequency = new IXChannelProperty<float>(controller, channelIdx)
        {
            DBKey = path + "frequency",
            JsonPropertyName = "freq",
            CoerceValue = v => Math.Max(20f, Math.Min(20000f, v))
        };
        if (isMicInput)
            frequency.MethodName = "setMicInputHipassFrequency";
        else
            frequency.MethodName = "setNetInputHipassFrequency";

        // Slope has no clamp, and SetSlope below supplies its value from the enum's description.
        slope = new IXChannelProperty<string>(controller, channelIdx)
        {
            DBKey = path + "slope",
            JsonPropertyName = "slope"
        };
        if (isMicInput)
        {
            slope.MethodName = "setMicInputHipassSlopeType";
        }
        else
            slope.MethodName = "setNetInputHipassSlopeType";
    }

    /// <summary>
    /// The enum member's GetDescription string is what becomes the slope value.
    /// </summary>
    public async Task SetSlope(DspHipassSlopeType type) => await slope.SetValue(type.GetDescription());
}
