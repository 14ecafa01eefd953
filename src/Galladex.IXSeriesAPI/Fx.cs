/*
 * Holds the loaded effect, its mute flag and its delay as properties with no channel index, each
 * keyed by path plus a suffix. LoadFx turns an effect enum from the VZX series namespace into the
 * string the loaded-index property holds.
 */
using FxIdx = Galladex.VZXSeriesAPI.FxIdx;
using Galladex.Utilities;

namespace Galladex.IXSeriesAPI;

public class Fx
{
    private IXProperty<string> loadedIdx;
    
    public IIXProperty<string> LoadedIdx => loadedIdx;

    private IXProperty<bool> mute;
    public IIXProperty<bool> Mute => mute;

    private IXProperty<float> delay;
    public IIXProperty<float> Delay => delay;

    public Fx(IXController controller, string path)
    {
        loadedIdx = new IXProperty<string>(controller)
        {
            DBKey = path + "loadedIdx",
            MethodName = "setLoadedFx",
            JsonPropertyName = "fx"
        };

        mute = new IXProperty<bool>(controller)
        {
            DBKey = path + "mute",
            MethodName = "setFxMute",
            JsonPropertyName = "mute"
        };

        // The delay uses the JSON name "ms" and clamps to 0 through 1000, so 1500 becomes 1000 and
        // -10 becomes 0.
        delay = new IXProperty<float>(controller)
        {
            DBKey = path + "delay",
            MethodName = "setFxDelay",
            JsonPropertyName = "ms",
            CoerceValue = v => Math.Max(0f, Math.Min(1000f, v))
        };
    }

    /// <summary>
    /// The loaded index is set to the enum member's GetDescription string, not its numeric value.
    /// </summary>
    public async Task LoadFx(FxIdx fxType) => await loadedIdx.SetValue(fxType.GetDescription());
}
