/*
 * Models one input's noise gate. Six writable properties sit under path + "noiseGate/" and share
 * the controller, input index and input type. A read-only gainReduction reads a slot of the shared
 * "device/supermeter/vus" array. The constructor picks that slot from a per-type base plus the
 * input index, laid out the same way as the compressor's but 24 slots lower.
 */
using Galladex.Transport;


namespace Galladex.VZXSeriesAPI;

public class DspNoiseGate
{
    private VZXInputProperty<bool> bypass;
    private VZXInputProperty<float> threshold;
    private VZXInputProperty<float> depth;
    private VZXInputProperty<float> attack;
    private VZXInputProperty<float> release;
    private VZXInputProperty<float> hold;
    private VZXReadOnlyArrayItemProperty<float?> gainReduction;

    public IVZXProperty<bool> Bypass => this.bypass;
    public IVZXProperty<float> Threshold => this.threshold;
    public IVZXProperty<float> Depth => this.depth;
    public IVZXProperty<float> Attack => this.attack;
    public IVZXProperty<float> Release => this.release;
    public IVZXProperty<float> Hold => this.hold;
    public IVZXReadOnlyArrayProperty<float?> GainReduction => this.gainReduction;

    public DspNoiseGate(VZXController controller, string path, int inputIdx, InputType inputType)
    {
        this.bypass = new VZXInputProperty<bool>(controller, inputIdx, inputType)
        {
            DBKey = $"{path}noiseGate/bypass",
            MethodName = "setInputNoiseGateBypass",
            JsonPropertyName = "bypass",
        };

        // Threshold is clamped to -90..0. Depth (next) is clamped to 0..90 as a positive amount,
        // so -5 becomes 0.
        this.threshold = new VZXInputProperty<float>(controller, inputIdx, inputType)
        {
            DBKey = $"{path}noiseGate/threshold",
            MethodName = "setInputNoiseGateThreshold",
            JsonPropertyName = "threshold",
            CoerceValue = v => Math.Max(-90f, Math.Min(0f, v)),
        };
        
        this.depth = new VZXInputProperty<float>(controller, inputIdx, inputType)
        {
            DBKey = $"{path}noiseGate/depth",
            MethodName = "setInputNoiseGateDepth",
            JsonPropertyName = "depth",
            CoerceValue = v => Math.Max(0f, Math.Min(90f, v)),
        };
        
        // Attack is clamped to 1..300, release to 10..2000, and hold to 0..1000; only hold may be
        // zero.
        this.attack = new VZXInputProperty<float>(controller, inputIdx, inputType)
        {
            DBKey = $"{path}noiseGate/attack",
            MethodName = "setInputNoiseGateAttack",
            JsonPropertyName = "attack",
            CoerceValue = v => Math.Max(1f, Math.Min(300f, v)),
        };
        
        this.release = new VZXInputProperty<float>(controller, inputIdx, inputType)
        {
            DBKey = $"{path}noiseGate/release",
            MethodName = "setInputNoiseGateRelease",
            JsonPropertyName = "release",
            CoerceValue = v => Math.Max(10f, Math.Min(2000f, v)),
        };

        this.hold = new VZXInputProperty<float>(controller, inputIdx, inputType)
        {
            DBKey = $"{path}noiseGate/hold",
            MethodName = "setInputNoiseGateHold",
            JsonPropertyName = "hold",
            CoerceValue = v => Math.Max(0f, Math.Min(1000f, v)),
        };
        
        // Bases are 48, 56, 60 and 64, each 24 below the compressor's 72, 80, 84 and 88. Mic input
        // 5 therefore reads slot 53 here and slot 77 in DspCompressor. An unlisted type leaves idx
        // at 0.
        int idx = 0;
        
        switch (inputType)
        {
            case InputType.Mic:
                idx = 48 + inputIdx;
                break;
            case InputType.Aux:
                idx = 56 + inputIdx;
                break;
            case InputType.Peripheral:
                idx = 60 + inputIdx;
                break;
            case InputType.Player:
                idx = 64 + inputIdx;
                break;
        }
        
        this.gainReduction = new VZXReadOnlyArrayItemProperty<float?>(controller, idx)
        {
            DBKey = "device/supermeter/vus",
        };
    }
}
