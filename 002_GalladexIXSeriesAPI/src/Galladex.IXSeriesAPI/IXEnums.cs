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
