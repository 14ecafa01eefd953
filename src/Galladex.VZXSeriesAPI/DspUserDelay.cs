/*
 * Models the user delay of one line output as a bypass flag and a clamped delay time, both sending
 * channelIdx in the "output" field.
 */
using Galladex.Transport;

namespace Galladex.VZXSeriesAPI;

public class DspUserDelay
{
    private VZXIndexedProperty<bool> bypass;
    private VZXIndexedProperty<float> delayTime;

    public IVZXProperty<bool> Bypass => this.bypass;
    public IVZXProperty<float> DelayTime => this.delayTime;

    /// <summary>
    /// Keys are path + "delayBypass" and path + "delayInMs" directly, with no sub-folder segment as
    /// the other processors use.
    /// </summary>
    public DspUserDelay(VZXController controller, string path, int channelIdx)
    {
        this.bypass = new VZXIndexedProperty<bool>(controller, channelIdx)
        {
            DBKey = $"{path}delayBypass",
            MethodName = "setLineOutUserDelayBypass",
            JsonIndexName = "output",
            JsonPropertyName = "delayBypass",
        };
        
        // Clamps to 0..150, so 200 becomes 150 and a negative delay becomes 0.
        this.delayTime = new VZXIndexedProperty<float>(controller, channelIdx)
        {
            DBKey = $"{path}delayInMs",
            MethodName = "setLineOutUserDelayInMs",
            JsonIndexName = "output",
            JsonPropertyName = "delayInMs",
            CoerceValue = v => Math.Max(0f, Math.Min(150f, v)),
        };
    }
}
