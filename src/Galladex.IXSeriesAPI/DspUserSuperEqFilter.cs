/*
 * Wraps one user super EQ filter, addressed by channel and filter index, with fixed method names,
 * so no test on path is needed. Besides the settings of a plain EQ filter, it carries a second
 * frequency and Q pair, each with its own DBKey suffix and method name. Two helpers turn enum
 * choices into the strings of the type and slope properties.
 */
using Galladex.Utilities;

namespace Galladex.IXSeriesAPI;

public class DspUserSuperEqFilter
{
    private IXFilterProperty<bool> bypass;
    public IIXProperty<bool> Bypass => bypass;

    private IXFilterProperty<string> eqType;
    public IIXProperty<string> EqType => eqType;

    private IXFilterProperty<float> frequency;
    public IIXProperty<float> Frequency => frequency;

    private IXFilterProperty<float> gain;
    public IIXProperty<float> Gain => gain;

    private IXFilterProperty<float> qFactor;
    public IIXProperty<float> QFactor => qFactor;

    private IXFilterProperty<string> slope;
    public IIXProperty<string> Slope => slope;

    private IXFilterProperty<float> frequency2;
    public IIXProperty<float> Frequency2 => frequency2;

    private IXFilterProperty<float> qFactor2;
    public IIXProperty<float> QFactor2 => qFactor2;
    
    /// <summary>
    /// Each DBKey is path plus a suffix, such as path + "frequency2" for the second frequency.
    /// </summary>
    public DspUserSuperEqFilter(IXController controller, string path, int channelIdx, int filterIdx)
    {
        bypass = new IXFilterProperty<bool>(controller, channelIdx, filterIdx)
        {
            DBKey = path + "bypass",
            MethodName = "setUserSuperEqBypass",
            JsonPropertyName = "bypass"
        };

        eqType = new IXFilterProperty<string>(controller, channelIdx, filterIdx)
        {
            DBKey = path + "eqType",
            MethodName = "setUserSuperEqFilterType",
            JsonPropertyName = "type"
        };

        frequency = new IXFilterProperty<float>(controller, channelIdx, filterIdx)
        {
            DBKey = path + "frequency",
            MethodName = "setUserSuperEqFrequencyInHz",
            JsonPropertyName = "frequency",
            CoerceValue = v => Math.Max(20f, Math.Min(20000f, v))
        };

        gain = new IXFilterProperty<float>(controller, channelIdx, filterIdx)
        {
            DBKey = path + "gain",
            MethodName = "setUserSuperEqGainInDb",
            JsonPropertyName = "gainInDb",
            CoerceValue = v => Math.Max(-18f, Math.Min(12f, v))
        };

        qFactor = new IXFilterProperty<float>(controller, channelIdx, filterIdx)
        {
            DBKey = path + "qFactor",
            MethodName = "setUserSuperEqQuality",
            JsonPropertyName = "quality",
            CoerceValue = v => Math.Max(0.4f, Math.Min(40f, v))
        };

        slope = new IXFilterProperty<string>(controller, channelIdx, filterIdx)
        {
            DBKey = path + "slope",
            MethodName = "setUserSuperEqSlope",
            JsonPropertyName = "type"
        };

        // The second frequency has the same 20 to 20000 Hz clamp and the same JSON name
        // "frequency" as the first, so only the method name and DBKey separate them.
        frequency2 = new IXFilterProperty<float>(controller, channelIdx, filterIdx)
        {
            DBKey = path + "frequency2",
            MethodName = "setUserSuperEqFrequencyInHz2",
            JsonPropertyName = "frequency",
            CoerceValue = v => Math.Max(20f, Math.Min(20000f, v))
        };

        // Likewise, the second Q repeats the first's JSON name "quality" and its 0.4 to 40 clamp,
        // so 50 becomes 40.
        qFactor2 = new IXFilterProperty<float>(controller, channelIdx, filterIdx)
        {
            DBKey = path + "qFactor2",
            MethodName = "setUserSuperEqQuality2",
            JsonPropertyName = "quality",
            CoerceValue = v => Math.Max(0.4f, Math.Min(40f, v))
        };
    }

    /// <summary>
    /// The enum's GetDescription string becomes the value. DspUserSuperEqType is used unaliased,
    /// unlike the user EQ, which imports its type from the VZX series namespace.
    /// </summary>
    public async Task SetEqType(DspUserSuperEqType type) => await eqType.SetValue(type.GetDescription());
    public async Task SetSlope(DspEqSlopeType type) => await slope.SetValue(type.GetDescription());
}
