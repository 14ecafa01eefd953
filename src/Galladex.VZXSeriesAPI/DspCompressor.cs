/*
 * Models one input channel's compressor. Six of its seven writable properties share the
 * controller, input index and input type and live under path + "compressor/"; the seventh,
 * gainReduction, instead reads a single slot of the shared "device/supermeter/vus" array. The
 * constructor selects that slot from a per-type base offset plus the input index, so the meter
 * position depends on both the input's kind and its number.
 */
using Galladex.Transport;

namespace Galladex.VZXSeriesAPI;

public class DspCompressor
{
    private VZXInputProperty<bool> bypass;
    private VZXInputProperty<float> threshold;
    private VZXInputProperty<bool> softKnee;
    private VZXInputProperty<float> ratio;
    private VZXInputProperty<float> attack;
    private VZXInputProperty<float> release;
    private VZXInputProperty<float> makeUpGain;
    /// <summary>
    /// Read-only and nullable: it addresses one element of the shared meter array, not a key of its
    /// own.
    /// </summary>
    private VZXReadOnlyArrayItemProperty<float?> gainReduction;

    public IVZXProperty<bool> Bypass => this.bypass;
    public IVZXProperty<float> Threshold => this.threshold;
    public IVZXProperty<bool> SoftKnee => this.softKnee;
    public IVZXProperty<float> Ratio => this.ratio;
    public IVZXProperty<float> Attack => this.attack;
    public IVZXProperty<float> Release => this.release;
    public IVZXProperty<float> MakeUpGain => this.makeUpGain;
    public IVZXReadOnlyArrayProperty<float?> GainReduction => this.gainReduction;


    public DspCompressor(VZXController controller, string path, int inputIdx, InputType inputType)
    {
        this.bypass = new VZXInputProperty<bool>(controller, inputIdx, inputType)
        {
            DBKey = $"{path}compressor/bypass",
            MethodName = "setInputCompressorBypass",
            JsonPropertyName = "bypass",
        };

        // Clamps to -60..0: 3 becomes 0 and -75 becomes -60.
        this.threshold = new VZXInputProperty<float>(controller, inputIdx, inputType)
        {
            DBKey = $"{path}compressor/threshold",
            MethodName = "setInputCompressorThreshold",
            JsonPropertyName = "threshold",
            CoerceValue = v => Math.Max(-60f, Math.Min(0f, v)),
        };

        this.softKnee = new VZXInputProperty<bool>(controller, inputIdx, inputType)
        {
            DBKey = $"{path}compressor/softKnee",
            MethodName = "setInputCompressorSoftKnee",
            JsonPropertyName = "softKnee",
        };

        // Clamps to 1..40, so a ratio below 1 such as 0.5 is raised to 1.
        this.ratio = new VZXInputProperty<float>(controller, inputIdx, inputType)
        {
            DBKey = $"{path}compressor/ratio",
            MethodName = "setInputCompressorRatio",
            JsonPropertyName = "ratio",
            CoerceValue = v => Math.Max(1f, Math.Min(40f, v)),
        };

        // Attack and release both send their value in a field named "time"; only MethodName tells
        // the two requests apart. Attack is clamped to 1..400 and release to 10..2000.
        this.attack = new VZXInputProperty<float>(controller, inputIdx, inputType)
        {
            DBKey = $"{path}compressor/attack",
            MethodName = "setInputCompressorAttack",
            JsonPropertyName = "time",
            CoerceValue = v => Math.Max(1f, Math.Min(400f, v)),
        };

        this.release = new VZXInputProperty<float>(controller, inputIdx, inputType)
        {
            DBKey = $"{path}compressor/release",
            MethodName = "setInputCompressorRelease",
            JsonPropertyName = "time",
            CoerceValue = v => Math.Max(10f, Math.Min(2000f, v)),
        };

        // Clamps to 0..24, so negative makeup gain becomes 0.
        this.makeUpGain = new VZXInputProperty<float>(controller, inputIdx, inputType)
        {
            DBKey = $"{path}compressor/makeUpGain",
            MethodName = "setInputCompressorMakeUpGain",
            JsonPropertyName = "makeUpGain",
            CoerceValue = v => Math.Max(0f, Math.Min(24f, v)),
        };

        // Base offsets are 72 for mic, 80 for aux, 84 for peripheral and 88 for player. For
        // example, aux input 2 reads slot 82. An InputType not listed leaves idx at 0.
        int idx = 0;

        switch (inputType)
        {
            case InputType.Mic:
                idx = 72 + inputIdx;
                break;
            case InputType.Aux:
                idx = 80 + inputIdx;
                break;
            case InputType.Peripheral:
                idx = 84 + inputIdx;
                break;
            case InputType.Player:
                idx = 88 + inputIdx;
                break;
        }

        // Every compressor shares this one DBKey and differs only by the index chosen above.
        this.gainReduction = new VZXReadOnlyArrayItemProperty<float?>(controller, idx)
        {
            DBKey = "device/supermeter/vus",
        };
    }
}
