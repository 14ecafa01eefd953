/*
 * Builds the settings of one automatic gain control stage for one channel as a set of property
 * objects. Each property is bound to the shared controller, the channel index, a database key made
 * by appending a fixed suffix to path, a method name and a JSON property name. The constructor
 * picks mic-input or net-input method names by whether path contains "micInput", and gives the
 * numeric properties clamp functions. A read-only gain-reduction value is taken from one slot of
 * the shared "device/supermeter/vus" array. Callers see the interface-typed properties, while the
 * private fields keep the concrete types.
 */
using Galladex.Utilities;

namespace Galladex.IXSeriesAPI;

public class DspAGC
{
    private IXChannelProperty<bool> bypass;
    public IIXProperty<bool> Bypass => bypass;

    private IXChannelProperty<float> target;
    public IIXProperty<float> Target => target;

    private IXChannelProperty<float> threshold;
    public IIXProperty<float> Threshold => threshold;

    private IXChannelProperty<float> ratio;
    public IIXProperty<float> Ratio => ratio;

    private IXChannelProperty<float> knee;
    public IIXProperty<float> Knee => knee;

    private IXChannelProperty<float> attackIncrease;
    public IIXProperty<float> AttackIncrease => attackIncrease;

    private IXChannelProperty<float> attackDecrease;
    public IIXProperty<float> AttackDecrease => attackDecrease;

    private IXChannelProperty<float> hold;
    public IIXProperty<float> Hold => hold;

    private IXChannelProperty<float> release;
    public IIXProperty<float> Release => release;

    private IXReadOnlyArrayItemProperty<float> gainReduction;
    public IIXReadOnlyArrayProperty<float> GainReduction => gainReduction;

    /// <summary>
    /// path serves two purposes: it is the DBKey prefix, joined by plain concatenation so "x/" +
    /// "bypass" gives "x/bypass", and it selects between the mic and net method names.
    /// </summary>
    public DspAGC(IXController controller, string path, int channelIdx)
    {
        // The test is an ordinal, case-sensitive substring check, so any path without "micInput"
        // gets the net-input method names below, not only one containing "netInput".
        bool isMicInput = path.Contains("micInput");
        bypass = new IXChannelProperty<bool>(controller, channelIdx)
        {
            DBKey = path + "bypass",
            JsonPropertyName = "bypass"
        };
        if (isMicInput)
            bypass.MethodName = "setMicInputAgcBypass";
        else
            bypass.MethodName = "setNetInputAgcBypass";

        // The clamp keeps the target within -30 to 0: 5 becomes 0, -45 becomes -30, and -12 stays
        // -12. The threshold below uses the same range.
        target = new IXChannelProperty<float>(controller, channelIdx)
        {
            DBKey = path + "target",
            JsonPropertyName = "target",
            CoerceValue = v => Math.Max(-30f, Math.Min(0f, v))
        };
        if (isMicInput)
            target.MethodName = "setMicInputAgcTarget";
        else
            target.MethodName = "setNetInputAgcTarget";

        threshold = new IXChannelProperty<float>(controller, channelIdx)
        {
            DBKey = path + "threshold",
            JsonPropertyName = "threshold",
            CoerceValue = v => Math.Max(-30f, Math.Min(0f, v))
        };
        if (isMicInput)
            threshold.MethodName = "setMicInputAgcThreshold";
        else
            threshold.MethodName = "setNetInputAgcThreshold";

        // Ratio and knee share a 1 to 15 range. The int bounds are widened to float, so 0.5
        // becomes 1 and 20 becomes 15.
        ratio = new IXChannelProperty<float>(controller, channelIdx)
        {
            DBKey = path + "ratio",
            JsonPropertyName = "ratio",
            CoerceValue = v => Math.Max(1, Math.Min(15, v))
        };
        if (isMicInput)
            ratio.MethodName = "setMicInputAgcRatio";
        else
            ratio.MethodName = "setNetInputAgcRatio";

        knee = new IXChannelProperty<float>(controller, channelIdx)
        {
            DBKey = path + "knee",
            JsonPropertyName = "knee",
            CoerceValue = v => Math.Max(1, Math.Min(15, v))
        };
        if (isMicInput)
            knee.MethodName = "setMicInputAgcKnee";
        else
            knee.MethodName = "setNetInputAgcKnee";

        // All four time properties use the JSON name "time", so only the method name and DBKey
        // tell them apart. Attack increase, attack decrease and release all clamp to 300 through
        // 20000.
        attackIncrease = new IXChannelProperty<float>(controller, channelIdx)
        {
            DBKey = path + "attackIncrease",
            JsonPropertyName = "time",
            CoerceValue = v => Math.Max(300, Math.Min(20000, v))
        };
        if (isMicInput)
            attackIncrease.MethodName = "setMicInputAgcAttackTimeIncrease";
        else
            attackIncrease.MethodName = "setNetInputAgcAttackTimeIncrease";

        attackDecrease = new IXChannelProperty<float>(controller, channelIdx)
        {
            DBKey = path + "attackDecrease",
            JsonPropertyName = "time",
            CoerceValue = v => Math.Max(300, Math.Min(20000, v))
        };
        if (isMicInput)
            attackDecrease.MethodName = "setMicInputAgcAttackTimeDecrease";
        else
            attackDecrease.MethodName = "setNetInputAgcAttackTimeDecrease";

        // Hold has a wider range than the other times, 50 through 60000, so 100000 becomes 60000
        // and 10 becomes 50.
        hold = new IXChannelProperty<float>(controller, channelIdx)
        {
            DBKey = path + "hold",
            JsonPropertyName = "time",
            CoerceValue = v => Math.Max(50, Math.Min(60000, v))
        };
        if (isMicInput)
            hold.MethodName = "setMicInputAgcHoldTime";
        else
            hold.MethodName = "setNetInputAgcHoldTime";

        release = new IXChannelProperty<float>(controller, channelIdx)
        {
            DBKey = path + "release",
            JsonPropertyName = "time",
            CoerceValue = v => Math.Max(300, Math.Min(20000, v))
        };
        if (isMicInput)
            release.MethodName = "setMicInputAgcReleaseTime";
        else
            release.MethodName = "setNetInputAgcReleaseTime";

        // The meter index is the layout's base value for the chosen input kind plus channelIdx, so
        // channel 3 reads the entry three places past that base in the shared vus array. Only a
        // DBKey is given, and no method name is assigned.
        int ch = (isMicInput) ? (int)IXVuMeterChannelLayout.DspAGC_MicInput : (int)IXVuMeterChannelLayout.DspAGC_NetInput;
        gainReduction = new IXReadOnlyArrayItemProperty<float>(controller, ch + channelIdx)
        {
            DBKey = "device/supermeter/vus"
        };
    }
}
