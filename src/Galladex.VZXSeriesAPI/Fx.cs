/*
 * Models one effects unit: per-input send levels and mutes, a return mute, a selection flag, and
 * the index of the loaded effect. The constructor builds one FxSend for every input of each kind,
 * sized by the Device counts, each with its own path segment ending in "/". Loading an effect goes
 * through LoadFx, which sends a command straight through the controller instead of writing a
 * property.
 */
using Galladex.Utilities;
using Galladex.Transport;

namespace Galladex.VZXSeriesAPI;

public class Fx
{
    /// <summary>
    /// Each array has one FxSend per input of that kind, in input-index order.
    /// </summary>
    private FxSend[] micInputs;
    private FxSend[] auxInputs;
    private FxSend[] periphInputs;
    private FxSend[] playerInputs;
    private VZXReadOnlyProperty<string> loadedIdx;
    private VZXProperty<bool> returnMute;
    private VZXProperty<bool> selected;
    /// <summary>
    /// Kept only so LoadFx can send its command.
    /// </summary>
    private VZXController controller;

    public FxSend[] MicInputs => this.micInputs;
    public FxSend[] AuxInputs => this.auxInputs;
    public FxSend[] PeriphInputs => this.periphInputs;
    public FxSend[] PlayerInputs => this.playerInputs;
    public IVZXReadOnlyProperty<string> LoadedIdx => this.loadedIdx;
    public IVZXProperty<bool> ReturnMute => this.returnMute;
    public IVZXProperty<bool> Selected => this.selected;

    /// <summary>
    /// Sub-paths such as path + "micInput/3/" end in "/", so FxSend's keys become path +
    /// "micInput/3/level" and path + "micInput/3/mute".
    /// </summary>
    public Fx(VZXController controller, string path)
    {
        this.controller = controller;

        this.micInputs = new FxSend[Device.NumMicInputs];

        for (int i = 0; i < Device.NumMicInputs; i++)
        {
            this.micInputs[i] = new FxSend(controller, $"{path}micInput/{i}/", i, InputType.Mic);
        }

        this.auxInputs = new FxSend[Device.NumAuxInputs];

        for (int i = 0; i < Device.NumAuxInputs; i++)
        {
            this.auxInputs[i] = new FxSend(controller, $"{path}auxInput/{i}/", i, InputType.Aux);
        }

        this.periphInputs = new FxSend[Device.NumPeriphInputs];

        for (int i = 0; i < Device.NumPeriphInputs; i++)
        {
            this.periphInputs[i] = new FxSend(controller, $"{path}periphInput/{i}/", i, InputType.Peripheral);
        }

        this.playerInputs = new FxSend[Device.NumPlayerInputs];

        for (int i = 0; i < Device.NumPlayerInputs; i++)
        {
            this.playerInputs[i] = new FxSend(controller, $"{path}playerInput/{i}/", i, InputType.Player);
        }

        // Read-only here; the only way this class changes the loaded effect is LoadFx.
        this.loadedIdx = new VZXReadOnlyProperty<string>(controller)
        {
            DBKey = $"{path}loadedIdx",
        };
        this.returnMute = new VZXProperty<bool>(controller)
        {
            DBKey = $"{path}fxReturnMute",
            MethodName = "setFxReturnMute",
            JsonPropertyName = "mute",
        };
        // Writes through the "selectVirtualMixerFX" method with a "selected" field.
        this.selected = new VZXProperty<bool>(controller)
        {
            DBKey = $"{path}selected",
            MethodName = "selectVirtualMixerFX",
            JsonPropertyName = "selected",
        };
    }

    /// <summary>
    /// Builds a one-entry parameter map {"fx": description of fxIdx} and sends
    /// "setVirtualMixerLoadedFx". Nothing is written to loadedIdx here.
    /// </summary>
    public async Task LoadFx(FxIdx fxIdx)
    {
        var param = new Dictionary<string, object>
        {
            { "fx", fxIdx.GetDescription() },
        };
        await this.controller.SendCommand("setVirtualMixerLoadedFx", param);
    }
}

/// <summary>
/// Holds the send from one input into the effect: a level and a mute, both addressed by input index
/// and type.
/// </summary>
public class FxSend
{
    private VZXInputProperty<float> level;
    private VZXInputProperty<bool> mute;

    public IVZXProperty<float> Level => this.level;
    public IVZXProperty<bool> Mute => this.mute;

    public FxSend(VZXController controller, string path, int inputIdx, InputType type)
    {
        // Clamps to -100..10 and formats with no decimals, so -12.4 displays as "-12 dB".
        this.level = new VZXInputProperty<float>(controller, inputIdx, type)
        {
            DBKey = $"{path}level",
            MethodName = "setVirtualMixerFxSendLevel",
            JsonPropertyName = "level",
            CoerceValue = v => Math.Max(-100f, Math.Min(10f, v)),
            Formatter = v => $"{v:F0} dB",
        };
        this.mute = new VZXInputProperty<bool>(controller, inputIdx, type)
        {
            DBKey = $"{path}mute",
            MethodName = "setVirtualMixerFxSendMute",
            JsonPropertyName = "mute",
        };
    }
}
