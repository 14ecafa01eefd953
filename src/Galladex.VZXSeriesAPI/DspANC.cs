/*
 * Exposes the ANC settings of one line output as eleven device properties that share the given
 * controller and outputIdx. Each property binds a database key under path + "anc/", a setter
 * method name, and JSON fields where "output" carries the index. The float properties also carry a
 * CoerceValue range. SetAmbientSource is the typed way to write the string-valued ambient
 * property.
 */
using Galladex.Transport;
using Galladex.Utilities;

namespace Galladex.VZXSeriesAPI;

public class DspANC
{
    /// <summary>
    /// Holds a plain string; SetAmbientSource fills it from the AncAmbientRoute enum, so callers
    /// writing Ambient directly must supply a string the device accepts.
    /// </summary>
    private VZXIndexedProperty<string> ambient;
    private VZXIndexedProperty<bool> bypass;
    private VZXIndexedProperty<bool> freeze;
    private VZXIndexedProperty<bool> gapDetect;
    private VZXIndexedProperty<float> gapThreshold;
    private VZXIndexedProperty<float> gapTime;
    private VZXIndexedProperty<float> ambientThreshold;
    private VZXIndexedProperty<float> ratio;
    private VZXIndexedProperty<float> minGain;
    private VZXIndexedProperty<float> maxGain;
    private VZXIndexedProperty<float> speed;

    public IVZXProperty<string> Ambient => this.ambient;
    public IVZXProperty<bool> Bypass => this.bypass;
    public IVZXProperty<bool> Freeze => this.freeze;
    public IVZXProperty<bool> GapDetect => this.gapDetect;
    public IVZXProperty<float> GapThreshold => this.gapThreshold;
    public IVZXProperty<float> GapTime => this.gapTime;
    public IVZXProperty<float> AmbientThreshold => this.ambientThreshold;
    public IVZXProperty<float> Ratio => this.ratio;
    public IVZXProperty<float> MinGain => this.minGain;
    public IVZXProperty<float> MaxGain => this.maxGain;
    public IVZXProperty<float> Speed => this.speed;

    /// <summary>
    /// path is prefixed verbatim to every key, so it must already end with its own separator. For
    /// example, "lineOut/2/" gives "lineOut/2/anc/bypass". outputIdx is sent in the "output" field
    /// of every request.
    /// </summary>
    public DspANC(VZXController controller, string path, int outputIdx)
    {
        this.bypass = new VZXIndexedProperty<bool>(controller, outputIdx)
        {
            DBKey = $"{path}anc/bypass",
            MethodName = "setLineOutANCBypass",
            JsonIndexName = "output",
            JsonPropertyName = "bypass",
        };
        this.ambient = new VZXIndexedProperty<string>(controller, outputIdx)
        {
            DBKey = $"{path}anc/ambient",
            MethodName = "setLineOutANCAmbient",
            JsonIndexName = "output",
            JsonPropertyName = "ambient",
        };
        this.freeze = new VZXIndexedProperty<bool>(controller, outputIdx)
        {
            DBKey = $"{path}anc/freeze",
            MethodName = "setLineOutANCFreeze",
            JsonIndexName = "output",
            JsonPropertyName = "freeze",
        };
        this.gapDetect = new VZXIndexedProperty<bool>(controller, outputIdx)
        {
            DBKey = $"{path}anc/gapDetect",
            MethodName = "setLineOutANCGapDetect",
            JsonIndexName = "output",
            JsonPropertyName = "gapDetect",
        };
        // Clamps to -80..0: 6 becomes 0 and -95 becomes -80, while -40 passes unchanged.
        this.gapThreshold = new VZXIndexedProperty<float>(controller, outputIdx)
        {
            DBKey = $"{path}anc/gapThresholdInDb",
            MethodName = "setLineOutANCGapThresholdInDb",
            JsonIndexName = "output",
            JsonPropertyName = "gapThresholdInDb",
            CoerceValue = v => Math.Max(-80f, Math.Min(0f, v)),
        };
        // Clamps to 100..10000, so a request for 50 becomes 100 and 20000 becomes 10000.
        this.gapTime = new VZXIndexedProperty<float>(controller, outputIdx)
        {
            DBKey = $"{path}anc/gapTimeInMs",
            MethodName = "setLineOutANCGapTimeInMs",
            JsonIndexName = "output",
            JsonPropertyName = "gapTimeInMs",
            CoerceValue = v => Math.Max(100f, Math.Min(10000f, v)),
        };
        this.ambientThreshold = new VZXIndexedProperty<float>(controller, outputIdx)
        {
            DBKey = $"{path}anc/ambientThresholdInDb",
            MethodName = "setLineOutANCAmbientThresholdInDb",
            JsonIndexName = "output",
            JsonPropertyName = "ambientThresholdInDb",
            CoerceValue = v => Math.Max(-80f, Math.Min(0f, v)),
        };
        // Clamps to 0.1..5, so zero or negative input becomes 0.1 rather than reaching the device.
        this.ratio = new VZXIndexedProperty<float>(controller, outputIdx)
        {
            DBKey = $"{path}anc/ratio",
            MethodName = "setLineOutANCRatio",
            JsonIndexName = "output",
            JsonPropertyName = "ratio",
            CoerceValue = v => Math.Max(0.1f, Math.Min(5f, v)),
        };
        // minGain is clamped to -20..0 and maxGain (next) to 0..20. Because the ranges meet only
        // at 0, a clamped minimum can never exceed a clamped maximum, whatever the two inputs are.
        this.minGain = new VZXIndexedProperty<float>(controller, outputIdx)
        {
            DBKey = $"{path}anc/minGainInDb",
            MethodName = "setLineOutANCMinGainInDb",
            JsonIndexName = "output",
            JsonPropertyName = "minGainInDb",
            CoerceValue = v => Math.Max(-20f, Math.Min(0f, v)),
        };
        this.maxGain = new VZXIndexedProperty<float>(controller, outputIdx)
        {
            DBKey = $"{path}anc/maxGainInDb",
            MethodName = "setLineOutANCMaxGainInDb",
            JsonIndexName = "output",
            JsonPropertyName = "maxGainInDb",
            CoerceValue = v => Math.Max(0f, Math.Min(20f, v)),
        };
        // Clamps to 0.1..10; 0 becomes 0.1 and 25 becomes 10.
        this.speed = new VZXIndexedProperty<float>(controller, outputIdx)
        {
            DBKey = $"{path}anc/speedInDbPerSec",
            MethodName = "setLineOutANCSpeedInDbPerSec",
            JsonIndexName = "output",
            JsonPropertyName = "speedInDbPerSec",
            CoerceValue = v => Math.Max(0.1f, Math.Min(10f, v)),
        };
    }

    /// <summary>
    /// Converts the enum with GetDescription and writes the result through the ambient property, so
    /// the enum's description text is what reaches the device and the database.
    /// </summary>
    public async Task SetAmbientSource(AncAmbientRoute ambientSource)
    {
        await this.ambient.SetValue(ambientSource.GetDescription());
    }
}
