using System.ComponentModel;

namespace Galladex.Utilities
{
    /// <summary>
    /// Time synchronisation source of a device (IX and VZX)
    /// </summary>
    public enum TimeSync
    {
        /// <summary>
        /// GetEnumValueFromDescription matches these texts, so editing one changes which string
        /// maps to the member.
        /// </summary>
        [Description("NTP")]
        Ntp,
        [Description("DANTE")]
        Dante,
        [Description("MANUAL")]
        Manual
    }

    /// <summary>
    /// Signal generator mode of a device (IX and VZX)
    /// </summary>
    public enum SignalGeneratorMode
    {
        [Description("OFF")]
        Off,
        [Description("SINE")]
        Sine,
        [Description("PINK_NOISE")]
        PinkNoise,
        [Description("WHITE_NOISE")]
        WhiteNoise
    }
}
