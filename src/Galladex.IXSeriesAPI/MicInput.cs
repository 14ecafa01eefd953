/*
 * Builds the object model for one microphone input. Each setting is a channel property bound to a
 * database key under the given path and to a named set method. The DSP blocks, the four EQ bands
 * and the status are child objects built with the same controller and input index. Reads and
 * writes go through these property objects, not through fields of MicInput. The VU and FX send
 * properties instead address shared device-wide arrays at the input's item. MicStatus pairs each
 * public state flag with a fault-mask property and a flag-value property under the input's
 * stateFlags path.
 */
using DspInputProcessingConfig = Galladex.VZXSeriesAPI.DspInputProcessingConfig;
using Galladex.Utilities;
using System.ComponentModel;

namespace Galladex.IXSeriesAPI;

public class MicInput
{
    /// <summary>
    /// Kept so the Linked getter can hide the property on odd inputs.
    /// </summary>
    private int inputIndex;
    private IXChannelProperty<string> name;
    private IXChannelProperty<float> level;
    private IXChannelProperty<bool> mute;
    private IXChannelProperty<bool> isLine;
    private IXChannelProperty<float> gainInDb;
    private IXChannelProperty<bool> phantomPower;
    private IXChannelProperty<float> trim;
    private IXChannelProperty<bool> linked;
    private IXChannelProperty<string> dspConfig;
    private DspPilotDetection pilotDetection;
    private DspHipassFilter hipassFilter;
    private DspNoiseGate noiseGate;
    private DspAGC agc;
    private DspCompressor compressor;
    private DspUserEqFilter[] eqFilter;
    private IXReadOnlyArrayItemProperty<float> vu;
    private IXArrayItemProperty<float> fxSendLevel;
    private IXArrayItemProperty<bool> fxSendMute;
    private MicStatus status;

    public IIXProperty<string> Name => name;
    public IIXProperty<float> Level => level;
    public IIXProperty<bool> Mute => mute;
    public IIXProperty<bool> IsLine => isLine;
    public IIXProperty<float> Gain => gainInDb;
    public IIXProperty<bool> PhantomPower => phantomPower;
    public IIXProperty<float> Trim => trim;
    /// <summary>
    /// Returns null for odd input indices (1, 3, 5 ...), where the constructor never creates
    /// linked, so callers must null-check it.
    /// </summary>
    public IIXProperty<bool> Linked => inputIndex % 2 != 0 ? null : linked;
    public IIXProperty<string> DspConfig => dspConfig;
    public DspPilotDetection PilotDetection => pilotDetection;
    public DspHipassFilter HipassFilter => hipassFilter;
    public DspNoiseGate NoiseGate => noiseGate;
    public DspAGC AGC => agc;
    public DspCompressor Compressor => compressor;
    public DspUserEqFilter[] EQ => eqFilter;
    public IIXReadOnlyArrayProperty<float> Vu => vu;
    public IIXArrayProperty<float> FxSendLevel => fxSendLevel;
    public IIXArrayProperty<bool> FxSendMute => fxSendMute;
    public MicStatus Status => status;

