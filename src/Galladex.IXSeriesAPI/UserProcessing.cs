/*
 * Groups one channel's user processing: a delay, ten EQ and two super-EQ bands, and a level and
 * mute property. All are built with the same controller and channel index under the given path.
 */
using Galladex.Utilities;

namespace Galladex.IXSeriesAPI;

public class UserProcessing
{
    private DspDelay delay;
    private DspUserEqFilter[] eqFilter;
    private DspUserSuperEqFilter[] superEqFilter;
    private IXChannelProperty<float> level;
    private IXChannelProperty<bool> mute;

    public DspDelay Delay => delay;
    public DspUserEqFilter[] EQ => eqFilter;
    public DspUserSuperEqFilter[] SuperEQ => superEqFilter;
    public IIXProperty<float> Level => level;
    public IIXProperty<bool> Mute => mute;

    public UserProcessing(IXController controller, string path, int channelIdx)
    {
        // Delay gets the path itself, while each EQ band gets its own 'eq/i/' or 'superEq/i/'
        // sub-path.
        delay = new DspDelay(controller, path, channelIdx);
        eqFilter = new DspUserEqFilter[10];
        for (int i = 0; i < eqFilter.Length; i++)
        {
            eqFilter[i] = new DspUserEqFilter(controller, $"{path}eq/{i}/", channelIdx, i);
        }
        superEqFilter = new DspUserSuperEqFilter[2];
        for (int i = 0; i < superEqFilter.Length; i++)
        {
            superEqFilter[i] = new DspUserSuperEqFilter(controller, $"{path}superEq/{i}/", channelIdx, i);
        }
        // Level clamps to -80..6 dB, a lower ceiling than the 10 dB of the input levels. The JSON
        // names are 'levelInDb' here and 'muted' for mute.
        level = new IXChannelProperty<float>(controller, channelIdx)
        {
            DBKey = $"{path}level",
            MethodName = "setUserLevel",
            JsonPropertyName = "levelInDb",
            CoerceValue = v => Math.Max(-80f, Math.Min(6f, v)),
            Formatter = v => $"{v:F1} dB",
        };
        mute = new IXChannelProperty<bool>(controller, channelIdx)
        {
            DBKey = $"{path}mute",
            MethodName = "setUserMute",
            JsonPropertyName = "muted"
        };
    }
}
