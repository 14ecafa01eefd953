/*
 * Models one band of a line output's user EQ, the output-side counterpart of DspInputEqFilter.
 * Each property takes channelIdx and filterIdx, sends the channel in an "output" field, and stores
 * under path + "eq/{filterIdx}/". Frequency, gain and Q use the same clamp ranges as the input EQ.
 * Type and slope are strings written through SetEqType and SetSlope.
 */
using Galladex.Transport;
using Galladex.Utilities;

namespace Galladex.VZXSeriesAPI;

public class DspUserEqFilter
{
    private VZXFilterProperty<bool> bypass;
    private VZXFilterProperty<string> filterType;
    private VZXFilterProperty<float> frequency;
    private VZXFilterProperty<float> gain;
    private VZXFilterProperty<float> qFactor;
    private VZXFilterProperty<string> slope;

    public IVZXProperty<bool> Bypass => this.bypass;
    public IVZXProperty<string> FilterType => this.filterType;
    public IVZXProperty<float> Frequency => this.frequency;
    public IVZXProperty<float> Gain => this.gain;
    public IVZXProperty<float> QFactor => this.qFactor;
    public IVZXProperty<string> Slope => this.slope;

    public DspUserEqFilter(VZXController controller, string path, int channelIdx, int filterIdx)
    {
        this.bypass = new VZXFilterProperty<bool>(controller, channelIdx, filterIdx)
        {
            DBKey = $"{path}eq/{filterIdx}/bypass",
            MethodName = "setLineOutUserEqBypass",
            JsonIndexName = "output",
            JsonPropertyName = "bypass",
        };
        // The field is named filterType, but its key and JSON field are "eqType".
        this.filterType = new VZXFilterProperty<string>(controller, channelIdx, filterIdx)
        {
            DBKey = $"{path}eq/{filterIdx}/eqType",
            MethodName = "setLineOutUserEqType",
            JsonIndexName = "output",
            JsonPropertyName = "eqType",
        };
        // Clamps to 20..20000 Hz, the same range as the input EQ.
        this.frequency = new VZXFilterProperty<float>(controller, channelIdx, filterIdx)
        {
            DBKey = $"{path}eq/{filterIdx}/frequency",
            MethodName = "setLineOutUserEqFrequency",
            JsonIndexName = "output",
            JsonPropertyName = "frequency",
            CoerceValue = v => Math.Max(20f, Math.Min(20000f, v)),
        };
        // Clamps to -18..12, so 14 becomes 12.
        this.gain = new VZXFilterProperty<float>(controller, channelIdx, filterIdx)
        {
            DBKey = $"{path}eq/{filterIdx}/gain",
            MethodName = "setLineOutUserEqGain",
            JsonIndexName = "output",
            JsonPropertyName = "gain",
            CoerceValue = v => Math.Max(-18f, Math.Min(12f, v)),
        };
        // Clamps to 0.4..40.
        this.qFactor = new VZXFilterProperty<float>(controller, channelIdx, filterIdx)
        {
            DBKey = $"{path}eq/{filterIdx}/qFactor",
            MethodName = "setLineOutUserEqQFactor",
            JsonIndexName = "output",
            JsonPropertyName = "qFactor",
            CoerceValue = v => Math.Max(0.4f, Math.Min(40f, v)),
        };
        // The slope value travels in a JSON field named "type" while its key ends in "slope", so
        // the stored name and the request name differ.
        this.slope = new VZXFilterProperty<string>(controller, channelIdx, filterIdx)
        {
            DBKey = $"{path}eq/{filterIdx}/slope",
            MethodName = "setLineOutUserEqSlope",
            JsonIndexName = "output",
            JsonPropertyName = "type",
        };
    }

    /// <summary>
    /// Writes the DspUserEqType description string into filterType.
    /// </summary>
    public async Task SetEqType(DspUserEqType type)
    {
        await this.filterType.SetValue(type.GetDescription());
    }

    /// <summary>
    /// Writes the DspEqSlopeType description string into slope.
    /// </summary>
    public async Task SetSlope(DspEqSlopeType type)
    {
        await this.slope.SetValue(type.GetDescription());
    }
}