    /// <summary>
    /// The path is concatenated as-is before each key, so it must end with its own separator, like
    /// the 'pilotDetection/' and 'eq/i/' child paths built here. inputIdx is both the channel of
    /// every property and the item index into the shared arrays.
    /// </summary>
    public MicInput(IXController controller, string path, int inputIdx)
    {
        inputIndex = inputIdx;
        name = new IXChannelProperty<string>(controller, inputIdx)
        {
            DBKey = $"{path}name",
            MethodName = "setMicInputName",
            JsonPropertyName = "name"
        };
        // The clamp limits level to -80..10 dB, so 15 becomes 10 and -100 becomes -80. The
        // formatter shows one decimal, so -6.04 reads '-6.0 dB'.
        level = new IXChannelProperty<float>(controller, inputIdx)
        {
            DBKey = $"{path}level",
            MethodName = "setMicInputLevel",
            JsonPropertyName = "level",
            CoerceValue = v => Math.Max(-80f, Math.Min(10f, v)),
            Formatter = v => $"{v:F1} dB",
        };
        mute = new IXChannelProperty<bool>(controller, inputIdx)
        {
            DBKey = $"{path}mute",
            MethodName = "setMicInputMute",
            JsonPropertyName = "mute"
        };
        isLine = new IXChannelProperty<bool>(controller, inputIdx)
        {
            DBKey = $"{path}isLine",
            MethodName = "setMicInputIsLine",
            JsonPropertyName = "isLine"
        };
        // Gain has its own range of 0..60 dB, so a request of -5 clamps to 0. The JSON name is
        // 'gain' while the database key is 'gainInDb'.
        gainInDb = new IXChannelProperty<float>(controller, inputIdx)
        {
            DBKey = $"{path}gainInDb",
            MethodName = "setMicInputGain",
            JsonPropertyName = "gain",
            CoerceValue = v => Math.Max(0f, Math.Min(60f, v)),
            Formatter = v => $"{v:F1} dB"
        };
        phantomPower = new IXChannelProperty<bool>(controller, inputIdx)
        {
            DBKey = $"{path}phantomPower",
            MethodName = "setMicInputPhantomPower",
            JsonPropertyName = "phantomPower"
        };
        // Trim clamps to -30..12 dB, so 20 becomes 12.
        trim = new IXChannelProperty<float>(controller, inputIdx)
        {
            DBKey = $"{path}trim",
            MethodName = "setMicInputTrim",
            JsonPropertyName = "trim",
            CoerceValue = v => Math.Max(-30f, Math.Min(12f, v)),
            Formatter = v => $"{v:F1} dB"
        };
        // Only even inputs get a linked property; on odd ones the field stays null.
        if(inputIdx % 2 == 0)
        {
            linked = new IXChannelProperty<bool>(controller, inputIdx)
            {
                DBKey = $"{path}linked",
                MethodName = "setMicInputLinked",
                JsonPropertyName = "linked"
            };
        }
        // Holds the configuration as a raw string. SetDspConfig below is the typed way to write
        // it.
        dspConfig = new IXChannelProperty<string>(controller, inputIdx)
        {
            DBKey = $"{path}dspConfig",
            MethodName = "setMicInputDspConfig",
            JsonPropertyName = "config"
        };
        pilotDetection = new DspPilotDetection(controller, $"{path}pilotDetection/", inputIdx);
        hipassFilter = new DspHipassFilter(controller, $"{path}hipass/", inputIdx);
        noiseGate = new DspNoiseGate(controller, $"{path}noiseGate/", inputIdx);
        agc = new DspAGC(controller, $"{path}agc/", inputIdx);
        compressor = new DspCompressor(controller, $"{path}compressor/", inputIdx);
        // Builds four EQ bands, each with its own 'eq/i/' sub-path and band index i next to the
        // input index.
        eqFilter = new DspUserEqFilter[4];
        for (int i = 0; i < eqFilter.Length; i++)
        {
            eqFilter[i] = new DspUserEqFilter(controller, $"{path}eq/{i}/", inputIdx, i);
        }
        // Reads this read-only meter from the shared supermeter array at item inputIdx, so mic
        // inputs use items 0-7. NetInput offsets its items by 8.
        vu = new IXReadOnlyArrayItemProperty<float>(controller, inputIdx)
        { 
            DBKey = "device/supermeter/vus"
        };
        // The FX send level is one item of a device-wide array, so its index is sent under
        // 'inputIndex'. It uses the same -80..10 dB clamp as level.
        fxSendLevel = new IXArrayItemProperty<float>(controller, inputIdx)
        { 
            DBKey = "device/fx/inputLevel",
            MethodName = "setFxInputLevel",
            JsonIndexName = "inputIndex",
            JsonPropertyName = "level",
            CoerceValue = v => Math.Max(-80f, Math.Min(10f, v)),
            Formatter = v => $"{v:F1} dB"
        };
        fxSendMute = new IXArrayItemProperty<bool>(controller, inputIdx)
        { 
            DBKey = "device/fx/inputMute",
            MethodName = "setFxInputMute",
            JsonIndexName = "inputIndex",
            JsonPropertyName = "mute"
        };
        // Status gets the raw path and appends 'stateFlags/...' itself.
        status = new MicStatus(controller, path, inputIdx);
    }

