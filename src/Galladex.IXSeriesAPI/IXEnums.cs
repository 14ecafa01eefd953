/*
 * Enumerations for the IX series API. Members with a Description attribute pair a C# name with an
 * upper-case string form. NetOutput, for example, converts a NetOutputInputRoute with
 * GetDescription() before setting its route property. Enums without descriptions are plain 0-based
 * ordinals used as keys or flag names. The VU layout enum instead gives explicit array offsets.
 */
using System.ComponentModel;

namespace Galladex.IXSeriesAPI;

public enum AmplifierDriveMode
{
    [Description("DM_VERY_LOWZ")]
    DmVeryLowZ,
    [Description("DM_LOWZ")]
    DmLowZ,
    [Description("DM_70V")]
    Dm70V,
    [Description("DM_100V")]
    Dm100V
}

/// <summary>
/// Covers 24 sources: mic 0-7, Dante 8-15 and mix 16-23. NetOutputInputRoute below is a narrower
/// four-mic, four-mix set, so ordinals do not carry across the two enums: Mix1 is 16 here but 4
/// there.
/// </summary>
public enum ChannelInputRoute
{
    [Description("MIC_1")]
    Mic1,
    [Description("MIC_2")]
    Mic2,
    [Description("MIC_3")]
    Mic3,
    [Description("MIC_4")]
    Mic4,
    [Description("MIC_5")]
    Mic5,
    [Description("MIC_6")]
    Mic6,
    [Description("MIC_7")]
    Mic7,
    [Description("MIC_8")]
    Mic8,
    [Description("DANTE_1")]
    Dante1,
    [Description("DANTE_2")]
    Dante2,
    [Description("DANTE_3")]
    Dante3,
    [Description("DANTE_4")]
    Dante4,
    [Description("DANTE_5")]
    Dante5,
    [Description("DANTE_6")]
    Dante6,
    [Description("DANTE_7")]
    Dante7,
    [Description("DANTE_8")]
    Dante8,
    [Description("MIX_1")]
    Mix1,
    [Description("MIX_2")]
    Mix2,
    [Description("MIX_3")]
    Mix3,
    [Description("MIX_4")]
    Mix4,
    [Description("MIX_5")]
    Mix5,
    [Description("MIX_6")]
    Mix6,
    [Description("MIX_7")]
    Mix7,
    [Description("MIX_8")]
    Mix8
}

/// <summary>
/// Shares its first six members and strings with DspUserSuperEqType and adds the two Q shelves at
/// ordinals 6 and 7. A cast between the two enums only lines up for ordinals 0-5.
/// </summary>
public enum DspArrayEqType
{
    [Description("PARAM_EQ")]
    ParamEq,
    [Description("LOW_SHELF")]
    LowShelf,
    [Description("HIGH_SHELF")]
    HighShelf,
    [Description("LOWPASS")]
    Lowpass,
    [Description("HIGHPASS")]
    Highpass,
    [Description("ALLPASS")]
    Allpass,
    [Description("LOW_SHELFQ")]
    LowShelfQ,
    [Description("HIGH_SHELFQ")]
    HighShelfQ
}

public enum DspDelayUnit
{
    [Description("MICROSECONDS")]
    Microseconds,
    [Description("MILLISECONDS")]
    Milliseconds,
    [Description("SECONDS")]
    Seconds,
    [Description("SAMPLES")]
    Samples,
    [Description("FEET")]
    Feet,
    [Description("INCH")]
    Inch,
    [Description("CENTIMETERS")]
    Centimeters,
    [Description("METERS")]
    Meters
}

public enum DspEqSlopeType
{ 
    [Description("SLOPE_0DB")]
    Slope0DB,
    [Description("SLOPE_6DB")]
    Slope6DB,
    [Description("SLOPE_12DB")]
    Slope12DB
}

/// <summary>
/// Has no Description attributes, so each member is only its implicit ordinal, from InputFailover 0
/// to Error 13. Inserting a member renumbers every member after it.
/// </summary>
public enum ChannelStateFlags
{
    InputFailover,
    Mute,
    ThermalWarning,
    GainReduction,
    Protect,
    LoadNotValid,
    LoadShort,
    LoadOpen,
    OutputPilotFail,
    PilotNotValid,
    PilotShort,
    PilotOpen,
    Warning,
    Error
}

