/*
 * Builds the object model for one network input in the same way as MicInput. It has no line, gain
 * or phantom-power settings but adds an interface-supervision switch. Channel properties, DSP
 * children and status use the raw input index. The VU meter and FX send properties add 8, because
 * network inputs follow the eight mic inputs in those shared device arrays. NetStatus maps seven
 * public flags to per-input mask and value properties under the input's stateFlags path.
 */
using DspInputProcessingConfig = Galladex.VZXSeriesAPI.DspInputProcessingConfig;
using Galladex.Utilities;
using System.ComponentModel;

namespace Galladex.IXSeriesAPI;

public class NetInput
{
    private int inputIndex;
    private IXChannelProperty<string> name;
    private IXChannelProperty<float> level;
    private IXChannelProperty<bool> mute;
    private IXChannelProperty<float> trim;
    private IXChannelProperty<bool> linked;
    private IXChannelProperty<string> dspConfig;
    private IXChannelProperty<bool> interfaceSupervision;
    private DspPilotDetection pilotDetection;
    private DspHipassFilter hipassFilter;
    private DspNoiseGate noiseGate;
    private DspAGC agc;
    private DspCompressor compressor;
    private DspUserEqFilter[] eqFilter;
    private IXReadOnlyArrayItemProperty<float> vu;
    private IXArrayItemProperty<float> fxSendLevel;
    private IXArrayItemProperty<bool> fxSendMute;
    private NetStatus status;

    public IIXProperty<string> Name => name;
    public IIXProperty<float> Level => level;
    public IIXProperty<bool> Mute => mute;
    public IIXProperty<float> Trim => trim;
    /// <summary>
    /// Returns null for odd input indices, where no linked property is built.
    /// </summary>
    public IIXProperty<bool> Linked => inputIndex % 2 != 0 ? null : linked;
    public IIXProperty<string> DspConfig => dspConfig;
    public IIXProperty<bool> InterfaceSupervision => interfaceSupervision;
    public DspPilotDetection PilotDetection => pilotDetection;
    public DspHipassFilter HipassFilter => hipassFilter;
    public DspNoiseGate NoiseGate => noiseGate;
    public DspAGC AGC => agc;
    public DspCompressor Compressor => compressor;
    public DspUserEqFilter[] EQ => eqFilter;
    public IIXReadOnlyArrayProperty<float> Vu => vu;
    public IIXArrayProperty<float> FxSendLevel => fxSendLevel;
    public IIXArrayProperty<bool> FxSendMute => fxSendMute;
    public NetStatus Status => status;

    /// <summary>
    /// As in MicInput, the path is prefixed directly to each key and must end with its own
    /// separator.
    /// </summary>
    public NetInput(IXController controller, string path, int inputIdx)
    {
        inputIndex = inputIdx;
        name = new IXChannelProperty<string>(controller, inputIdx)
        {
            DBKey = $"{path}name",
            MethodName = "setNetInputName",
            JsonPropertyName = "name"
        };
        // Clamps to -80..10 dB, like the mic level.
        level = new IXChannelProperty<float>(controller, inputIdx)
        {
            DBKey = $"{path}level",
            MethodName = "setNetInputLevel",
            JsonPropertyName = "level",
            CoerceValue = v => Math.Max(-80f, Math.Min(10f, v)),
            Formatter = v => $"{v:F1} dB",
        };
        mute = new IXChannelProperty<bool>(controller, inputIdx)
        {
            DBKey = $"{path}mute",
            MethodName = "setNetInputMute",
            JsonPropertyName = "mute"
        }; 
        // Trim clamps to -30..12 dB, so 20 becomes 12.
        trim = new IXChannelProperty<float>(controller, inputIdx)
        {
            DBKey = $"{path}trim",
            MethodName = "setNetInputTrim",
            JsonPropertyName = "trim",
            CoerceValue = v => Math.Max(-30f, Math.Min(12f, v)),
            Formatter = v => $"{v:F1} dB"
        };
        // Linked exists only on even indices; odd ones keep a null field.
        if (inputIdx % 2 == 0)
        {
            linked = new IXChannelProperty<bool>(controller, inputIdx)
            {
                DBKey = $"{path}linked",
                MethodName = "setNetInputLinked",
                JsonPropertyName = "linked"
            };
        }
        dspConfig = new IXChannelProperty<string>(controller, inputIdx)
        {
            DBKey = $"{path}dspConfig",
            MethodName = "setNetInputDspConfig",
            JsonPropertyName = "config"
        };
        // The database key is 'inputRouteFailoverConfig', not a name matching the property. The
        // set method sends the bool under 'active'.
        interfaceSupervision = new IXChannelProperty<bool>(controller, inputIdx)
        {
            DBKey = $"{path}inputRouteFailoverConfig",
            MethodName = "setNetInputFailoverConfigInterface",
            JsonPropertyName = "active"
        };
        pilotDetection = new DspPilotDetection(controller, $"{path}pilotDetection/", inputIdx);
        hipassFilter = new DspHipassFilter(controller, $"{path}hipass/", inputIdx);
        noiseGate = new DspNoiseGate(controller, $"{path}noiseGate/", inputIdx);
        agc = new DspAGC(controller, $"{path}agc/", inputIdx);
        compressor = new DspCompressor(controller, $"{path}compressor/", inputIdx);
        // Builds four EQ bands at 'eq/i/', each given its band index i.
        eqFilter = new DspUserEqFilter[4];
        for (int i = 0; i < eqFilter.Length; i++)
        {
            eqFilter[i] = new DspUserEqFilter(controller, $"{path}eq/{i}/", inputIdx, i);
        }
        // Offsets the item by 8: network input 0 reads VU item 8 and input 7 reads item 15, after
        // the mic items 0-7.
        vu = new IXReadOnlyArrayItemProperty<float>(controller, inputIdx + 8)
        {
            DBKey = "device/supermeter/vus"
        };
        // Uses the same shared FX arrays as MicInput, so the +8 offset keeps network entries apart
        // from mic entries. For example, network input 2 writes item 10.
        fxSendLevel = new IXArrayItemProperty<float>(controller, inputIdx + 8)
        {
            DBKey = "device/fx/inputLevel",
            MethodName = "setFxInputLevel",
            JsonIndexName = "inputIndex",
            JsonPropertyName = "level",
            CoerceValue = v => Math.Max(-80f, Math.Min(10f, v)),
            Formatter = v => $"{v:F1} dB"
        };
        fxSendMute = new IXArrayItemProperty<bool>(controller, inputIdx + 8)
        {
            DBKey = "device/fx/inputMute",
            MethodName = "setFxInputMute",
            JsonIndexName = "inputIndex",
            JsonPropertyName = "mute"
        };
        // Status uses the unshifted inputIdx, like the channel properties.
        status = new NetStatus(controller, path, inputIdx);
    }