    /// <summary>
    /// Converts the config with GetDescription() and writes that string through dspConfig. The
    /// returned task finishes when SetValue's task does.
    /// </summary>
    public async Task SetDspConfig(DspInputProcessingConfig config) => await dspConfig.SetValue(config.GetDescription());
}

/// <summary>
/// Groups one input's fault masks and flag values by MicInputStateFlags. Both dictionaries are
/// filled once in the constructor and not changed afterwards.
/// </summary>
public class MicStatus
{
    private readonly Dictionary<MicInputStateFlags, IXChannelFaultMaskProperty> maskProperties = new();
    private readonly Dictionary<MicInputStateFlags, IXFaultFlagProperty> flagProperties = new();

    public IXChannelFaultMaskProperty ErrorMask => GetMask(MicInputStateFlags.Error);
    public IXFaultFlagProperty ErrorFlag => GetFlag(MicInputStateFlags.Error);
    public IXChannelFaultMaskProperty WarningMask => GetMask(MicInputStateFlags.Warning);
    public IXFaultFlagProperty WarningFlag => GetFlag(MicInputStateFlags.Warning);
    public IXChannelFaultMaskProperty ClipMask => GetMask(MicInputStateFlags.Clip);
    public IXFaultFlagProperty ClipFlag => GetFlag(MicInputStateFlags.Clip);
    public IXChannelFaultMaskProperty PilotFailMask => GetMask(MicInputStateFlags.PilotFail);
    public IXFaultFlagProperty PilotFailFlag => GetFlag(MicInputStateFlags.PilotFail);

    public MicStatus(IXController controller, string path, int inputIdx)
    {
        // All masks share one key and all flag values another. The StateFlags member passed to
        // each property tells it which flag it handles.
        string faultMaskPath = $"{path}stateFlags/faultMask";
        string flagValuePath = $"{path}stateFlags/value";

        // Maps each public flag to the private StateFlags member given to its two properties.
        var namesToFlags = new Dictionary<MicInputStateFlags, StateFlags>
        {
            { MicInputStateFlags.Error, StateFlags.ErrorCh},
            { MicInputStateFlags.Warning, StateFlags.WarningCh},
            { MicInputStateFlags.Clip, StateFlags.Clip},
            { MicInputStateFlags.PilotFail, StateFlags.PilotFail},
        };

        foreach (var fn in namesToFlags)
        {
            // Each mask is per input, taking inputIdx and the JSON name 'input', and is written
            // through setIsMicInputStateFlagCollected. The flag value below takes no index, only
            // this input's value path.
            maskProperties[fn.Key] = new IXChannelFaultMaskProperty(controller, faultMaskPath, inputIdx, fn.Value)
            {
                MethodName = "setIsMicInputStateFlagCollected",
                JsonInputName = "input"
            };
            flagProperties[fn.Key] = new IXFaultFlagProperty(controller, flagValuePath, fn.Value);
        }
    }
    /// <summary>
    /// TryGetValue leaves property null for an unmapped flag, so the getters return null rather
    /// than throw. All four public flags are mapped above, so the public properties are set.
    /// </summary>
    private IXChannelFaultMaskProperty GetMask(MicInputStateFlags flag)
    {
        maskProperties.TryGetValue(flag, out var property);
        return property;
    }

    private IXFaultFlagProperty GetFlag(MicInputStateFlags flag)
    {
        flagProperties.TryGetValue(flag, out var property);
        return property;
    }

    private enum StateFlags
    {
        [Description("ERROR_CH")] ErrorCh,
        [Description("WARNING_CH")] WarningCh,
        [Description("CLIP")] Clip,
        [Description("PILOT_FAIL")] PilotFail,
        [Description("BIT4")] Bit4,
        [Description("BIT5")] Bit5,
        [Description("BIT6")] Bit6,
        [Description("BIT7")] Bit7,
    }
}
