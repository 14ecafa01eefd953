/*
 * Exposes a channel's state flags as paired mask and flag properties, keyed by a public flag enum.
 * The constructor maps each public flag to one or more device-side state names from a private
 * enum. For each flag it builds a mask property on the channel's faultMask key and a flag property
 * on its value key. The public getters look each pair up in two dictionaries filled once in the
 * constructor, so the dictionaries and the getters must stay in step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Galladex.IXSeriesAPI
{

    public class ChannelStatus
    {
        /// <summary>
        /// Filled only in the constructor and not changed afterwards; mask properties also receive
        /// the channel index, flag properties do not.
        /// </summary>
        private readonly Dictionary<ChannelStateFlags, IXChannelFaultMaskProperty> maskProperties
            = new Dictionary<ChannelStateFlags, IXChannelFaultMaskProperty>();

        private readonly Dictionary<ChannelStateFlags, IXFaultFlagProperty> flagProperties
            = new Dictionary<ChannelStateFlags, IXFaultFlagProperty>();

        /// <summary>
        /// Each getter does a dictionary lookup on every access and returns the instance stored by
        /// the constructor. All fourteen public pairs have an entry, because the constructor
        /// registers thirteen single-state flags plus GainReduction.
        /// </summary>
        public IXChannelFaultMaskProperty InputFailoverMask => GetMask(ChannelStateFlags.InputFailover);
        public IXFaultFlagProperty InputFailoverFlag => GetFlag(ChannelStateFlags.InputFailover);
        public IXChannelFaultMaskProperty MuteMask => GetMask(ChannelStateFlags.Mute);
        public IXFaultFlagProperty MuteFlag => GetFlag(ChannelStateFlags.Mute);
        public IXChannelFaultMaskProperty ThermalWarningMask => GetMask(ChannelStateFlags.ThermalWarning);
        public IXFaultFlagProperty ThermalWarningFlag => GetFlag(ChannelStateFlags.ThermalWarning);
        public IXChannelFaultMaskProperty GainReductionMask => GetMask(ChannelStateFlags.GainReduction);
        public IXFaultFlagProperty GainReductionFlag => GetFlag(ChannelStateFlags.GainReduction);
        public IXChannelFaultMaskProperty ProtectMask => GetMask(ChannelStateFlags.Protect);
        public IXFaultFlagProperty ProtectFlag => GetFlag(ChannelStateFlags.Protect);
        public IXChannelFaultMaskProperty LoadNotValidMask => GetMask(ChannelStateFlags.LoadNotValid);
        public IXFaultFlagProperty LoadNotValidFlag => GetFlag(ChannelStateFlags.LoadNotValid);
        public IXChannelFaultMaskProperty LoadShortMask => GetMask(ChannelStateFlags.LoadShort);
        public IXFaultFlagProperty LoadShortFlag => GetFlag(ChannelStateFlags.LoadShort);
        public IXChannelFaultMaskProperty LoadOpenMask => GetMask(ChannelStateFlags.LoadOpen);
        public IXFaultFlagProperty LoadOpenFlag => GetFlag(ChannelStateFlags.LoadOpen);
        public IXChannelFaultMaskProperty OutputPilotFailMask => GetMask(ChannelStateFlags.OutputPilotFail);
        public IXFaultFlagProperty OutputPilotFailFlag => GetFlag(ChannelStateFlags.OutputPilotFail);
        public IXChannelFaultMaskProperty PilotNotValidMask => GetMask(ChannelStateFlags.PilotNotValid);
        public IXFaultFlagProperty PilotNotValidFlag => GetFlag(ChannelStateFlags.PilotNotValid);
        public IXChannelFaultMaskProperty PilotShortMask => GetMask(ChannelStateFlags.PilotShort);
        public IXFaultFlagProperty PilotShortFlag => GetFlag(ChannelStateFlags.PilotShort);
        public IXChannelFaultMaskProperty PilotOpenMask => GetMask(ChannelStateFlags.PilotOpen);
        public IXFaultFlagProperty PilotOpenFlag => GetFlag(ChannelStateFlags.PilotOpen);
        public IXChannelFaultMaskProperty WarningMask => GetMask(ChannelStateFlags.Warning);
        public IXFaultFlagProperty WarningFlag => GetFlag(ChannelStateFlags.Warning);
        public IXChannelFaultMaskProperty ErrorMask => GetMask(ChannelStateFlags.Error);
        public IXFaultFlagProperty ErrorFlag => GetFlag(ChannelStateFlags.Error);

        public ChannelStatus(IXController controller, string path, int channelIdx)
        {
            // Both keys hang off the channel path, for example
            // "device/channel/1/stateFlags/faultMask" and "device/channel/1/stateFlags/value".
            string maskPath = path + "stateFlags/faultMask";
            string flagPath = path + "stateFlags/value";

            // Maps each public flag to the single device state it watches, and the names need not
            // match, as with ThermalWarning to Thermal and Warning to WarningCh. A flag added here
            // gets both properties automatically but still needs a getter above.
            var states = new Dictionary<ChannelStateFlags, StateFlags>
            {
                { ChannelStateFlags.InputFailover, StateFlags.InputFailover },
                { ChannelStateFlags.Mute, StateFlags.Mute },
                { ChannelStateFlags.ThermalWarning, StateFlags.Thermal },
                { ChannelStateFlags.Protect, StateFlags.Protect },
                { ChannelStateFlags.LoadNotValid, StateFlags.LoadNotValid },
                { ChannelStateFlags.LoadShort, StateFlags.LoadShort },
                { ChannelStateFlags.LoadOpen, StateFlags.LoadOpen },
                { ChannelStateFlags.OutputPilotFail, StateFlags.OutputPilotFail },
                { ChannelStateFlags.PilotNotValid,  StateFlags.PilotNotValid },
                { ChannelStateFlags.PilotShort, StateFlags.PilotShort },
                { ChannelStateFlags.PilotOpen, StateFlags.PilotOpen },
                { ChannelStateFlags.Warning, StateFlags.WarningCh },
                { ChannelStateFlags.Error, StateFlags.ErrorCh },
            };

            // A key listed twice in the map would throw from its collection initializer, which
            // uses Add; the indexer assignments here would instead overwrite.
            foreach (var state in states)
            {
                maskProperties[state.Key] = new IXChannelFaultMaskProperty(controller, maskPath, channelIdx, state.Value);
                flagProperties[state.Key] = new IXFaultFlagProperty(controller, flagPath, state.Value);
            }

            // linked
            Enum[] gainReductionStates = { StateFlags.GainReductionLo, StateFlags.GainReductionHi };
            // GainReduction stays out of the map because it covers two device states. The Enum[]
            // overloads receive both GainReductionLo and GainReductionHi, so one public mask and
            // one flag span the pair. Because this runs after the loop, it would replace any
            // GainReduction entry placed in the map.
            maskProperties[ChannelStateFlags.GainReduction] = new IXChannelFaultMaskProperty(controller, maskPath, channelIdx, gainReductionStates);
            flagProperties[ChannelStateFlags.GainReduction] = new IXFaultFlagProperty(controller, flagPath, gainReductionStates);
        }

        /// <summary>
        /// Returns null instead of throwing when a flag was not registered in the constructor, so a
        /// lookup for an unmapped ChannelStateFlags value yields null.
        /// </summary>
        private IXChannelFaultMaskProperty GetMask(ChannelStateFlags flag)
        {
            maskProperties.TryGetValue(flag, out IXChannelFaultMaskProperty mask);
            return mask;
        }

        /// <summary>
        /// Same lookup as GetMask but over the flag dictionary; an unregistered key also gives
        /// null.
        /// </summary>
        private IXFaultFlagProperty GetFlag(ChannelStateFlags flag)
        {
            flagProperties.TryGetValue(flag, out IXFaultFlagProperty value);
            return value;
        }

        /// <summary>
        /// Device-side state names, with the name string for each member held in its Description
        /// attribute. Members take implicit values in declaration order, 0 through 31, so ErrorCh
        /// is 0, Bit8 is 8 and GainReductionLo is 16. Inserting or reordering members shifts the
        /// values of every later member.
        /// </summary>
        private enum StateFlags
        {
            [Description("ERROR_CH")]
            ErrorCh,

            [Description("WARNING_CH")]
            WarningCh,

            [Description("CHANNEL_NOTREADY")]
            NotReady,

            [Description("PROTECT")]
            Protect,

            [Description("PROTECT_CH")]
            ProtectCh,

            [Description("THERM_WARN")]
            Thermal,

            [Description("OUTPUT_PILOT_FAIL")]
            OutputPilotFail,

            [Description("PILOT_LOAD_NOTVALID")]
            PilotNotValid,

            [Description("BIT8")]
            Bit8,

            [Description("BIT9")]
            Bit9,

            [Description("BIT10")]
            Bit10,

            [Description("BIT11")]
            Bit11,

            [Description("BIT12")]
            Bit12,

            [Description("BIT13")]
            Bit13,

            [Description("BIT14")]
            Bit14,

            [Description("BIT15")]
            Bit15,


            [Description("GAINRED_LO")]
            GainReductionLo,

            [Description("GAINRED_HI")]
            GainReductionHi,

            [Description("LOAD_OPEN")]
            LoadOpen,

            [Description("LOAD_SHORT")]
            LoadShort,

            [Description("LOAD_NOTVALID")]
            LoadNotValid,

            [Description("MUTE")]
            Mute,

            [Description("DSP_GENERATOR")]
            DspGenerator,

            [Description("DSP_SWEEP")]
            DspSweep,

            [Description("INPUT_PEAK")]
            InputPeak,

            [Description("INPUT_FAILOVER")]
            InputFailover,

            [Description("PILOT_LOAD_OPEN")]
            PilotOpen,

            [Description("PILOT_LOAD_SHORT")]
            PilotShort,

            [Description("BIT28")]
            Bit28,

            [Description("BIT29")]
            Bit29,

            [Description("BIT30")]
            Bit30,

            [Description("BIT31")]
            Bit32,
        }
    }
}