/// <summary>
/// Has 38 members with ordinals 0 to 37. As above, declaration order alone defines the values.
/// </summary>
public enum DeviceStateFlags
{
    CollectedError,
    MainsFault,
    MainsWarning,
    PowerStandby,
    PowerNotReady,
    EcoRail,
    Identify,
    PoEFail,
    PoELoaded,
    FanFail,
    Dante96kHz,
    DanteGlitchfree,
    DanteRstp,
    DantePrimaryFail,
    DanteSecondaryFail,
    DanteClockLocked,
    DanteClockMaster,
    ThermalProtect,
    SoftwareError,
    FirmwareUpdate,
    DeviceFault,
    SourceError,
    GPIO1,
    GPIO2,
    GPIO3,
    GPIOVoltageFail,
    Warning,
    TaskEngine,
    User1,
    User2,
    User3,
    User4,
    User5,
    User6,
    User7,
    User8,
    User9,
    User10,
}

/// <summary>
/// IX models; the description is the device's "device/model" string (8-channel models contain ":8")
/// </summary>
public enum Model
{
    [Description("IX-4:4")]
    IX4x4,
    [Description("IX-8:8")]
    IX8x8
}

public enum SampleRates
{
    [Description("SR_48")]
    Sr48,
    [Description("SR_96")]
    Sr96
}

public enum DspPolarity
{
    [Description("NON_INVERTING")]
    NonInverting,
    [Description("INVERTING")]
    Inverting
}

public enum NetworkMode
{
    [Description("NM_GLITCHFREE")]
    NmGlitchfree,
    [Description("NM_TRANSPARENT")]
    NmTransparent
}

public enum PresetSlotName
{
    [Description("SLOT_1")]
    Slot1,
    [Description("SLOT_2")]
    Slot2,
    [Description("SLOT_3")]
    Slot3,
    [Description("SLOT_4")]
    Slot4,
    [Description("SLOT_5")]
    Slot5,
    [Description("SLOT_6")]
    Slot6,
    [Description("SLOT_7")]
    Slot7,
    [Description("SLOT_8")]
    Slot8
}

/// <summary>
/// Public keys for MicStatus, which maps each member to a private flag. A member added here gets no
/// property until MicStatus maps it too, and until then GetMask and GetFlag return null for it.
/// </summary>
public enum MicInputStateFlags
{
    Error,
    Warning,
    Clip,
    PilotFail
}

/// <summary>
/// Public keys for NetStatus. All seven members are mapped there.
/// </summary>
public enum NetInputStateFlags
{
    Error,
    Warning,
    Clip,
    PilotFail,
    InterfaceError,
    DantePrimaryFail,
    DanteSecondaryFail
}

/// <summary>
/// First indices into "device/supermeter/vus" of the gain-reduction meters, one item per input
/// (after the mic VUs 0-7, net input VUs 8-15 and mixer output VUs 24-31)
/// </summary>
public enum IXVuMeterChannelLayout
{
    /// <summary>
    /// Each block is 8 items wide, so an input's item is the base plus its index. For example, the
    /// compressor meter of net input 3 is 56 + 3 = 59.
    /// </summary>
    DspAGC_MicInput = 32,
    DspAGC_NetInput = 40,
    DspCompressor_MicInput = 48,
    DspCompressor_NetInput = 56,
    DspNoiseGate_MicInput = 64,
    DspNoiseGate_NetInput = 72
}

public enum SignalGeneratorType
{
    [Description("SINE")]
    Sine,
    [Description("PINK_NOISE")]
    PinkNoise,
    [Description("WHITE_NOISE")]
    WhiteNoise
}

/// <summary>
/// Only mic 1-4 and mix 1-4 are offered. Its descriptions are the strings NetOutput writes as a
/// route.
/// </summary>
public enum NetOutputInputRoute
{
    [Description("MIC_1")]
    Mic1,
    [Description("MIC_2")]
    Mic2,
    [Description("MIC_3")]
    Mic3,
    [Description("MIC_4")]
    Mic4,
    [Description("MIX_1")]
    Mix1,
    [Description("MIX_2")]
    Mix2,
    [Description("MIX_3")]
    Mix3,
    [Description("MIX_4")]
    Mix4
}

public enum FailoverMode
{
    [Description("OFF")]
    Off,
    [Description("PILOT")]
    Pilot,
    [Description("SIGNAL")]
    Signal
}

public enum DspUserSuperEqType
{
    [Description("PARAM_EQ")]
    ParamEq,
    [Description("LOW_SHELF")]
    LowShelf,
    [Description("HIGH_SHELF")]
    HighShelf,
    [Description("LOWPASS")]
    Lowpass,
    [Description("HIGHPASS")]
    Highpass,
    [Description("ALLPASS")]
    Allpass
}
