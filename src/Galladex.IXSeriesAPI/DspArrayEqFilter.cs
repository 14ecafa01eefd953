/*
 * Wraps one filter of an array EQ, addressed by both a channel index and a filter index, as
 * property objects with fixed array-EQ method names, so no test on path is needed. Two helper
 * methods turn enum choices into the strings held by the type and slope properties.
 */
using Galladex.Utilities;

namespace Galladex.IXSeriesAPI;

public class DspArrayEqFilter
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

    /// <summary>
    /// Every property gets the same channelIdx and filterIdx pair, so one instance stands for one
    /// filter slot. Each DBKey is path plus a suffix, such as "eqType" for the filter type.
    /// </summary>
    public DspArrayEqFilter(IXController controller, string path, int channelIdx, int filterIdx)
    {
        bypass = new IXFilterProperty<bool>(controller, channelIdx, filterIdx)
        {
            DBKey = path + "bypass",
            MethodName = "setArrayEqBypass",
            JsonPropertyName = "bypass"
        };

        filterType = new IXFilterProperty<string>(controller, channelIdx, filterIdx)
        {
            DBKey = path + "eqType",
            MethodName = "setArrayEqFilterType",
            JsonPropertyName = "type"
        };

        // Frequency clamps to 20 through 20000 Hz: 15 becomes 20 and 25000 becomes 20000.
        frequency = new IXFilterProperty<float>(controller, channelIdx, filterIdx)
        {
            DBKey = path + "frequency",
            MethodName = "setArrayEqFrequencyInHz",
            JsonPropertyName = "frequency",
            CoerceValue = v => Math.Max(20f, Math.Min(20000f, v))
        };

        // The gain range is asymmetric, -18 to +12 dB, so -24 becomes -18 and 15 becomes 12.
        gain = new IXFilterProperty<float>(controller, channelIdx, filterIdx)
        {
            DBKey = path + "gain",
            MethodName = "setArrayEqGainInDb",
            JsonPropertyName = "gainInDb",
            CoerceValue = v => Math.Max(-18f, Math.Min(12f, v))
        };

        // Q clamps to 0.4 through 40, so 0.1 becomes 0.4.
        qFactor = new IXFilterProperty<float>(controller, channelIdx, filterIdx)
        {
            DBKey = path + "qFactor",
            MethodName = "setArrayEqQuality",
            JsonPropertyName = "quality",
            CoerceValue = v => Math.Max(0.4f, Math.Min(40f, v))
        };

        // Slope uses the JSON name "type", the same name filterType uses, so the method name and
        // DBKey are what separate the two.
        slope = new IXFilterProperty<string>(controller, channelIdx, filterIdx)
        {
            DBKey = path + "slope",
            MethodName = "setArrayEqSlope",
            JsonPropertyName = "type"
        };
    }

    /// <summary>
    /// Both setters convert the enum with GetDescription and pass that string to SetValue, so each
    /// enum member's description text is the value that gets set.
    /// </summary>
    public async Task SetEqType(DspArrayEqType type) => await filterType.SetValue(type.GetDescription());
    public async Task SetSlope(DspEqSlopeType type) => await slope.SetValue(type.GetDescription());
}
