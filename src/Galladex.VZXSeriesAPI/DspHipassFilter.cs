/*
 * Models one input's high-pass filter as three properties under path + "hipass/", all sharing the
 * controller, input index and input type. Frequency is clamped, and the string slope is written
 * through SetSlope from a typed enum.
 */
using Galladex.Transport;
using Galladex.Utilities;

namespace Galladex.VZXSeriesAPI;

public class DspHipassFilter
{
    private VZXInputProperty<bool> bypass;
    private VZXInputProperty<float> frequency;
    private VZXInputProperty<string> slope;

    public IVZXProperty<bool> Bypass => this.bypass;
    public IVZXProperty<float> Frequency => this.frequency;
    public IVZXProperty<string> Slope => this.slope;

    public DspHipassFilter(VZXController controller, string path, int inputIdx, InputType inputType)
    {
        this.bypass = new VZXInputProperty<bool>(controller, inputIdx, inputType)
        {
            DBKey = $"{path}hipass/bypass",
            MethodName = "setInputHipassBypass",
            JsonPropertyName = "bypass",
        };
        // Clamps to 20..20000: 10 becomes 20 and 25000 becomes 20000.
        this.frequency = new VZXInputProperty<float>(controller, inputIdx, inputType)
        {
            DBKey = $"{path}hipass/frequency",
            MethodName = "setInputHipassFrequency",
            JsonPropertyName = "frequency",
            CoerceValue = v => Math.Max(20f, Math.Min(20000f, v)),
        };
        this.slope = new VZXInputProperty<string>(controller, inputIdx, inputType)
        {
            DBKey = $"{path}hipass/slope",
            MethodName = "setInputHipassSlope",
            JsonPropertyName = "slope",
        };
    }

    /// <summary>
    /// Writes the GetDescription text of the enum value, so the stored slope is that string, not
    /// the enum's name or number.
    /// </summary>
    public async Task SetSlope(DspHipassSlopeType type)
    {
        await this.slope.SetValue(type.GetDescription());
    }
}
