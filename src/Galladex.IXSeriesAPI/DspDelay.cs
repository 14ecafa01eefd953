/*
 * Holds the bypass flag and delay time for one channel's delay, choosing array-delay or user-delay
 * method names by whether path contains "array". The two kinds also get different delay limits.
 */
namespace Galladex.IXSeriesAPI;

public class DspDelay
{
    private IXChannelProperty<bool> bypass;
    public IIXProperty<bool> Bypass => bypass;

    private IXChannelProperty<float> delayTime;
    public IIXProperty<float> DelayTime => delayTime;

    public DspDelay(IXController controller, string path, int channelIdx)
    {
        // Any path without "array" is treated as a user delay. The DBKey suffixes carry the
        // "delay" prefix themselves, so the bypass key is path + "delayBypass".
        bool isArray = path.Contains("array");
        bypass = new IXChannelProperty<bool>(controller, channelIdx)
        {
            DBKey = path + "delayBypass",
            JsonPropertyName = "bypassed"
        };
        if (isArray)
            bypass.MethodName = "setArrayDelayBypass";
        else
            bypass.MethodName = "setUserDelayBypass";

        delayTime = new IXChannelProperty<float>(controller, channelIdx)
        {
            DBKey = path + "delayInMs",
            JsonPropertyName = "delay"
        };
        // The clamp and method name are set after construction because both depend on the kind.
        // Array delays stop at 500 ms and user delays at 2000 ms, so a request of 800 stays 800
        // for a user delay but becomes 500 for an array delay.
        if (isArray)
        {
            delayTime.CoerceValue = v => Math.Max(0f, Math.Min(500f, v));
            delayTime.MethodName = "setArrayDelayValueInMilliseconds";
        }
        else
        {
            delayTime.CoerceValue = v => Math.Max(0f, Math.Min(2000f, v));
            delayTime.MethodName = "setUserDelayValueInMilliseconds";
        }
    }
}
