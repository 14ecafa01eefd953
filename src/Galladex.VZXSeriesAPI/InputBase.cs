/*
 * Base for every input channel. It builds the channel's name, mode, mute, level and DSP
 * configuration properties, plus the processing blocks: high-pass, noise gate, four EQ bands, AGC
 * and compressor. All of them receive the same controller, path, input index and type. The linked
 * flag exists only on even-indexed inputs. The VU meter reads a slot of the shared
 * "device/supermeter/vus" array chosen from the input type. Subclasses reach the mode property
 * through its protected field.
 */
using Galladex.Utilities;
using Galladex.Transport;

namespace Galladex.VZXSeriesAPI;

public abstract class InputBase
{
    /// <summary>
    /// Protected, unlike the other fields, so derived classes can use mode directly.
    /// </summary>
    protected VZXInputProperty<string> mode;
    private VZXInputProperty<string> name;
    private DspHipassFilter hipassFilter;
    private DspNoiseGate noiseGate;
    private DspInputEqFilter[] eqFilters;
    private VZXInputProperty<string> dspConfig;
    private DspAGC agc;
    private DspCompressor compressor;
    private VZXInputProperty<bool> mute;
    private VZXInputProperty<bool> linked;
    private VZXInputProperty<float> level;
    private VZXReadOnlyArrayItemProperty<float?> vu;

    public IVZXProperty<string> Name => this.name;
    public IVZXProperty<string> Mode => this.mode;
    public DspHipassFilter HipassFilter => this.hipassFilter;
    public DspNoiseGate NoiseGate => this.noiseGate;
    public DspInputEqFilter[] EQ => this.eqFilters;
    public IVZXProperty<string> DspConfig => this.dspConfig;
    public DspAGC AGC => this.agc;
    public DspCompressor Compressor => this.compressor;
    public IVZXProperty<bool> Mute => this.mute;
    public IVZXProperty<bool> Linked => this.linked;
    public IVZXProperty<float> Level => this.level;
    public IVZXReadOnlyArrayProperty<float?> VU => this.vu;

    public InputBase(VZXController controller, string path, int inputIdx, InputType inputType)
    {
        // Names longer than 15 characters are cut, so "Lobby Microphone 1" becomes "Lobby
        // Microphon". This property also sets JsonIndexName to "inputIndex", which no other
        // property here does.
        this.name = new VZXInputProperty<string>(controller, inputIdx, inputType)
        {
            DBKey = $"{path}name",
            MethodName = "setInputChannelName",
            JsonIndexName = "inputIndex",
            JsonPropertyName = "name",
            CoerceValue = v => v.Length > 15 ? v.Substring(0, 15) : v,
        };

        this.mode = new VZXInputProperty<string>(controller, inputIdx, inputType)
        {
            DBKey = $"{path}mode",
            MethodName = "setInputMode",
            JsonPropertyName = "mode",
        };

        this.hipassFilter = new DspHipassFilter(controller, path, inputIdx, inputType);
        this.noiseGate = new DspNoiseGate(controller, path, inputIdx, inputType);
        // Exactly four bands; each gets its loop index 0..3 as filterIdx and so its own "eq/{i}/"
        // keys.
        this.eqFilters = new DspInputEqFilter[4];

        for (int i = 0; i < this.eqFilters.Length; i++)
        {
            this.eqFilters[i] = new DspInputEqFilter(controller, path, inputIdx, inputType, i);
        }

        this.dspConfig = new VZXInputProperty<string>(controller, inputIdx, inputType)
        {
            DBKey = $"{path}dspConfig",
            MethodName = "setInputDspConfig",
            JsonPropertyName = "dspConfig",
        };
        this.agc = new DspAGC(controller, path, inputIdx, inputType);
        this.compressor = new DspCompressor(controller, path, inputIdx, inputType);
        this.mute = new VZXInputProperty<bool>(controller, inputIdx, inputType)
        {
            DBKey = $"{path}mute",
            MethodName = "setInputMute",
            JsonPropertyName = "mute",
        };
        // Only even input indexes (0, 2, 4, ...) get this property; for odd ones the field stays
        // null, so Linked returns null.
        if (inputIdx % 2 == 0)
        {
            this.linked = new VZXInputProperty<bool>(controller, inputIdx, inputType)
            {
                DBKey = $"{path}linked",
                MethodName = "setInputLinked",
                JsonPropertyName = "linked",
            };
        }

        // Clamps to -100..10 and formats with one decimal, so -3.27 displays as "-3.3 dB".
        this.level = new VZXInputProperty<float>(controller, inputIdx, inputType)
        {
            DBKey = $"{path}level",
            MethodName = "setInputLevel",
            JsonPropertyName = "level",
            CoerceValue = valueIn => Math.Max(-100f, Math.Min(10f, valueIn)),
            Formatter = v => $"{v:F1} dB",
        };

        // Bases are 0, 8, 12 and 16, the same spacing the gate (48...) and compressor (72...) use.
        // For example, peripheral input 1 reads slot 13. An unlisted type leaves slot 0.
        int idx = 0;

        switch (inputType)
        {
            case InputType.Mic:
                idx = inputIdx;
                break;
            case InputType.Aux:
                idx = 8 + inputIdx;
                break;
            case InputType.Peripheral:
                idx = 12 + inputIdx;
                break;
            case InputType.Player:
                idx = 16 + inputIdx;
                break;
        }

        this.vu = new VZXReadOnlyArrayItemProperty<float?>(controller, idx)
        {
            DBKey = "device/supermeter/vus",
        };
    }

    /// <summary>
    /// Writes the GetDescription text of the enum into dspConfig.
    /// </summary>
    public async Task SetDspConfig(DspInputProcessingConfig config)
    {
        await this.dspConfig.SetValue(config.GetDescription());
    }
}
