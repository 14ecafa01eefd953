/*
 * Exposes fault mask and fault flag settings found under a caller-supplied path as pairs of
 * property objects, keyed by the public DeviceStateFlags values. The constructor derives two paths
 * from that prefix. For every supported key it creates a VZXFaultMaskProperty on the mask path and
 * a VZXFaultFlagProperty on the value path, both bound to the same controller and to the same one
 * or more members of the private index enum. Some keys map to a single member and others to a
 * group, so one public flag can cover several underlying entries. The public getters only look
 * these objects up, and ResetCollectedError sends a command through the shared controller without
 * touching them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Galladex.VZXSeriesAPI;

/// <summary>
/// After construction the only state is the two dictionaries and the derived paths, and nothing in
/// this class changes them, so every getter returns the same instance on each read.
/// </summary>
public class StateFlags
{
    /// <summary>
    /// Member order sets the underlying values, because members take implicit values from 0 upward
    /// in declaration order. AudioMute is 24 because 24 members precede it, and DspWatchdogError is
    /// 61. Inserting or moving a member shifts the value of every member after it. Each member also
    /// carries a Description attribute string.
    /// </summary>
    private enum DeviceStateFlagsIdx {
        /// <summary>
        /// Maps alone to the WatchdogReset key in the constructor.
        /// </summary>
        [Description("STFLG_HLP_WATCHDOG_RESET")] WatchdogReset,
        /// <summary>
        /// The five members from ControlBoardRevision through FrontboardVariant are grouped
        /// together under the HardwareError key.
        /// </summary>
        [Description("STFLG_HLP_CONTROL_BOARD_REVISION")] ControlBoardRevision,
        [Description("STFLG_HLP_CONTROL_BOARD_VARIANT")] ControlBoardVariant,
        [Description("STFLG_HLP_AUDIO_BOARD_VARIANT")] AudioBoardVariant,
        [Description("STFLG_HLP_FRONTBOARD_REVISION")] FrontboardRevision,
        [Description("STFLG_HLP_FRONTBOARD_VARIANT")] FrontboardVariant,
        /// <summary>
        /// This pair is grouped under CpuOverTemp.
        /// </summary>
        [Description("STFLG_HLP_CPU_TEMPERATURE_HIGH")] CpuTemperatureHigh,
        [Description("STFLG_HLP_CPU_TEMPERATURE_LOW")] CpuTemperatureLow,
        /// <summary>
        /// ZynqReset and ZynqErrors together form the SoftwareError group.
        /// </summary>
        [Description("STFLG_HLP_ZYNQ_RESET")] ZynqReset,
        [Description("STFLG_HLP_ZYNQ_ERRORS")] ZynqErrors,
        [Description("STFLG_HLP_ADC_REFERENCE_VOLTAGE")] AdcReferenceVoltage,
        [Description("STFLG_HLP_SMPS_POWER_GOOD")] SmpsPowerGood,
        /// <summary>
        /// SmpsTemperatureHigh and SmpsTemperatureLow are grouped under PsuOverTemp, separately
        /// from the power-good members that form PsuError.
        /// </summary>
        [Description("STFLG_HLP_SMPS_TEMPERATURE_HIGH")] SmpsTemperatureHigh,
        [Description("STFLG_HLP_SMPS_TEMPERATURE_LOW")] SmpsTemperatureLow,
        [Description("STFLG_HLP_FAN_FAILURE")] FanFailure,
        /// <summary>
        /// Pg3v3Audio through Pg24v are grouped under PsuError, while Pg48vPhantom below maps alone
        /// to PhantomFail.
        /// </summary>
        [Description("STFLG_HLP_PG_3V3_AUDIO")] Pg3v3Audio,
        [Description("STFLG_HLP_PG_5V")] Pg5v,
        [Description("STFLG_HLP_PG_12V")] Pg12v,
        [Description("STFLG_HLP_PG_24V")] Pg24v,
        [Description("STFLG_HLP_PG_48V_PHANTOM")] Pg48vPhantom,
        [Description("STFLG_HLP_EXT_FUSE_TRIGGER")] ExtFuseTrigger,
        /// <summary>
        /// Cst08Error and WpError back CstHardwareError and WpHardwareError. These are separate
        /// from the numbered per-unit members further down.
        /// </summary>
        [Description("STFLG_HLP_CST08_ERROR")] Cst08Error,
        [Description("STFLG_HLP_WP_ERROR")] WpError,
        [Description("STFLG_HLP_CAN_BUS_ERROR")] CanBusError,
        [Description("STFLG_HLP_AUDIO_MUTE")] AudioMute,
        /// <summary>
        /// Every member from here to Player8Error maps one-to-one to a DeviceStateFlags key with
        /// the same name.
        /// </summary>
        [Description("STFLG_ZNQ_CST_1_ERROR")] Cst1Error,
        [Description("STFLG_ZNQ_CST_2_ERROR")] Cst2Error,
        [Description("STFLG_ZNQ_CST_3_ERROR")] Cst3Error,
        [Description("STFLG_ZNQ_CST_4_ERROR")] Cst4Error,
        [Description("STFLG_ZNQ_CST_5_ERROR")] Cst5Error,
        [Description("STFLG_ZNQ_CST_6_ERROR")] Cst6Error,
        [Description("STFLG_ZNQ_CST_7_ERROR")] Cst7Error,
        [Description("STFLG_ZNQ_CST_8_ERROR")] Cst8Error,
        [Description("STFLG_ZNQ_WP_1_ERROR")] Wp1Error,
        [Description("STFLG_ZNQ_WP_2_ERROR")] Wp2Error,
        [Description("STFLG_ZNQ_WP_3_ERROR")] Wp3Error,
        [Description("STFLG_ZNQ_WP_4_ERROR")] Wp4Error,
        [Description("STFLG_ZNQ_WP_5_ERROR")] Wp5Error,
        [Description("STFLG_ZNQ_WP_6_ERROR")] Wp6Error,
        [Description("STFLG_ZNQ_WP_7_ERROR")] Wp7Error,
        [Description("STFLG_ZNQ_WP_8_ERROR")] Wp8Error,
        [Description("STFLG_ZNQ_WP_9_ERROR")] Wp9Error,
        [Description("STFLG_ZNQ_WP_10_ERROR")] Wp10Error,
        [Description("STFLG_ZNQ_WP_11_ERROR")] Wp11Error,
        [Description("STFLG_ZNQ_WP_12_ERROR")] Wp12Error,
        [Description("STFLG_ZNQ_WP_13_ERROR")] Wp13Error,
        [Description("STFLG_ZNQ_WP_14_ERROR")] Wp14Error,
        [Description("STFLG_ZNQ_WP_15_ERROR")] Wp15Error,
        [Description("STFLG_ZNQ_WP_16_ERROR")] Wp16Error,
        [Description("STFLG_ZNQ_PLAYER_1_ERROR")] Player1Error,
        [Description("STFLG_ZNQ_PLAYER_2_ERROR")] Player2Error,
        [Description("STFLG_ZNQ_PLAYER_3_ERROR")] Player3Error,
        [Description("STFLG_ZNQ_PLAYER_4_ERROR")] Player4Error,
        [Description("STFLG_ZNQ_PLAYER_5_ERROR")] Player5Error,
        [Description("STFLG_ZNQ_PLAYER_6_ERROR")] Player6Error,
        [Description("STFLG_ZNQ_PLAYER_7_ERROR")] Player7Error,
        [Description("STFLG_ZNQ_PLAYER_8_ERROR")] Player8Error,
        /// <summary>
        /// HighCpuError alone backs HiCpu, while the two members after it are grouped under
        /// HiMemory.
        /// </summary>
        [Description("STFLG_ZNQ_HIGH_CPU_ERROR")] HighCpuError,
        [Description("STFLG_ZNQ_HIGH_FLASH_ERROR")] HighFlashError,
        [Description("STFLG_ZNQ_HIGH_MEMORY_ERROR")] HighMemoryError,
        /// <summary>
        /// This pair and the next member are grouped under DspError.
        /// </summary>
        [Description("STFLG_DSP_MEMORY_ERROR")] DspMemoryError,
        [Description("STFLG_DSP_WATCHDOG_ERROR")] DspWatchdogError
    }

    /// <summary>
    /// Shared by every mask and flag object built in the constructor and by ResetCollectedError.
    /// </summary>
    private readonly VZXController controller;

    /// <summary>
    /// Filled once in the constructor. Each registration writes this dictionary and flagProperties
    /// with the same key, so the two always hold the same key set.
    /// </summary>
    private readonly Dictionary<DeviceStateFlags, VZXFaultMaskProperty> maskProperties = new();
    private readonly Dictionary<DeviceStateFlags, VZXFaultFlagProperty> flagProperties = new();

    /// <summary>
    /// Both paths are overwritten in the constructor before any property object is created, so the
    /// empty initial values are never passed on.
    /// </summary>
    private string maskPath = "";
    private string flagPath = "";

    /// <summary>
    /// Builds every mask and flag object up front, first the one-to-one keys and then seven grouped
    /// keys, so the getters never create anything later.
    /// </summary>
    public StateFlags(VZXController controller, string path)
    {
        this.controller = controller;
        // The path is used as a plain prefix with no separator inserted. "dev/" yields
        // "dev/stateFlags/faultMask", but "dev" yields "devstateFlags/faultMask". A null path
        // concatenates as empty, giving "stateFlags/faultMask".
        maskPath = path + "stateFlags/faultMask";
        flagPath = path + "stateFlags/value";
        // Holds 41 keys that each map to exactly one index member. The collection initializer
        // calls Add, so a repeated key throws ArgumentException during construction instead of
        // replacing an entry. Several names differ between the two sides, for example FanFail maps
        // to FanFailure and ExternalFuseFail maps to ExtFuseTrigger.
        var singles = new Dictionary<DeviceStateFlags, DeviceStateFlagsIdx>
        {
            { DeviceStateFlags.WatchdogReset, DeviceStateFlagsIdx.WatchdogReset },
            { DeviceStateFlags.AudioMute, DeviceStateFlagsIdx.AudioMute },
            { DeviceStateFlags.PhantomFail, DeviceStateFlagsIdx.Pg48vPhantom },
            { DeviceStateFlags.HiCpu, DeviceStateFlagsIdx.HighCpuError },
            { DeviceStateFlags.FanFail, DeviceStateFlagsIdx.FanFailure },
            { DeviceStateFlags.ExternalFuseFail, DeviceStateFlagsIdx.ExtFuseTrigger },
            { DeviceStateFlags.CanBusError, DeviceStateFlagsIdx.CanBusError },
            { DeviceStateFlags.CstHardwareError, DeviceStateFlagsIdx.Cst08Error },
            { DeviceStateFlags.WpHardwareError, DeviceStateFlagsIdx.WpError },
            { DeviceStateFlags.Cst1Error, DeviceStateFlagsIdx.Cst1Error },
            { DeviceStateFlags.Cst2Error, DeviceStateFlagsIdx.Cst2Error },
            { DeviceStateFlags.Cst3Error, DeviceStateFlagsIdx.Cst3Error },
            { DeviceStateFlags.Cst4Error, DeviceStateFlagsIdx.Cst4Error },
            { DeviceStateFlags.Cst5Error, DeviceStateFlagsIdx.Cst5Error },
            { DeviceStateFlags.Cst6Error, DeviceStateFlagsIdx.Cst6Error },
            { DeviceStateFlags.Cst7Error, DeviceStateFlagsIdx.Cst7Error },
            { DeviceStateFlags.Cst8Error, DeviceStateFlagsIdx.Cst8Error },
            { DeviceStateFlags.Wp1Error, DeviceStateFlagsIdx.Wp1Error },
            { DeviceStateFlags.Wp2Error, DeviceStateFlagsIdx.Wp2Error },
            { DeviceStateFlags.Wp3Error, DeviceStateFlagsIdx.Wp3Error },
            { DeviceStateFlags.Wp4Error, DeviceStateFlagsIdx.Wp4Error },
            { DeviceStateFlags.Wp5Error, DeviceStateFlagsIdx.Wp5Error },
            { DeviceStateFlags.Wp6Error, DeviceStateFlagsIdx.Wp6Error },
            { DeviceStateFlags.Wp7Error, DeviceStateFlagsIdx.Wp7Error },
            { DeviceStateFlags.Wp8Error, DeviceStateFlagsIdx.Wp8Error },
            { DeviceStateFlags.Wp9Error, DeviceStateFlagsIdx.Wp9Error },
            { DeviceStateFlags.Wp10Error, DeviceStateFlagsIdx.Wp10Error },
            { DeviceStateFlags.Wp11Error, DeviceStateFlagsIdx.Wp11Error },
            { DeviceStateFlags.Wp12Error, DeviceStateFlagsIdx.Wp12Error },
            { DeviceStateFlags.Wp13Error, DeviceStateFlagsIdx.Wp13Error },
            { DeviceStateFlags.Wp14Error, DeviceStateFlagsIdx.Wp14Error },
            { DeviceStateFlags.Wp15Error, DeviceStateFlagsIdx.Wp15Error },
            { DeviceStateFlags.Wp16Error, DeviceStateFlagsIdx.Wp16Error },
            { DeviceStateFlags.Player1Error, DeviceStateFlagsIdx.Player1Error },
            { DeviceStateFlags.Player2Error, DeviceStateFlagsIdx.Player2Error },
            { DeviceStateFlags.Player3Error, DeviceStateFlagsIdx.Player3Error },
            { DeviceStateFlags.Player4Error, DeviceStateFlagsIdx.Player4Error },
            { DeviceStateFlags.Player5Error, DeviceStateFlagsIdx.Player5Error },
            { DeviceStateFlags.Player6Error, DeviceStateFlagsIdx.Player6Error },
            { DeviceStateFlags.Player7Error, DeviceStateFlagsIdx.Player7Error },
            { DeviceStateFlags.Player8Error, DeviceStateFlagsIdx.Player8Error },
        };
        // Indexer assignment replaces any existing entry rather than throwing. Writing both
        // dictionaries in the same step keeps their key sets identical.
        foreach(var kvp in singles) {
            // The single-member constructor form receives one index member, unlike the grouped
            // registrations below, which pass an Enum array.
            maskProperties[kvp.Key] = new VZXFaultMaskProperty(controller, maskPath, kvp.Value);
            flagProperties[kvp.Key] = new VZXFaultFlagProperty(controller, flagPath, kvp.Value);
        }
        {
            // Each brace block scopes its own array. The same array object is passed to both the
            // mask and the flag constructor, so the two share one member list. Group keys are
            // assigned after the singles, and an indexer write would replace a singles entry with
            // the same key; none of the seven group keys appears among the singles.
            var dspFlags = new Enum[] { DeviceStateFlagsIdx.DspMemoryError, DeviceStateFlagsIdx.DspWatchdogError };
            maskProperties[DeviceStateFlags.DspError] = new VZXFaultMaskProperty(controller, maskPath, dspFlags);
            flagProperties[DeviceStateFlags.DspError] = new VZXFaultFlagProperty(controller, flagPath, dspFlags);
        }
        {
            // Five board revision and variant members make up the HardwareError group.
            var hwFlags = new Enum[] {
                DeviceStateFlagsIdx.ControlBoardRevision,
                DeviceStateFlagsIdx.ControlBoardVariant,
                DeviceStateFlagsIdx.AudioBoardVariant,
                DeviceStateFlagsIdx.FrontboardRevision,
                DeviceStateFlagsIdx.FrontboardVariant
            };
            // Mask and flag for HardwareError use different paths but the same five-member array.
            maskProperties[DeviceStateFlags.HardwareError] = new VZXFaultMaskProperty(controller, maskPath, hwFlags);
            flagProperties[DeviceStateFlags.HardwareError] = new VZXFaultFlagProperty(controller, flagPath, hwFlags);
        }
        {
            // Two members make up the SoftwareError group.
            var swFlags = new Enum[] { DeviceStateFlagsIdx.ZynqReset, DeviceStateFlagsIdx.ZynqErrors };
            maskProperties[DeviceStateFlags.SoftwareError] = new VZXFaultMaskProperty(controller, maskPath, swFlags);
            flagProperties[DeviceStateFlags.SoftwareError] = new VZXFaultFlagProperty(controller, flagPath, swFlags);
        }
        {
            // Four power-good members make up the PsuError group; Pg48vPhantom is left out because
            // it is registered alone as PhantomFail.
            var psuFlags = new Enum[] {
                DeviceStateFlagsIdx.Pg3v3Audio,
                DeviceStateFlagsIdx.Pg5v,
                DeviceStateFlagsIdx.Pg12v,
                DeviceStateFlagsIdx.Pg24v
            };
            maskProperties[DeviceStateFlags.PsuError] = new VZXFaultMaskProperty(controller, maskPath, psuFlags);
            flagProperties[DeviceStateFlags.PsuError] = new VZXFaultFlagProperty(controller, flagPath, psuFlags);
        }
        {
            // The separate block lets the name psuFlags be reused. This array is a new object,
            // distinct from the PsuError array above.
            var psuFlags = new Enum[] {
                DeviceStateFlagsIdx.SmpsTemperatureHigh,
                DeviceStateFlagsIdx.SmpsTemperatureLow
            };
            maskProperties[DeviceStateFlags.PsuOverTemp] = new VZXFaultMaskProperty(controller, maskPath, psuFlags);
            flagProperties[DeviceStateFlags.PsuOverTemp] = new VZXFaultFlagProperty(controller, flagPath, psuFlags);
        }
        {
            // HighFlashError and HighMemoryError make up HiMemory, while HighCpuError stays a
            // single key.
            var memFlags = new Enum[] { DeviceStateFlagsIdx.HighFlashError, DeviceStateFlagsIdx.HighMemoryError };
            maskProperties[DeviceStateFlags.HiMemory] = new VZXFaultMaskProperty(controller, maskPath, memFlags);
            flagProperties[DeviceStateFlags.HiMemory] = new VZXFaultFlagProperty(controller, flagPath, memFlags);
        }
        {
            // Both CPU temperature members make up CpuOverTemp. With this block, seven grouped
            // keys are registered, giving 48 keys in each dictionary.
            var tempFlags = new Enum[] { DeviceStateFlagsIdx.CpuTemperatureHigh, DeviceStateFlagsIdx.CpuTemperatureLow };
            maskProperties[DeviceStateFlags.CpuOverTemp] = new VZXFaultMaskProperty(controller, maskPath, tempFlags);
            flagProperties[DeviceStateFlags.CpuOverTemp] = new VZXFaultFlagProperty(controller, flagPath, tempFlags);
        }
    }

    /// <summary>
    /// Each getter looks its key up on every access and returns the instance the constructor
    /// stored. Every key used by these getters is registered there, so the null branch of GetMask
    /// and GetFlag is not reached through them.
    /// </summary>
    public VZXFaultMaskProperty WatchdogResetMask => GetMask(DeviceStateFlags.WatchdogReset);
    public VZXFaultFlagProperty WatchdogResetFlag => GetFlag(DeviceStateFlags.WatchdogReset);
    public VZXFaultMaskProperty AudioMuteMask => GetMask(DeviceStateFlags.AudioMute);
    public VZXFaultFlagProperty AudioMuteFlag => GetFlag(DeviceStateFlags.AudioMute);
    /// <summary>
    /// DspError returns the grouped object for the two DSP members, not a single entry.
    /// </summary>
    public VZXFaultMaskProperty DspErrorMask => GetMask(DeviceStateFlags.DspError);
    public VZXFaultFlagProperty DspErrorFlag => GetFlag(DeviceStateFlags.DspError);

    /// <summary>
    /// Backed by the five-member board group built in the constructor.
    /// </summary>
    public VZXFaultMaskProperty HardwareErrorMask => GetMask(DeviceStateFlags.HardwareError);
    public VZXFaultFlagProperty HardwareErrorFlag => GetFlag(DeviceStateFlags.HardwareError);

    public VZXFaultMaskProperty SoftwareErrorMask => GetMask(DeviceStateFlags.SoftwareError);
    public VZXFaultFlagProperty SoftwareErrorFlag => GetFlag(DeviceStateFlags.SoftwareError);

    /// <summary>
    /// PsuError and PsuOverTemp are two separate groups: the power-good members and the SMPS
    /// temperature pair.
    /// </summary>
    public VZXFaultMaskProperty PsuErrorMask => GetMask(DeviceStateFlags.PsuError);
    public VZXFaultFlagProperty PsuErrorFlag => GetFlag(DeviceStateFlags.PsuError);
    public VZXFaultMaskProperty PsuOverTempMask => GetMask(DeviceStateFlags.PsuOverTemp);
    public VZXFaultFlagProperty PsuOverTempFlag => GetFlag(DeviceStateFlags.PsuOverTemp);

    /// <summary>
    /// PhantomFail reads the Pg48vPhantom member alone.
    /// </summary>
    public VZXFaultMaskProperty PhantomFailMask => GetMask(DeviceStateFlags.PhantomFail);
    public VZXFaultFlagProperty PhantomFailFlag => GetFlag(DeviceStateFlags.PhantomFail);
    /// <summary>
    /// HiMemory is grouped over flash and memory, while HiCpu just below is a single member.
    /// </summary>
    public VZXFaultMaskProperty HiMemoryMask => GetMask(DeviceStateFlags.HiMemory);
    public VZXFaultFlagProperty HiMemoryFlag => GetFlag(DeviceStateFlags.HiMemory);
    public VZXFaultMaskProperty HiCpuMask => GetMask(DeviceStateFlags.HiCpu);
    public VZXFaultFlagProperty HiCpuFlag => GetFlag(DeviceStateFlags.HiCpu);
    public VZXFaultMaskProperty CpuOverTempMask => GetMask(DeviceStateFlags.CpuOverTemp);
    public VZXFaultFlagProperty CpuOverTempFlag => GetFlag(DeviceStateFlags.CpuOverTemp);
    public VZXFaultMaskProperty FanFailMask => GetMask(DeviceStateFlags.FanFail);
    public VZXFaultFlagProperty FanFailFlag => GetFlag(DeviceStateFlags.FanFail);
    public VZXFaultMaskProperty ExternalFuseFailMask => GetMask(DeviceStateFlags.ExternalFuseFail);
    public VZXFaultFlagProperty ExternalFuseFailFlag => GetFlag(DeviceStateFlags.ExternalFuseFail);
    public VZXFaultMaskProperty CanBusErrorMask => GetMask(DeviceStateFlags.CanBusError);
    public VZXFaultFlagProperty CanBusErrorFlag => GetFlag(DeviceStateFlags.CanBusError);
    /// <summary>
    /// CstHardwareError and WpHardwareError are backed by Cst08Error and WpError. They are not a
    /// combination of the numbered Cst and Wp entries that follow.
    /// </summary>
    public VZXFaultMaskProperty CstHardwareErrorMask => GetMask(DeviceStateFlags.CstHardwareError);
    public VZXFaultFlagProperty CstHardwareErrorFlag => GetFlag(DeviceStateFlags.CstHardwareError);
    public VZXFaultMaskProperty WpHardwareErrorMask => GetMask(DeviceStateFlags.WpHardwareError);
    public VZXFaultFlagProperty WpHardwareErrorFlag => GetFlag(DeviceStateFlags.WpHardwareError);
    /// <summary>
    /// The numbered Cst, Wp and Player getters each cover exactly one same-named index member.
    /// </summary>
    public VZXFaultMaskProperty Cst1ErrorMask => GetMask(DeviceStateFlags.Cst1Error);
    public VZXFaultFlagProperty Cst1ErrorFlag => GetFlag(DeviceStateFlags.Cst1Error);
    public VZXFaultMaskProperty Cst2ErrorMask => GetMask(DeviceStateFlags.Cst2Error);
    public VZXFaultFlagProperty Cst2ErrorFlag => GetFlag(DeviceStateFlags.Cst2Error);
    public VZXFaultMaskProperty Cst3ErrorMask => GetMask(DeviceStateFlags.Cst3Error);
    public VZXFaultFlagProperty Cst3ErrorFlag => GetFlag(DeviceStateFlags.Cst3Error);
    public VZXFaultMaskProperty Cst4ErrorMask => GetMask(DeviceStateFlags.Cst4Error);
    public VZXFaultFlagProperty Cst4ErrorFlag => GetFlag(DeviceStateFlags.Cst4Error);
    public VZXFaultMaskProperty Cst5ErrorMask => GetMask(DeviceStateFlags.Cst5Error);
    public VZXFaultFlagProperty Cst5ErrorFlag=> GetFlag(DeviceStateFlags.Cst5Error);
    public VZXFaultMaskProperty Cst6ErrorMask => GetMask(DeviceStateFlags.Cst6Error);
    public VZXFaultFlagProperty Cst6ErrorFlag=> GetFlag(DeviceStateFlags.Cst6Error);
    public VZXFaultMaskProperty Cst7ErrorMask => GetMask(DeviceStateFlags.Cst7Error);
    public VZXFaultFlagProperty Cst7ErrorFlag=> GetFlag(DeviceStateFlags.Cst7Error);
    public VZXFaultMaskProperty Cst8ErrorMask => GetMask(DeviceStateFlags.Cst8Error);
    public VZXFaultFlagProperty Cst8ErrorFlag=> GetFlag(DeviceStateFlags.Cst8Error);
    public VZXFaultMaskProperty Wp1ErrorMask => GetMask(DeviceStateFlags.Wp1Error);
    public VZXFaultFlagProperty Wp1ErrorFlag=> GetFlag(DeviceStateFlags.Wp1Error);
    public VZXFaultMaskProperty Wp2ErrorMask => GetMask(DeviceStateFlags.Wp2Error);
    public VZXFaultFlagProperty Wp2ErrorFlag=> GetFlag(DeviceStateFlags.Wp2Error);
    public VZXFaultMaskProperty Wp3ErrorMask => GetMask(DeviceStateFlags.Wp3Error);
    public VZXFaultFlagProperty Wp3ErrorFlag=> GetFlag(DeviceStateFlags.Wp3Error);
    public VZXFaultMaskProperty Wp4ErrorMask => GetMask(DeviceStateFlags.Wp4Error);
    public VZXFaultFlagProperty Wp4ErrorFlag=> GetFlag(DeviceStateFlags.Wp4Error);
    public VZXFaultMaskProperty Wp5ErrorMask => GetMask(DeviceStateFlags.Wp5Error);
    public VZXFaultFlagProperty Wp5ErrorFlag=> GetFlag(DeviceStateFlags.Wp5Error);
    public VZXFaultMaskProperty Wp6ErrorMask => GetMask(DeviceStateFlags.Wp6Error);
    public VZXFaultFlagProperty Wp6ErrorFlag=> GetFlag(DeviceStateFlags.Wp6Error);
    public VZXFaultMaskProperty Wp7ErrorMask => GetMask(DeviceStateFlags.Wp7Error);
    public VZXFaultFlagProperty Wp7ErrorFlag=> GetFlag(DeviceStateFlags.Wp7Error);
    public VZXFaultMaskProperty Wp8ErrorMask => GetMask(DeviceStateFlags.Wp8Error);
    public VZXFaultFlagProperty Wp8ErrorFlag=> GetFlag(DeviceStateFlags.Wp8Error);
    public VZXFaultMaskProperty Wp9ErrorMask => GetMask(DeviceStateFlags.Wp9Error);
    public VZXFaultFlagProperty Wp9ErrorFlag=> GetFlag(DeviceStateFlags.Wp9Error);
    public VZXFaultMaskProperty Wp10ErrorMask => GetMask(DeviceStateFlags.Wp10Error);
    public VZXFaultFlagProperty Wp10ErrorFlag=> GetFlag(DeviceStateFlags.Wp10Error);
    public VZXFaultMaskProperty Wp11ErrorMask => GetMask(DeviceStateFlags.Wp11Error);
    public VZXFaultFlagProperty Wp11ErrorFlag=> GetFlag(DeviceStateFlags.Wp11Error);
    public VZXFaultMaskProperty Wp12ErrorMask => GetMask(DeviceStateFlags.Wp12Error);
    public VZXFaultFlagProperty Wp12ErrorFlag=> GetFlag(DeviceStateFlags.Wp12Error);
    public VZXFaultMaskProperty Wp13ErrorMask => GetMask(DeviceStateFlags.Wp13Error);
    public VZXFaultFlagProperty Wp13ErrorFlag=> GetFlag(DeviceStateFlags.Wp13Error);
    public VZXFaultMaskProperty Wp14ErrorMask => GetMask(DeviceStateFlags.Wp14Error);
    public VZXFaultFlagProperty Wp14ErrorFlag=> GetFlag(DeviceStateFlags.Wp14Error);
    public VZXFaultMaskProperty Wp15ErrorMask => GetMask(DeviceStateFlags.Wp15Error);
    public VZXFaultFlagProperty Wp15ErrorFlag=> GetFlag(DeviceStateFlags.Wp15Error);
    public VZXFaultMaskProperty Wp16ErrorMask => GetMask(DeviceStateFlags.Wp16Error);
    public VZXFaultFlagProperty Wp16ErrorFlag=> GetFlag(DeviceStateFlags.Wp16Error);

    /// <summary>
    /// Player1 through Player8 each have their own single-member mask and flag objects.
    /// </summary>
    public VZXFaultMaskProperty Player1ErrorMask => GetMask(DeviceStateFlags.Player1Error);
    public VZXFaultFlagProperty Player1ErrorFlag=> GetFlag(DeviceStateFlags.Player1Error);
    public VZXFaultMaskProperty Player2ErrorMask => GetMask(DeviceStateFlags.Player2Error);
    public VZXFaultFlagProperty Player2ErrorFlag=> GetFlag(DeviceStateFlags.Player2Error);
    public VZXFaultMaskProperty Player3ErrorMask => GetMask(DeviceStateFlags.Player3Error);
    public VZXFaultFlagProperty Player3ErrorFlag=> GetFlag(DeviceStateFlags.Player3Error);
    public VZXFaultMaskProperty Player4ErrorMask => GetMask(DeviceStateFlags.Player4Error);
    public VZXFaultFlagProperty Player4ErrorFlag=> GetFlag(DeviceStateFlags.Player4Error);
    public VZXFaultMaskProperty Player5ErrorMask => GetMask(DeviceStateFlags.Player5Error);
    public VZXFaultFlagProperty Player5ErrorFlag=> GetFlag(DeviceStateFlags.Player5Error);
    public VZXFaultMaskProperty Player6ErrorMask => GetMask(DeviceStateFlags.Player6Error);
    public VZXFaultFlagProperty Player6ErrorFlag=> GetFlag(DeviceStateFlags.Player6Error);
    public VZXFaultMaskProperty Player7ErrorMask => GetMask(DeviceStateFlags.Player7Error);
    public VZXFaultFlagProperty Player7ErrorFlag=> GetFlag(DeviceStateFlags.Player7Error);
    public VZXFaultMaskProperty Player8ErrorMask => GetMask(DeviceStateFlags.Player8Error);
    public VZXFaultFlagProperty Player8ErrorFlag=> GetFlag(DeviceStateFlags.Player8Error);
    /// <summary>
    /// Sends the command name with a null argument through the shared controller and awaits it. It
    /// leaves this object's dictionaries and paths unchanged, and any exception from SendCommand
    /// reaches the caller.
    /// </summary>
    public async Task ResetCollectedError()
    {
        await controller.SendCommand("resetCollectedError", null);
    }

    /// <summary>
    /// Returns null instead of throwing when the key was never registered. A new DeviceStateFlags
    /// value needs a constructor entry before a getter for it can return an object.
    /// </summary>
    private VZXFaultMaskProperty? GetMask(DeviceStateFlags flag) => 
        maskProperties.TryGetValue(flag, out var value) ? value : null;

    /// <summary>
    /// Mirrors GetMask over flagProperties; since both dictionaries share one key set, a key found
    /// by one lookup is also found by the other.
    /// </summary>
    private VZXFaultFlagProperty? GetFlag(DeviceStateFlags flag) => 
        flagProperties.TryGetValue(flag, out var value) ? value : null;
}
