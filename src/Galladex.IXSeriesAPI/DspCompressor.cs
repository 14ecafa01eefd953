/*
 * Builds the settings of one compressor stage for one channel as property objects that share the
 * controller and channel index and take their database keys by appending suffixes to path. Whether
 * path contains "micInput" decides between mic-input and net-input method names for every
 * property. The numeric properties carry clamp functions. A read-only gain-reduction value reads
 * one slot of the shared supermeter vus array.
 */
using Galladex.Utilities;

namespace Galladex.IXSeriesAPI;

public class DspCompressor
{
    private IXChannelProperty<bool> bypass;
    public IIXProperty<bool> Bypass => bypass;

    private IXChannelProperty<float> threshold;
    public IIXProperty<float> Threshold => threshold;

    private IXChannelProperty<float> makeUpGain;
    public IIXProperty<float> MakeUpGain => makeUpGain;

    private IXChannelProperty<bool> softKnee;
    public IIXProperty<bool> SoftKnee => softKnee;

    private IXChannelProperty<float> ratio;
    public IIXProperty<float> Ratio => ratio;

    private IXChannelProperty<float> attack;
    public IIXProperty<float> Attack => attack;

    private IXChannelProperty<float> release;
    public IIXProperty<float> Release => release;

    private IXReadOnlyArrayItemProperty<float> gainReduction;
    public IIXReadOnlyArrayProperty<float> GainReduction => gainReduction;

    public DspCompressor(IXController controller, string path, int channelIdx)
    {
        // This is an ordinal, case-sensitive test, so any other path, with or without "netInput",
        // takes the net-input names.
        bool isMicInput = path.Contains("micInput");
        bypass = new IXChannelProperty<bool>(controller, channelIdx)
        {
            DBKey = path + "bypass",
            JsonPropertyName = "bypass"
        };
        if (isMicInput)
            bypass.MethodName = "setMicInputCompressorBypass";
        else
            bypass.MethodName = "setNetInputCompressorBypass";

        // The threshold range is -60 to 0 dB, deeper than the gain control's -30 floor: -70
        // becomes -60 and 3 becomes 0.
        threshold = new IXChannelProperty<float>(controller, channelIdx)
        {
            DBKey = path + "threshold",
            JsonPropertyName = "threshold",
            CoerceValue = v => Math.Max(-60f, Math.Min(0f, v))
        };
        if (isMicInput)
            threshold.MethodName = "setMicInputCompressorThreshold";
        else
            threshold.MethodName = "setNetInputCompressorThreshold";

        // Make-up gain is held to 0 through 24, so a negative request becomes 0. Its JSON name is
        // "gain", which differs from the "makeUpGain" DBKey suffix.
        makeUpGain = new IXChannelProperty<float>(controller, channelIdx)
        {
            DBKey = path + "makeUpGain",
            JsonPropertyName = "gain",
            CoerceValue = v => Math.Max(0f, Math.Min(24f, v))
        };
        if (isMicInput)
            makeUpGain.MethodName = "setMicInputCompressorMakeUpGain";
        else
            makeUpGain.MethodName = "setNetInputCompressorMakeUpGain";

        // Soft knee is a plain on/off flag with the lower-case JSON name "softknee", unlike its
        // DBKey suffix.
        softKnee = new IXChannelProperty<bool>(controller, channelIdx)
        {
            DBKey = path + "softKnee",
            JsonPropertyName = "softknee"
        };
        if (isMicInput)
            softKnee.MethodName = "setMicInputCompressorSoftKnee";
        else
            softKnee.MethodName = "setNetInputCompressorSoftKnee";

        // Ratio clamps to 1 through 40, so 0.5 becomes 1 and 60 becomes 40.
        ratio = new IXChannelProperty<float>(controller, channelIdx)
        {
            DBKey = path + "ratio",
            JsonPropertyName = "ratio",
            CoerceValue = v => Math.Max(1f, Math.Min(40f, v))
        };
        if (isMicInput)
            ratio.MethodName = "setMicInputCompressorRatio";
        else
            ratio.MethodName = "setNetInputCompressorRatio";

        // Attack clamps to 1 through 400 and release below to 10 through 2000. Both use the JSON
        // name "time", so only the method name and DBKey tell them apart.
        attack = new IXChannelProperty<float>(controller, channelIdx)
        {
            DBKey = path + "attack",
            JsonPropertyName = "time",
            CoerceValue = v => Math.Max(1f, Math.Min(400f, v))
        };
        if (isMicInput)
            attack.MethodName = "setMicInputCompressorAttackTime";
        else
            attack.MethodName = "setNetInputCompressorAttackTime";

        release = new IXChannelProperty<float>(controller, channelIdx)
        {
            DBKey = path + "release",
            JsonPropertyName = "time",
            CoerceValue = v => Math.Max(10f, Math.Min(2000f, v))
        };
        if (isMicInput)
            release.MethodName = "setMicInputCompressorReleaseTime";
        else
            release.MethodName = "setNetInputCompressorReleaseTime";

        // The gain-reduction slot is the compressor's base in IXVuMeterChannelLayout for the
        // chosen input kind plus channelIdx, so channel 0 reads the base entry itself.
        int ch = (isMicInput) ? (int)IXVuMeterChannelLayout.DspCompressor_MicInput : (int)IXVuMeterChannelLayout.DspCompressor_NetInput;
        gainReduction = new IXReadOnlyArrayItemProperty<float>(controller, ch + channelIdx)
        {
            DBKey = "device/supermeter/vus"
        };
    }
}
