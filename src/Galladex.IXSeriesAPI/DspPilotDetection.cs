/*
 * Holds the bypass, frequency, Q and threshold of one channel's pilot detection, with mic-input or
 * net-input method names chosen by whether path contains "micInput". Each numeric property clamps
 * its value, and each DBKey is path plus a suffix. There is no meter property and no enum helper.
 */
namespace Galladex.IXSeriesAPI;

public class DspPilotDetection
{
    private IXChannelProperty<bool> bypass;
    public IIXProperty<bool> Bypass => bypass;

    private IXChannelProperty<float> frequency;
    public IIXProperty<float> Frequency => frequency;

    private IXChannelProperty<float> qFactor;
    public IIXProperty<float> QFactor => qFactor;

    private IXChannelProperty<float> threshold;
    public IIXProperty<float> Threshold => threshold;
    
    public DspPilotDetection(IXController controller, string path, int channelIdx)
    {
        // Any path without "micInput" is handled as net input.
        bool isMicInput = path.Contains("micInput");
        bypass = new IXChannelProperty<bool>(controller, channelIdx)
        {
            DBKey = path + "bypass",
            JsonPropertyName = "bypass"
        };
        if (isMicInput)
            bypass.MethodName = "setMicInputPilotDetectionBypass";
        else
            bypass.MethodName = "setNetInputPilotDetectionBypass";

        // The upper bound is 23000 Hz, above the 20000 used by the filter classes, so 22000 is
        // kept as is while 30000 becomes 23000.
        frequency = new IXChannelProperty<float>(controller, channelIdx)
        {
            DBKey = path + "frequency",
            JsonPropertyName = "frequency",
            CoerceValue = v => Math.Max(20f, Math.Min(23000f, v))
        };
        if (isMicInput)
            frequency.MethodName = "setMicInputPilotDetectionFrequency";
        else
            frequency.MethodName = "setNetInputPilotDetectionFrequency";

        // Q uses the JSON name "qFactor" rather than the EQ filters' "quality", and clamps to 0.4
        // through 40.
        qFactor = new IXChannelProperty<float>(controller, channelIdx)
        {
            DBKey = path + "qFactor",
            JsonPropertyName = "qFactor",
            CoerceValue = v => Math.Max(0.4f, Math.Min(40f, v))
        };
        if (isMicInput)
            qFactor.MethodName = "setMicInputPilotDetectionQFactor";
        else
            qFactor.MethodName = "setNetInputPilotDetectionQFactor";

        // The threshold clamps to -90 through 0 dB, so -95 becomes -90.
        threshold = new IXChannelProperty<float>(controller, channelIdx)
        {
            DBKey = path + "threshold",
            JsonPropertyName = "threshold",
            CoerceValue = v => Math.Max(-90f, Math.Min(0f, v))
        };
        if (isMicInput)
            threshold.MethodName = "setMicInputPilotDetectionThreshold";
        else
            threshold.MethodName = "setNetInputPilotDetectionThreshold";
    }
}
