/*
 * Models one virtual mixer: master name, level and mute as writable properties under "path +
 * virtualMixer/", one input object per mic, aux and player channel, an Fx block, and two VU meter
 * readings. The constructor sizes each input array from Device constants. It passes each input its
 * index along with a path ending in that same index.
 */
namespace Galladex.VZXSeriesAPI;
public class VirtualMixer
{
    private VZXProperty<string> name;
    public VZXProperty<string> Name => name;
    
    private VZXProperty<float> level;
    public VZXProperty<float> Level => level;

    private VZXProperty<bool> mute;
    public VZXProperty<bool> Mute => mute;

    private VirtualMixerMicInput[] micInputs;
    public VirtualMixerMicInput[] MicInputs => micInputs;

    private VirtualMixerAuxInput[] auxInputs;
    public VirtualMixerAuxInput[] AuxInputs => auxInputs;

    private VirtualMixerPlayerInput[] playerInputs;
    public VirtualMixerPlayerInput[] PlayerInputs => playerInputs;

    private Fx fx;
    public Fx Fx => fx;

    private VZXReadOnlyArrayItemProperty<float?> vuLeft;
    public IVZXReadOnlyArrayProperty<float?> VU_Left => vuLeft;
    private VZXReadOnlyArrayItemProperty<float?> vuRight;
    public IVZXReadOnlyArrayProperty<float?> VU_Right => vuRight;

    public VirtualMixer(VZXController controller, string path)
    {
        this.name = new VZXProperty<string>(controller)
        {
            DBKey = path + "virtualMixer/name",
            MethodName = "setVirtualMixerName",
            JsonPropertyName = "name",
        };
        this.level = new VZXProperty<float>(controller)
        {
            DBKey = path + "virtualMixer/level",
            MethodName = "setVirtualMixerMasterLevel",
            JsonPropertyName = "level",
            CoerceValue = v => Math.Max(-100f, Math.Min(10f, v)),
            Formatter = v => $"{v:F0} dB"
        };
        this.mute = new VZXProperty<bool>(controller)
        {
            DBKey = path + "virtualMixer/mute",
            MethodName = "setVirtualMixerMasterMute",
            JsonPropertyName = "mute"
        };

        micInputs = new VirtualMixerMicInput[Device.NumMicInputs];
        for (int i = 0; i < Device.NumMicInputs; i++)
        {
            micInputs[i] = new VirtualMixerMicInput(controller, $"{path}virtualMixer/micInput/{i}/", i);
        }

        auxInputs = new VirtualMixerAuxInput[Device.NumAuxInputs];
        for (int i = 0; i < Device.NumAuxInputs; i++)
        {
            auxInputs[i] = new VirtualMixerAuxInput(controller, $"{path}virtualMixer/auxInput/{i}/", i);
        }
        
        playerInputs = new VirtualMixerPlayerInput[Device.NumPlayerInputs];
        for (int i = 0; i < Device.NumPlayerInputs; i++)
        {
            playerInputs[i] = new VirtualMixerPlayerInput(controller, $"{path}virtualMixer/playerInput/{i}/", i);
        }
        
        // The Fx path carries no index, so each mixer holds a single effects block.
        fx = new Fx(controller, $"{path}virtualMixer/fx/");

        // The two meters read items 160 and 161 of one shared array key that ignores path. Every
        // VirtualMixer built this way therefore reports the same two meter values, and items are
        // nullable floats.
        this.vuLeft = new VZXReadOnlyArrayItemProperty<float?>(controller, 160)
        {
            DBKey = "device/supermeter/vus",
        };
        this.vuRight = new VZXReadOnlyArrayItemProperty<float?>(controller, 161)
        {
            DBKey = "device/supermeter/vus",
        };
    }
}
