/*
 * Wraps one EQ filter, addressed by channel and filter index, that can belong to a user EQ, a
 * mic-input EQ or a net-input EQ. Three substring tests on path choose which family of method
 * names every property uses. The numeric properties clamp to the same ranges as the array EQ. Two
 * helpers turn enum choices into the string values of the type and slope properties.
 */
using DspUserEqType = Galladex.VZXSeriesAPI.DspUserEqType;
using Galladex.Utilities;

namespace Galladex.IXSeriesAPI;

public class DspUserEqFilter
{
    private IXFilterProperty<bool> bypass;
    public IIXProperty<bool> Bypass => bypass;

    private IXFilterProperty<string> filterType;
    public IIXProperty<string> FilterType => filterType;

    private IXFilterProperty<float> frequency;
    public IIXProperty<float> Frequency => frequency;

    private IXFilterProperty<float> gain;
    public IIXProperty<float> Gain => gain;

    private IXFilterProperty<float> qFactor;
    public IIXProperty<float> QFactor => qFactor;

    private IXFilterProperty<string> slope;
    public IIXProperty<string> Slope => slope;

    public DspUserEqFilter(IXController controller, string path, int channelIdx, int filterIdx)
    {
        // The three flags are computed once. "user" is tested before "micInput" and "netInput", so
        // a path containing "user" always gets the user EQ names, whatever else it contains.
        bool isArray = path.Contains("user");
        bool isMicInput = path.Contains("micInput");
        bool isNetInput = path.Contains("netInput");
        bypass = new IXFilterProperty<bool>(controller, channelIdx, filterIdx)
        {
            DBKey = path + "bypass",
            JsonPropertyName = "bypass"
        };
        // If path contains none of the three markers, no branch runs and MethodName is not
        // assigned here. The same holds for each property below.
        if (isArray)
            bypass.MethodName = "setUserEqBypass";
        else if (isMicInput)
            bypass.MethodName = "setMicInputEqBypass";
        else if(isNetInput)
            bypass.MethodName = "setNetInputEqBypass";

        filterType = new IXFilterProperty<string>(controller, channelIdx, filterIdx)
        {
            DBKey = path + "eqType",
            JsonPropertyName = "type"
        };
        if (isArray)
            filterType.MethodName = "setUserEqFilterType";
        else if (isMicInput)
            filterType.MethodName = "setMicInputEqFilterType";
        else if (isNetInput)
            filterType.MethodName = "setNetInputEqFilterType";

        // Frequency clamps to 20 through 20000 Hz, gain to -18 through 12 dB and Q to 0.4 through
        // 40, so a gain of 20 becomes 12.
        frequency = new IXFilterProperty<float>(controller, channelIdx, filterIdx)
        {
            DBKey = path + "frequency",
            JsonPropertyName = "frequency",
            CoerceValue = v => Math.Max(20f, Math.Min(20000f, v))
        };
        if (isArray)
            frequency.MethodName = "setUserEqFrequencyInHz";
        else if (isMicInput)
            frequency.MethodName = "setMicInputEqFrequencyInHz";
        else if (isNetInput)
            frequency.MethodName = "setNetInputEqFrequencyInHz";

        gain = new IXFilterProperty<float>(controller, channelIdx, filterIdx)
        {
            DBKey = path + "gain",
            JsonPropertyName = "gainInDb",
            CoerceValue = v => Math.Max(-18f, Math.Min(12f, v))
        };
        if (isArray)
            gain.MethodName = "setUserEqGainInDb";
        else if (isMicInput)
            gain.MethodName = "setMicInputEqGainInDb";
        else if (isNetInput)
            gain.MethodName = "setNetInputEqGainInDb";

        qFactor = new IXFilterProperty<float>(controller, channelIdx, filterIdx)
        {
            DBKey = path + "qFactor",
            JsonPropertyName = "quality",
            CoerceValue = v => Math.Max(0.4f, Math.Min(40f, v))
        };
        if (isArray)
            qFactor.MethodName = "setUserEqQuality";
        else if (isMicInput)
            qFactor.MethodName = "setMicInputEqQuality";
        else if (isNetInput)
            qFactor.MethodName = "setNetInputEqQuality";

        // Slope uses the JSON name "type", as filterType does, so the method names and DBKeys keep
        // them apart.
        slope = new IXFilterProperty<string>(controller, channelIdx, filterIdx)
        {
            DBKey = path + "slope",
            JsonPropertyName = "type"
        };
        if (isArray)
            slope.MethodName = "setUserEqSlope";
        else if (isMicInput)
            slope.MethodName = "setMicInputEqSlope";
        else if (isNetInput)
            slope.MethodName = "setNetInputEqSlope";
    }

    /// <summary>
    /// SetEqType takes the DspUserEqType imported from the VZX series namespace. Both helpers pass
    /// the enum's GetDescription string to SetValue.
    /// </summary>
    public async Task SetEqType(DspUserEqType type) => await filterType.SetValue(type.GetDescription());
    public async Task SetSlope(DspEqSlopeType type) => await slope.SetValue(type.GetDescription());
}
