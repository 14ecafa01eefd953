/*
 * Groups the array processing controls of one device channel: a delay, five EQ filters, a polarity
 * setting and a trim level. Each is built from the same controller, key prefix and channel index.
 * The prefix is joined directly to the suffixes, so it needs to end with its own separator.
 */
using Galladex.Utilities;

namespace Galladex.IXSeriesAPI;

public class ArrayProcessing
{
    private DspDelay delay;
    private DspArrayEqFilter[] eqFilter;
    private IXChannelProperty<string> polarity;
    private IXChannelProperty<float> trim;
    public DspDelay Delay {  get { return delay; } }
    public DspArrayEqFilter[] EQ { get { return eqFilter; } }
    public IIXProperty<string> Polarity { get { return polarity; } }
    public IIXProperty<float> Trim { get { return trim; } }

    public ArrayProcessing(IXController controller, string path, int channelIdx)
    {
        delay = new DspDelay(controller, path, channelIdx);
        eqFilter = new DspArrayEqFilter[5];
        for (int i = 0; i < eqFilter.Length; i++)
        {
            // Each band gets its own key prefix. For example, path "ch/" with i = 2 gives
            // "ch/eq/2/" for band index 2 of 0–4.
            eqFilter[i] = new DspArrayEqFilter(controller, $"{path}eq/{i}/", channelIdx, i);
        }
        // Only "normal" and "inverted" are accepted and mapped to the DspPolarity descriptions;
        // any other string throws ArgumentException. The formatter maps "NON_INVERTING" and
        // "INVERTING" back to those words and shows any other value as an empty string.
        polarity = new IXChannelProperty<string>(controller, channelIdx)
        {
            DBKey = path + "polarity",
            MethodName = "setArrayPolarity",
            JsonPropertyName = "polarity",
            CoerceValue = (string v) => v switch
            {
                "normal" => DspPolarity.NonInverting.GetDescription(),
                "inverted" => DspPolarity.Inverting.GetDescription(),
                _ => throw new ArgumentException("Invalid polarity value. Use 'normal' or 'inverted'."),
            },
            Formatter = (string v) => v switch
            {
                "NON_INVERTING" => "normal",
                "INVERTING" => "inverted",
                _ => string.Empty
            }
        };
        // Trim is clamped to the range -30 to 6 dB, so -40 becomes -30 and 8 becomes 6. It is
        // shown with one decimal, so 2.34 reads "2.3 dB".
        trim = new IXChannelProperty<float>(controller, channelIdx)
        {
            DBKey = path + "trim",
            MethodName = "setArrayTrimInDb",
            JsonPropertyName = "trimInDb",
            CoerceValue = (float v) => Math.Max(-30, Math.Min(6, v)),
            Formatter = (float v) => $"{v:F1} dB"
        };
    }

    public async Task SetPolarity(DspPolarity polarity)
    {
        // Passes the user-facing word that the polarity coercer accepts, not the enum description.
        await this.polarity.SetValue(polarity == DspPolarity.Inverting ? "inverted" : "normal");
    }
}