    /// <summary>
    /// Converts the same way as MicInput.SetDspConfig: the config's GetDescription() string is
    /// written through dspConfig.
    /// </summary>
    public async Task SetDspConfig(DspInputProcessingConfig config) => await dspConfig.SetValue(config.GetDescription());
}

/// <summary>
/// Works like MicStatus but with seven flags, adding the interface error and the Dante primary and
/// secondary failures.
/// </summary>
public class NetStatus
{
    private readonly Dictionary<NetInputStateFlags, IXChannelFaultMaskProperty> maskProperties = new();
    private readonly Dictionary<NetInputStateFlags, IXFaultFlagProperty> flagProperties = new();

    public IXChannelFaultMaskProperty ErrorMask => GetMask(NetInputStateFlags.Error);
    public IXFaultFlagProperty ErrorFlag => GetFlag(NetInputStateFlags.Error);
    public IXChannelFaultMaskProperty WarningMask => GetMask(NetInputStateFlags.Warning);
    public IXFaultFlagProperty WarningFlag => GetFlag(NetInputStateFlags.Warning);
    public IXChannelFaultMaskProperty ClipMask => GetMask(NetInputStateFlags.Clip);
    public IXFaultFlagProperty ClipFlag => GetFlag(NetInputStateFlags.Clip);
    public IXChannelFaultMaskProperty PilotFailMask => GetMask(NetInputStateFlags.PilotFail);
    public IXFaultFlagProperty PilotFailFlag => GetFlag(NetInputStateFlags.PilotFail);
    public IXChannelFaultMaskProperty InterfaceErrorlMask => GetMask(NetInputStateFlags.InterfaceError);
    public IXFaultFlagProperty InterfaceErrorFlag => GetFlag(NetInputStateFlags.InterfaceError);
    public IXChannelFaultMaskProperty PrimaryFaillMask => GetMask(NetInputStateFlags.DantePrimaryFail);
    public IXFaultFlagProperty PrimaryFailFlag => GetFlag(NetInputStateFlags.DantePrimaryFail);
    public IXChannelFaultMaskProperty SecondaryFailMask => GetMask(NetInputStateFlags.DanteSecondaryFail);
    public IXFaultFlagProperty SecondaryFailFlag => GetFlag(NetInputStateFlags.DanteSecondaryFail);

    public NetStatus(IXController controller, string path, int inputIdx)
    {
        string faultMaskPath = $"{path}stateFlags/faultMask";
        string flagValuePath = $"{path}stateFlags/value";

        var namesToFlags = new Dictionary<NetInputStateFlags, StateFlags>
        {
            { NetInputStateFlags.Error, StateFlags.ErrorCh},
            { NetInputStateFlags.Warning, StateFlags.WarningCh},
            { NetInputStateFlags.Clip, StateFlags.Clip},
            { NetInputStateFlags.PilotFail, StateFlags.PilotFail},
            { NetInputStateFlags.InterfaceError, StateFlags.InterfaceError },
            { NetInputStateFlags.DantePrimaryFail, StateFlags.DantePrimaryFail},
            { NetInputStateFlags.DanteSecondaryFail, StateFlags.DanteSecondaryFail},
        };

        foreach (var fn in namesToFlags)
        {
            // Creates one mask per flag for this input, all sharing the faultMask key. Each is
            // written through setIsNetInputStateFlagCollected.
            maskProperties[fn.Key] = new IXChannelFaultMaskProperty(controller, faultMaskPath, inputIdx, fn.Value)
            {
                MethodName = "setIsNetInputStateFlagCollected",
                JsonInputName = "input"
            };
            // The flag value gets no input index, only this input's value path.
            flagProperties[fn.Key] = new IXFaultFlagProperty(controller, flagValuePath, fn.Value);
        }
    }

    /// <summary>
    /// Returns null, not an exception, for an unmapped flag. Every NetInputStateFlags member is
    /// mapped above.
    /// </summary>
    private IXChannelFaultMaskProperty GetMask(NetInputStateFlags flag)
    {
        maskProperties.TryGetValue(flag, out var property);
        return property;
    }

    private IXFaultFlagProperty GetFlag(NetInputStateFlags flag)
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
        [Description("INTERFACE_ERROR")] InterfaceError,
        [Description("DANTE_PRIMARY_FAIL")] DantePrimaryFail,
        [Description("DANTE_SECONDARY_FAIL")] DanteSecondaryFail,
        [Description("BIT7")] Bit7
    }
}
