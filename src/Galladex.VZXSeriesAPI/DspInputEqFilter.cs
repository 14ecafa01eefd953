/*
 * Models one band of an input's parametric EQ. Six properties live under path + "eq/{filterIdx}/",
 * and filterIdx also goes to each property together with the input index and type. InputBase
 * builds four such bands, indexed 0..3. The string eqType and slope properties are meant to be set
 * through SetEqType and SetSlope, which turn enums into their description strings.
 */
using Galladex.Transport;
using Galladex.Utilities;

namespace Galladex.VZXSeriesAPI;

public class DspInputEqFilter
{
    private VZXInputFilterProperty<bool> bypass;
    private VZXInputFilterProperty<string> eqType;
    private VZXInputFilterProperty<float> frequency;
    private VZXInputFilterProperty<float> gain;
    private VZXInputFilterProperty<float> qFactor;
    private VZXInputFilterProperty<string> slope;

    public IVZXProperty<bool> Bypass => this.bypass;
    public IVZXProperty<string> EqType => this.eqType;
    public IVZXProperty<float> Frequency => this.frequency;
    public IVZXProperty<float> Gain => this.gain;
    public IVZXProperty<float> QFactor => this.qFactor;
    public IVZXProperty<string> Slope => this.slope;

    /// <summary>
    /// filterIdx appears both in the key segment and as the property's own index, so band 2 of an
    /// input stores under path + "eq/2/".
    /// </summary>
    public DspInputEqFilter(VZXController controller, string path, int inputIdx, InputType inputType, int filterIdx)
    {
        this.bypass = new VZXInputFilterProperty<bool>(controller, inputIdx, inputType, filterIdx)
        {
            DBKey = $"{path}eq/{filterIdx}/bypass",
            MethodName = "setInputEqBypass",
            JsonPropertyName = "bypass",
        };
        this.eqType = new VZXInputFilterProperty<string>(controller, inputIdx, inputType, filterIdx)
        {
            DBKey = $"{path}eq/{filterIdx}/eqType",
            MethodName = "setInputEqType",
            JsonPropertyName = "eqType",
        };
        this.frequency = new VZXInputFilterProperty<float>(controller, inputIdx, inputType, filterIdx)
        {
            DBKey = $"{path}eq/{filterIdx}/frequency",
            MethodName = "setInputEqFrequency",
            JsonPropertyName = "frequency",
            CoerceValue = v => Math.Max(20f, Math.Min(20000f, v)),
        };
        // Gain range is asymmetric, -18..12: 15 becomes 12 and -20 becomes -18.
        this.gain = new VZXInputFilterProperty<float>(controller, inputIdx, inputType, filterIdx)
        {
            DBKey = $"{path}eq/{filterIdx}/gain",
            MethodName = "setInputEqGain",
            JsonPropertyName = "gain",
            CoerceValue = v => Math.Max(-18f, Math.Min(12f, v)),
        };
        // Clamps Q to 0.4..40, so 0 becomes 0.4.
        this.qFactor = new VZXInputFilterProperty<float>(controller, inputIdx, inputType, filterIdx)
        {
            DBKey = $"{path}eq/{filterIdx}/qFactor",
            MethodName = "setInputEqQFactor",
            JsonPropertyName = "qFactor",
            CoerceValue = v => Math.Max(0.4f, Math.Min(40f, v)),
        };
        this.slope = new VZXInputFilterProperty<string>(controller, inputIdx, inputType, filterIdx)
        {
            DBKey = $"{path}eq/{filterIdx}/slope",
            MethodName = "setInputEqSlope",
            JsonPropertyName = "slope",
        };
    }

    /// <summary>
    /// Takes the same DspUserEqType enum as the line-output EQ and writes its description string to
    /// eqType.
    /// </summary>
    public async Task SetEqType(DspUserEqType type)
    {
        await this.eqType.SetValue(type.GetDescription());
    }

    /// <summary>
    /// Writes the DspEqSlopeType description string to the slope property.
    /// </summary>
    public async Task SetSlope(DspEqSlopeType type)
    {
        await this.slope.SetValue(type.GetDescription());
    }
}
