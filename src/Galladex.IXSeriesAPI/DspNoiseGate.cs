/*
 * Builds one channel's noise gate settings as property objects sharing the controller and channel
 * index, with database keys formed as path plus a suffix. If path contains "micInput", every
 * method name takes the mic-input form; otherwise the net-input names are used. The numeric
 * settings carry clamp functions. A read-only gain-reduction value is read from the gate's slot in
 * the shared supermeter vus array.
 */
using Galladex.Utilities;

namespace Galladex.IXSeriesAPI;

public class DspNoiseGate
{
    private IXChannelProperty<bool> bypass;
    public IIXProperty<bool> Bypass => bypass;

    private IXChannelProperty<float> threshold;
    public IIXProperty<float> Threshold => threshold;

    private IXChannelProperty<float> depth;
    public IIXProperty<float> Depth => depth;

    private IXChannelProperty<float> attack;
    public IIXProperty<float> Attack => attack;

    private IXChannelProperty<float> release;
    public IIXProperty<float> Release => release;

    private IXChannelProperty<float> hold;
    public IIXProperty<float> Hold => hold;

    private IXReadOnlyArrayItemProperty<float> gainReduction;
    public IIXReadOnlyArrayProperty<float> GainReduction => gainReduction;

    public DspNoiseGate(IXController controller, string path, int channelIdx)
    {
        // This case-sensitive substring test is evaluated once and reused for every property
        // below, including the meter slot.
        bool isMicInput = path.Contains("micInput");
        bypass = new IXChannelProperty<bool>(controller, channelIdx)
        {
            DBKey = path + "bypass",
            JsonPropertyName = "bypass"
        };
        if (isMicInput)
            bypass.MethodName = "setMicInputNoiseGateBypass";
        else
            bypass.MethodName = "setNetInputNoiseGateBypass";

        // The threshold runs from -90 to 0 dB, so -100 becomes -90.
        threshold = new IXChannelProperty<float>(controller, channelIdx)
        {
            DBKey = path + "threshold",
            JsonPropertyName = "threshold",
            CoerceValue = v => Math.Max(-90f, Math.Min(0f, v))
        };
        if (isMicInput)
            threshold.MethodName = "setMicInputNoiseGateThreshold";
        else
            threshold.MethodName = "setNetInputNoiseGateThreshold";

        // Depth is a positive amount from 0 to 90, so -5 becomes 0 and 120 becomes 90.
        depth = new IXChannelProperty<float>(controller, channelIdx)
        {
            DBKey = path + "depth",
            JsonPropertyName = "depth",
            CoerceValue = v => Math.Max(0f, Math.Min(90f, v))
        };
        if (isMicInput)
            depth.MethodName = "setMicInputNoiseGateDepth";
        else
            depth.MethodName = "setNetInputNoiseGateDepth";

        // Attack (1 to 300), release (10 to 2000) and hold (0 to 1000) all use the JSON name
        // "time". Only hold may be 0, so a request of -1 becomes 0 for hold but 1 for attack.
        attack = new IXChannelProperty<float>(controller, channelIdx)
        {
            DBKey = path + "attack",
            JsonPropertyName = "time",
            CoerceValue = v => Math.Max(1f, Math.Min(300f, v))
        };
        if (isMicInput)
            attack.MethodName = "setMicInputNoiseGateAttackTime";
        else
            attack.MethodName = "setNetInputNoiseGateAttackTime";

        release = new IXChannelProperty<float>(controller, channelIdx)
        {
            DBKey = path + "release",
            JsonPropertyName = "time",
            CoerceValue = v => Math.Max(10f, Math.Min(2000f, v))
        };
        if (isMicInput)
            release.MethodName = "setMicInputNoiseGateReleaseTime";
        else
            release.MethodName = "setNetInputNoiseGateReleaseTime";

        hold = new IXChannelProperty<float>(controller, channelIdx)
        {
            DBKey = path + "hold",
            JsonPropertyName = "time",
            CoerceValue = v => Math.Max(0f, Math.Min(1000f, v))
        };
        if (isMicInput)
            hold.MethodName = "setMicInputNoiseGateHoldTime";
        else
            hold.MethodName = "setNetInputNoiseGateHoldTime";

        // The meter index is the noise gate base for the input kind plus channelIdx, so channel 1
        // reads one entry past that base.
        int ch = (isMicInput) ? (int)IXVuMeterChannelLayout.DspNoiseGate_MicInput : (int)IXVuMeterChannelLayout.DspNoiseGate_NetInput;
        gainReduction = new IXReadOnlyArrayItemProperty<float>(controller, ch + channelIdx)
        {
            DBKey = "device/supermeter/vus"
        };
    }
}
