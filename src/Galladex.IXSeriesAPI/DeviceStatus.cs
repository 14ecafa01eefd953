/*
 * Exposes a device's state flags as pairs of property objects, and sends two collected-error
 * commands through the controller. The constructor derives two paths from the device path. It then
 * fills two dictionaries keyed by DeviceStateFlags: each key gets an IXFaultMaskProperty on the
 * mask path and an IXFaultFlagProperty on the value path, both built from the same StateFlags
 * member or group of members. Most keys map to one member, while MainsFault, SoftwareError and
 * FirmwareUpdate each gather several. The public properties only look these objects up, so all of
 * them are created once, in the constructor, and shared by every caller.
 */
using Galladex.Transport;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace Galladex.IXSeriesAPI
{
    /// <summary>
    /// Holds no state beyond the controller, the two paths and the two lookup tables, all set in
    /// the constructor. Nothing in this class writes to the tables afterwards, so every getter
    /// returns the same instance on each call.
    /// </summary>
    public class DeviceStatus
    {
        /// <summary>
        /// Device controller
        /// </summary>
        private readonly IXController controller;

        /// <summary>
        /// Fault Masks
        /// </summary>
        private readonly Dictionary<DeviceStateFlags, IXFaultMaskProperty> maskProperties = new Dictionary<DeviceStateFlags, IXFaultMaskProperty>();
        
        /// <summary>
        /// Fault Flags
        /// </summary>
        private readonly Dictionary<DeviceStateFlags, IXFaultFlagProperty> flagProperties = new Dictionary<DeviceStateFlags, IXFaultFlagProperty>();

        /// <summary>
        /// Paths for state flags
        /// </summary>
        private string maskPath = "";
        /// <summary>
        /// Built in the constructor by appending stateFlags/value to the device path. maskPath gets
        /// stateFlags/faultMask the same way, so the mask and flag objects for one key differ only
        /// in which of these two paths they receive.
        /// </summary>
        private string flagPath = "";

        /// <summary>
        /// State flags for Ix
        /// </summary>
        private enum StateFlags
        {
            /// <summary>
            /// Members carry consecutive values from 0 to 79 with no gaps, each with an upper-case
            /// Description string. The members named BitNN keep the run unbroken, so a member's
            /// value always equals its zero-based place in the list. The enum is private, yet its
            /// members are handed to the property constructors as Enum values.
            /// </summary>
            [System.ComponentModel.Description("COLLECT_ERROR")]
            CollectError = 0,
            /// <summary>
            /// Exposed through the Warning key, so its properties are DeviceWarningMask and
            /// DeviceWarningFlag rather than anything named Collect.
            /// </summary>
            [System.ComponentModel.Description("COLLECT_WARNING")]
            CollectWarning = 1,
            [System.ComponentModel.Description("DEVICE_FAULT")]
            DeviceFault = 2,
            /// <summary>
            /// Several members get no DeviceStateFlags key in the constructor and so no property in
            /// this class: TypeUnknown, Dccd1Fault, Dccd2Fault, MicSpiFault, FrontSpiFault,
            /// ZynqNotReady, ProtectDevice, AuxDcFail, PoEWarn, the five Smps members, RailFault,
            /// PowerBoot, OmneoDante, OmneoRemote, DspError, DspDirty and every BitNN member.
            /// </summary>
            [System.ComponentModel.Description("TYPE_UNKNOWN")]
            TypeUnknown = 3,
            [System.ComponentModel.Description("DCCD1_FAULT")]
            Dccd1Fault = 4,
            [System.ComponentModel.Description("DCCD2_FAULT")]
            Dccd2Fault = 5,
            [System.ComponentModel.Description("MIC_SPI_FAULT")]
            MicSpiFault = 6,
            [System.ComponentModel.Description("FRONT_SPI_FAULT")]
            FrontSpiFault = 7,
            [System.ComponentModel.Description("ZYNQ_NOTREADY")]
            ZynqNotReady = 8,
            [System.ComponentModel.Description("FAN_FAIL")]
            FanFail = 9,
            [System.ComponentModel.Description("PROTECT_DEV")]
            ProtectDevice = 10,
            [System.ComponentModel.Description("AUXDC_FAIL")]
            AuxDcFail = 11,
            [System.ComponentModel.Description("POE_FAIL")]
            PoEFail = 12,
            [System.ComponentModel.Description("POE_WARN")]
            PoEWarn = 13,
            [System.ComponentModel.Description("POE_LOADED")]
            PoELoaded = 14,
            [System.ComponentModel.Description("BIT15")]
            Bit15 = 15,
            /// <summary>
            /// MainsFail and MainsBad (values 16 and 17) are never exposed alone; the constructor
            /// combines them under the single MainsFault key, while MainsWarning (18) keeps its own
            /// key.
            /// </summary>
            [System.ComponentModel.Description("MAINS_FAIL")]
            MainsFail = 16,
            [System.ComponentModel.Description("MAINS_BAD")]
            MainsBad = 17,
            [System.ComponentModel.Description("MAINS_WARN")]
            MainsWarning = 18,
            [System.ComponentModel.Description("SMPS_FAULT")]
            SmpsFault = 19,
            [System.ComponentModel.Description("SMPS_LIMIT")]
            SmpsLimit = 20,
            [System.ComponentModel.Description("SMPS_PROTECT")]
            SmpsProtect = 21,
            [System.ComponentModel.Description("SMPS_NOTPWRGOOD")]
            SmpsNotPwrGood = 22,
            [System.ComponentModel.Description("SMPS_OVERLOAD")]
            SmpsOverload = 23,
            [System.ComponentModel.Description("RAIL_FAULT")]
            RailFault = 24,
            [System.ComponentModel.Description("ECORAIL")]
            EcoRail = 25,
            [System.ComponentModel.Description("THERM_PROTECT")]
            ThermalProtect = 26,
            [System.ComponentModel.Description("POWER_STANDBY")]
            PowerStandby = 27,
            [System.ComponentModel.Description("POWER_BOOT")]
            PowerBoot = 28,
            [System.ComponentModel.Description("POWER_NOTREADY")]
            PowerNotReady = 29,
            [System.ComponentModel.Description("BIT30")]
            Bit30 = 30,
            /// <summary>
            /// Exposed as GPIOVoltageFail, at value 31 just before the three Gpio members that
            /// follow.
            /// </summary>
            [System.ComponentModel.Description("VGPIO_FAIL")]
            VGpioFail = 31,
            [System.ComponentModel.Description("GPIO_1")]
            Gpio1 = 32,
            [System.ComponentModel.Description("GPIO_2")]
            Gpio2 = 33,
            [System.ComponentModel.Description("GPIO_3")]
            Gpio3 = 34,
            /// <summary>
            /// The seven watchdog members, values 35 to 41, form the group behind the SoftwareError
            /// key; Bit42 after them is not part of it.
            /// </summary>
            [System.ComponentModel.Description("WATCHDOG_HW")]
            WatchdogHw = 35,
            [System.ComponentModel.Description("WATCHDOG_ZYNQ")]
            WatchdogZynq = 36,
            [System.ComponentModel.Description("WATCHDOG_SMPS")]
            WatchdogSmps = 37,
            [System.ComponentModel.Description("WATCHDOG_DCCD_1")]
            WatchdogDccd1 = 38,
            [System.ComponentModel.Description("WATCHDOG_DCCD_2")]
            WatchdogDccd2 = 39,
            [System.ComponentModel.Description("WATCHDOG_HELPER")]
            WatchdogHelper = 40,
            [System.ComponentModel.Description("WATCHDOG_DSP")]
            WatchdogDsp = 41,
            [System.ComponentModel.Description("BIT42")]
            Bit42 = 42,
            /// <summary>
            /// Members from here to Omneo96k are exposed under Dante names, each mapped one to one.
            /// The exceptions are OmneoDante and OmneoRemote, which get no key.
            /// </summary>
            [System.ComponentModel.Description("OMNEO_PORTDOWN_P")]
            OmneoPortDownPrimary = 43,
            [System.ComponentModel.Description("OMNEO_PORTDOWN_S")]
            OmneoPortDownSecondary = 44,
            [System.ComponentModel.Description("OMNEO_DANTE")]
            OmneoDante = 45,
            [System.ComponentModel.Description("OMNEO_REMOTE")]
            OmneoRemote = 46,
            [System.ComponentModel.Description("OMNEO_RSTP")]
            OmneoRstp = 47,
            [System.ComponentModel.Description("OMNEO_GLITCHFREE")]
            OmneoGlitchfree = 48,
            [System.ComponentModel.Description("OMNEO_CLOCK_LOCKED")]
            OmneoClockLocked = 49,
            [System.ComponentModel.Description("OMNEO_CLOCK_MASTER")]
            OmneoClockMaster = 50,
            [System.ComponentModel.Description("OMNEO_96K")]
            Omneo96k = 51,
            [System.ComponentModel.Description("BIT52")]
            Bit52 = 52,
            /// <summary>
            /// UpdatingHelper through UpdatingZynq (53 to 56) form the FirmwareUpdate group; Bit57
            /// is left out.
            /// </summary>
            [System.ComponentModel.Description("UPDATING_HELPER")]
            UpdatingHelper = 53,
            [System.ComponentModel.Description("UPDATING_DCCD")]
            UpdatingDccd = 54,
            [System.ComponentModel.Description("UPDATING_SMPS")]
            UpdatingSmps = 55,
            [System.ComponentModel.Description("UPDATING_ZYNQ")]
            UpdatingZynq = 56,
            [System.ComponentModel.Description("BIT57")]
            Bit57 = 57,
            [System.ComponentModel.Description("DSP_ERROR")]
            DspError = 58,
            [System.ComponentModel.Description("DSP_DIRTY")]
            DspDirty = 59,
            [System.ComponentModel.Description("BIT60")]
            Bit60 = 60,
            [System.ComponentModel.Description("TASK_ENGINE")]
            TaskEngine = 61,
            /// <summary>
            /// Exposed under the SourceError key, so its properties are SourceErrorMask and
            /// SourceErrorFlag.
            /// </summary>
            [System.ComponentModel.Description("SOURCE_FAIL")]
            SourceFail = 62,
            [System.ComponentModel.Description("IDENTIFY")]
            Identify = 63,
            /// <summary>
            /// UserFlag1 to UserFlag10 (64 to 73) map one to one onto User1 to User10; the BitNN
            /// members after them have no key.
            /// </summary>
            [System.ComponentModel.Description("USER_FLAG_1")]
            UserFlag1 = 64,
            [System.ComponentModel.Description("USER_FLAG_2")]
            UserFlag2 = 65,
            [System.ComponentModel.Description("USER_FLAG_3")]
            UserFlag3 = 66,
            [System.ComponentModel.Description("USER_FLAG_4")]
            UserFlag4 = 67,
            [System.ComponentModel.Description("USER_FLAG_5")]
            UserFlag5 = 68,
            [System.ComponentModel.Description("USER_FLAG_6")]
            UserFlag6 = 69,
            [System.ComponentModel.Description("USER_FLAG_7")]
            UserFlag7 = 70,
            [System.ComponentModel.Description("USER_FLAG_8")]
            UserFlag8 = 71,
            [System.ComponentModel.Description("USER_FLAG_9")]
            UserFlag9 = 72,
            [System.ComponentModel.Description("USER_FLAG_10")]
            UserFlag10 = 73,
            [System.ComponentModel.Description("BIT74")]
            Bit74 = 74,
            [System.ComponentModel.Description("BIT75")]
            Bit75 = 75,
            [System.ComponentModel.Description("BIT76")]
            Bit76 = 76,
            [System.ComponentModel.Description("BIT77")]
            Bit77 = 77,
            [System.ComponentModel.Description("BIT78")]
            Bit78 = 78,
            [System.ComponentModel.Description("BIT79")]
            Bit79 = 79,
        }
        /// <summary>
        /// DeviceStatus
        /// </summary>
        /// <param name="controller">The controller</param>
        /// <param name="path">Path to device</param>
        public DeviceStatus(IXController controller, string path)
        {
            // The controller reference is kept for the two command methods and is also handed to
            // every property object built below.
            this.controller = controller;
            // The suffix is appended with no separator, so the caller's path must already end with
            // one. A path of "amp/" gives "amp/stateFlags/faultMask", while "amp" would give
            // "ampstateFlags/faultMask".
            this.maskPath = path + "stateFlags/faultMask";
            // Same concatenation rule as the mask path. Both paths are fixed here, since nothing
            // else in the class assigns these fields.
            this.flagPath = path + "stateFlags/value";
            // The temporary table pairs 35 public keys with one StateFlags member each. A
            // collection initializer calls Add, so a repeated DeviceStateFlags key in it would
            // throw ArgumentException when the constructor runs, before any property object is
            // stored. The order of entries has no effect, since each one writes its own key.
            foreach (var keyValue in new Dictionary<DeviceStateFlags, StateFlags>(){
                { DeviceStateFlags.CollectedError, StateFlags.CollectError },
                { DeviceStateFlags.MainsWarning, StateFlags.MainsWarning },
                { DeviceStateFlags.PowerStandby, StateFlags.PowerStandby },
                { DeviceStateFlags.PowerNotReady, StateFlags.PowerNotReady },
                { DeviceStateFlags.EcoRail, StateFlags.EcoRail },
                { DeviceStateFlags.Identify, StateFlags.Identify },
                { DeviceStateFlags.PoEFail, StateFlags.PoEFail },
                { DeviceStateFlags.PoELoaded, StateFlags.PoELoaded },
                { DeviceStateFlags.FanFail, StateFlags.FanFail },
                { DeviceStateFlags.Dante96kHz, StateFlags.Omneo96k },
                { DeviceStateFlags.DanteGlitchfree, StateFlags.OmneoGlitchfree },
                { DeviceStateFlags.DanteRstp, StateFlags.OmneoRstp },
                { DeviceStateFlags.DantePrimaryFail, StateFlags.OmneoPortDownPrimary },
                { DeviceStateFlags.DanteSecondaryFail, StateFlags.OmneoPortDownSecondary },
                { DeviceStateFlags.DanteClockLocked, StateFlags.OmneoClockLocked },
                { DeviceStateFlags.DanteClockMaster, StateFlags.OmneoClockMaster },
                { DeviceStateFlags.ThermalProtect, StateFlags.ThermalProtect },
                { DeviceStateFlags.DeviceFault, StateFlags.DeviceFault },
                { DeviceStateFlags.SourceError, StateFlags.SourceFail },
                { DeviceStateFlags.GPIO1, StateFlags.Gpio1 },
                { DeviceStateFlags.GPIO2, StateFlags.Gpio2 },
                { DeviceStateFlags.GPIO3, StateFlags.Gpio3 },
                { DeviceStateFlags.GPIOVoltageFail, StateFlags.VGpioFail },
                { DeviceStateFlags.Warning, StateFlags.CollectWarning },
                { DeviceStateFlags.TaskEngine, StateFlags.TaskEngine },
                { DeviceStateFlags.User1, StateFlags.UserFlag1 },
                { DeviceStateFlags.User2, StateFlags.UserFlag2 },
                { DeviceStateFlags.User3, StateFlags.UserFlag3 },
                { DeviceStateFlags.User4, StateFlags.UserFlag4 },
                { DeviceStateFlags.User5, StateFlags.UserFlag5 },
                { DeviceStateFlags.User6, StateFlags.UserFlag6 },
                { DeviceStateFlags.User7, StateFlags.UserFlag7 },
                { DeviceStateFlags.User8, StateFlags.UserFlag8 },
                { DeviceStateFlags.User9, StateFlags.UserFlag9 },
                { DeviceStateFlags.User10, StateFlags.UserFlag10 }})
            {
                // The indexer assigns rather than adds, so writing a key twice replaces the
                // earlier object instead of throwing. The same StateFlags member goes to both the
                // mask and the flag object, which differ only in path.
                this.maskProperties[keyValue.Key] = new IXFaultMaskProperty(controller, maskPath, keyValue.Value);
                // After the loop both dictionaries hold the same 35 keys. The three grouped keys
                // below bring each dictionary to 38, matching the 38 keys the public getters ask
                // for.
                this.flagProperties[keyValue.Key] = new IXFaultFlagProperty(controller, flagPath, keyValue.Value);
            }
            // A group is passed as an Enum array instead of a single member. Because the array is
            // typed Enum rather than StateFlags, it would also accept members of other enum types.
            var mainsFlags = new Enum[] { StateFlags.MainsFail, StateFlags.MainsBad };
            // MainsFault is the first of three keys that stand for several members at once. How a
            // grouped property combines its members is decided inside IXFaultMaskProperty and
            // IXFaultFlagProperty, not here.
            this.maskProperties[DeviceStateFlags.MainsFault] = new IXFaultMaskProperty(controller, maskPath, mainsFlags);
            // One array instance serves both the mask and the flag object for this key.
            this.flagProperties[DeviceStateFlags.MainsFault] = new IXFaultFlagProperty(controller, flagPath, mainsFlags);
            // Seven watchdog members, values 35 to 41, back the SoftwareError key.
            var watchdogFlags = new Enum[]{ StateFlags.WatchdogHw, StateFlags.WatchdogZynq, StateFlags.WatchdogSmps, StateFlags.WatchdogDccd1, StateFlags.WatchdogDccd2, StateFlags.WatchdogHelper, StateFlags.WatchdogDsp };
            this.maskProperties[DeviceStateFlags.SoftwareError] = new IXFaultMaskProperty(controller, maskPath, watchdogFlags);
            this.flagProperties[DeviceStateFlags.SoftwareError] = new IXFaultFlagProperty(controller, flagPath, watchdogFlags);
            // Four update members, values 53 to 56, back the FirmwareUpdate key; Bit57, which sits
            // between them and DspError, is not included.
            var firmwareUpdateFlags = new Enum[] { StateFlags.UpdatingHelper, StateFlags.UpdatingDccd, StateFlags.UpdatingSmps, StateFlags.UpdatingZynq };
            this.maskProperties[DeviceStateFlags.FirmwareUpdate] = new IXFaultMaskProperty(controller, maskPath, firmwareUpdateFlags);
            // These assignments use keys absent from the loop table, so nothing is overwritten. A
            // key placed both here and in the table would end up with the objects written here,
            // since these lines run after the loop.
            this.flagProperties[DeviceStateFlags.FirmwareUpdate] = new IXFaultFlagProperty(controller, flagPath, firmwareUpdateFlags);
        }
        /// <summary>
        /// Collect Error Mask Property
        /// </summary>
        public IXFaultMaskProperty CollectedErrorHold
        {
            // The name ends in Hold, but the getter only returns the CollectedError mask object
            // from the table. The hold state itself is changed through SetCollectedErrorHold.
            get { return GetMask(DeviceStateFlags.CollectedError); }
        }
        /// <summary>
        /// Collect Error Flag Property
        /// </summary>
        public IXFaultFlagProperty CollectedErrorFlag
        {
            // Both CollectedError objects were built from CollectError, value 0, in the
            // constructor.
            get { return GetFlag(DeviceStateFlags.CollectedError); }
        }
        /// <summary>
        /// Mains Fault Mask Property
        /// </summary>
        public IXFaultMaskProperty MainsFaultMask
        {
            // Backed by two members at once, MainsFail and MainsBad, rather than by one.
            get { return GetMask(DeviceStateFlags.MainsFault); }
        }
        /// <summary>
        /// Mains Fault Flag Property
        /// </summary>
        public IXFaultFlagProperty MainsFaultFlag
        {
            get { return GetFlag(DeviceStateFlags.MainsFault); }
        }
        /// <summary>
        /// Mains Warning Mask Property
        /// </summary>
        public IXFaultMaskProperty MainsWarningMask
        {
            // Unlike MainsFault, this key maps to the single MainsWarning member.
            get { return GetMask(DeviceStateFlags.MainsWarning); }
        }
        /// <summary>
        /// Mains Warning Flag Property
        /// </summary>
        public IXFaultFlagProperty MainsWarningFlag
        {
            get { return GetFlag(DeviceStateFlags.MainsWarning); }
        }
        /// <summary>
        /// Power Standby Mask Property
        /// </summary>
        public IXFaultMaskProperty PowerStandbyMask
        {
            // Each getter in this run is a plain lookup. It never builds an object, so repeated
            // calls cost one dictionary search and return the same instance.
            get { return GetMask(DeviceStateFlags.PowerStandby); }
        }
        /// <summary>
        /// Power Standby Flag Property
        /// </summary>
        public IXFaultFlagProperty PowerStandbyFlag
        {
            get { return GetFlag(DeviceStateFlags.PowerStandby); }
        }
        /// <summary>
        /// Power Not Ready Mask Property
        /// </summary>
        public IXFaultMaskProperty PowerNotReadyMask
        {
            get { return GetMask(DeviceStateFlags.PowerNotReady); }
        }
        /// <summary>
        /// Power Not Ready Flag Property
        /// </summary>
        public IXFaultFlagProperty PowerNotReadyFlag
        {
            get { return GetFlag(DeviceStateFlags.PowerNotReady); }
        }
        /// <summary>
        /// Eco Rail Mask Property
        /// </summary>
        public IXFaultMaskProperty EcoRailMask
        {
            get { return GetMask(DeviceStateFlags.EcoRail); }
        }
        /// <summary>
        /// Eco Rail Flag Property
        /// </summary>
        public IXFaultFlagProperty EcoRailFlag
        {
            get { return GetFlag(DeviceStateFlags.EcoRail); }
        }
        /// <summary>
        /// Identify Mask Property
        /// </summary>
        public IXFaultMaskProperty IdentifyMask
        {
            // Identify maps to the member with value 63.
            get { return GetMask(DeviceStateFlags.Identify); }
        }
        /// <summary>
        /// Identify Flag Property
        /// </summary>
        public IXFaultFlagProperty IdentifyFlag
        {
            get { return GetFlag(DeviceStateFlags.Identify); }
        }
        /// <summary>
        /// POE Fail Mask Property
        /// </summary>
        public IXFaultMaskProperty PoEFailMask
        {
            get { return GetMask(DeviceStateFlags.PoEFail); }
        }
        /// <summary>
        /// POE Fail Flag Property
        /// </summary>
        public IXFaultFlagProperty PoEFailFlag
        {
            get { return GetFlag(DeviceStateFlags.PoEFail); }
        }
        /// <summary>
        /// POE Loaded Mask Property
        /// </summary>
        public IXFaultMaskProperty PoELoadedMask
        {
            get { return GetMask(DeviceStateFlags.PoELoaded); }
        }
        /// <summary>
        /// POE Loaded Flag Property
        /// </summary>
        public IXFaultFlagProperty PoELoadedFlag
        {
            get { return GetFlag(DeviceStateFlags.PoELoaded); }
        }
        /// <summary>
        /// FAN Fail Mask Property
        /// </summary>
        public IXFaultMaskProperty FanFailMask
        {
            get { return GetMask(DeviceStateFlags.FanFail); }
        }
        /// <summary>
        /// FAN Fail Flag Property
        /// </summary>
        public IXFaultFlagProperty FanFailFlag
        {
            get { return GetFlag(DeviceStateFlags.FanFail); }
        }
        /// <summary>
        /// Dante 96k Mask Property
        /// </summary>
        public IXFaultMaskProperty Dante96kMask
        {
            // The public name says Dante while the backing member is Omneo96k, value 51; the other
            // Dante properties below are likewise backed by Omneo members.
            get { return GetMask(DeviceStateFlags.Dante96kHz); }
        }
        /// <summary>
        /// Dante 96k Flag Property
        /// </summary>
        public IXFaultFlagProperty Dante96kFlag
        {
            get { return GetFlag(DeviceStateFlags.Dante96kHz); }
        }
        /// <summary>
        /// Dante Glitch Free Mask Property
        /// </summary>
        public IXFaultMaskProperty DanteGlitchfreeMask
        {
            get { return GetMask(DeviceStateFlags.DanteGlitchfree); }
        }
        /// <summary>
        /// Dante Glitch Free Flag Property
        /// </summary>
        public IXFaultFlagProperty DantGlitchfreeFlag
        {
            get { return GetFlag(DeviceStateFlags.DanteGlitchfree); }
        }
        /// <summary>
        /// Dante RSTP Mask Property
        /// </summary>
        public IXFaultMaskProperty DanteRstpMask
        {
            get { return GetMask(DeviceStateFlags.DanteRstp); }
        }
        /// <summary>
        /// Dante RSTP Flag Property
        /// </summary>
        public IXFaultFlagProperty DantRstpFlag
        {
            get { return GetFlag(DeviceStateFlags.DanteRstp); }
        }
        /// <summary>
        /// Dante Primary Link Fail Mask Property
        /// </summary>
        public IXFaultMaskProperty DantePrimaryFailMask
        {
            // DantePrimaryFail is backed by OmneoPortDownPrimary (43), and the secondary one by
            // OmneoPortDownSecondary (44).
            get { return GetMask(DeviceStateFlags.DantePrimaryFail); }
        }
        /// <summary>
        /// Dante Primary Link Fail Flag Property
        /// </summary>
        public IXFaultFlagProperty DantPrimaryFailFlag
        {
            get { return GetFlag(DeviceStateFlags.DantePrimaryFail); }
        }
        /// <summary>
        /// Dante Secondary Link Fail Mask Property
        /// </summary>
        public IXFaultMaskProperty DanteSecondaryFailMask
        {
            get { return GetMask(DeviceStateFlags.DanteSecondaryFail); }
        }
        /// <summary>
        /// Dante Secondary Link Fail Flag Property
        /// </summary>
        public IXFaultFlagProperty DanteSecondaryFailFlag
        {
            get { return GetFlag(DeviceStateFlags.DanteSecondaryFail); }
        }
        /// <summary>
        /// Dante Clock Locked Mask Property
        /// </summary>
        public IXFaultMaskProperty DanteClockLockedMask
        {
            get { return GetMask(DeviceStateFlags.DanteClockLocked); }
        }
        /// <summary>
        /// Dante Clock Locked Flag Property
        /// </summary>
        public IXFaultFlagProperty DanteClockLockedFlag
        {
            get { return GetFlag(DeviceStateFlags.DanteClockLocked); }
        }
        /// <summary>
        /// Dante Clock Master Mask Property
        /// </summary>
        public IXFaultMaskProperty DanteClockMasterMask
        {
            get { return GetMask(DeviceStateFlags.DanteClockMaster); }
        }
        /// <summary>
        /// Dante Clock Master Flag Property
        /// </summary>
        public IXFaultFlagProperty DanteClockMasterFlag
        {
            get { return GetFlag(DeviceStateFlags.DanteClockMaster); }
        }
        /// <summary>
        /// Thermal Sensor Mask Property
        /// </summary>
        public IXFaultMaskProperty ThermalProtectMask
        {
            // Backed by ThermalProtect, value 26.
            get { return GetMask(DeviceStateFlags.ThermalProtect); }
        }
        /// <summary>
        /// Thermal Sensor Flag Property
        /// </summary>
        public IXFaultFlagProperty ThermalProtectFlag
        {
            get { return GetFlag(DeviceStateFlags.ThermalProtect); }
        }
        /// <summary>
        /// Software Error Mask Property
        /// </summary>
        public IXFaultMaskProperty SoftwareErrorMask
        {
            // Covers all seven watchdog members through one object rather than a single flag.
            get { return GetMask(DeviceStateFlags.SoftwareError); }
        }
        /// <summary>
        /// Software Error Flag Property
        /// </summary>
        public IXFaultFlagProperty SoftwareErrorFlag
        {
            get { return GetFlag(DeviceStateFlags.SoftwareError); }
        }
        /// <summary>
        /// DSP Firmware Update Mask Property
        /// </summary>
        public IXFaultMaskProperty FirmwareUpdateMask
        {
            // Covers the four Updating members as one group.
            get { return GetMask(DeviceStateFlags.FirmwareUpdate); }
        }
        /// <summary>
        /// DSP Firmware Update Flag Property
        /// </summary>
        public IXFaultFlagProperty FirmwareUpdateFlag
        {
            get { return GetFlag(DeviceStateFlags.FirmwareUpdate); }
        }
        /// <summary>
        /// Device Fault Mask Property
        /// </summary>
        public IXFaultMaskProperty DeviceFaultMask
        {
            // Backed by the single DeviceFault member, value 2.
            get { return GetMask(DeviceStateFlags.DeviceFault); }
        }
        /// <summary>
        /// Device Fault Flag Property
        /// </summary>
        public IXFaultFlagProperty DeviceFaultFlag
        {
            get { return GetFlag(DeviceStateFlags.DeviceFault); }
        }
        /// <summary>
        /// Source Error Mask Property
        /// </summary>
        public IXFaultMaskProperty SourceErrorMask
        {
            // The SourceError key is backed by the SourceFail member, value 62.
            get { return GetMask(DeviceStateFlags.SourceError); }
        }
        /// <summary>
        /// Source Error Flag Property
        /// </summary>
        public IXFaultFlagProperty SourceErrorFlag
        {
            get { return GetFlag(DeviceStateFlags.SourceError); }
        }
        /// <summary>
        /// GPIO1 Mask Property
        /// </summary>
        public IXFaultMaskProperty Gpio1Mask
        {
            // GPIO1 to GPIO3 map to Gpio1 to Gpio3, values 32 to 34.
            get { return GetMask(DeviceStateFlags.GPIO1); }
        }
        /// <summary>
        /// GPIO1 Flag Property
        /// </summary>
        public IXFaultFlagProperty Gpio1Flag
        {
            get { return GetFlag(DeviceStateFlags.GPIO1); }
        }
        /// <summary>
        /// GPIO2 Mask Property
        /// </summary>
        public IXFaultMaskProperty Gpio2Mask
        {
            get { return GetMask(DeviceStateFlags.GPIO2); }
        }
        /// <summary>
        /// GPIO2 Flag Property
        /// </summary>
        public IXFaultFlagProperty Gpio2Flag
        {
            get { return GetFlag(DeviceStateFlags.GPIO2); }
        }
        /// <summary>
        /// GPIO3 Mask Property
        /// </summary>
        public IXFaultMaskProperty Gpio3Mask
        {
            get { return GetMask(DeviceStateFlags.GPIO3); }
        }
        /// <summary>
        /// GPIO3 Flag Property
        /// </summary>
        public IXFaultFlagProperty Gpio3Flag
        {
            get { return GetFlag(DeviceStateFlags.GPIO3); }
        }
        /// <summary>
        /// Voltage GPIO Fail Mask Property
        /// </summary>
        public IXFaultMaskProperty GpioVoltageFailMask
        {
            // Backed by VGpioFail, value 31.
            get { return GetMask(DeviceStateFlags.GPIOVoltageFail); }
        }
        /// <summary>
        /// Voltage GPIO Fail Flag Property
        /// </summary>
        public IXFaultFlagProperty GpioVoltageFailFlag
        {
            get { return GetFlag(DeviceStateFlags.GPIOVoltageFail); }
        }
        /// <summary>
        /// Device Warning Mask Property
        /// </summary>
        public IXFaultMaskProperty DeviceWarningMask
        {
            // The Warning key is backed by CollectWarning, value 1.
            get { return GetMask(DeviceStateFlags.Warning); }
        }
        /// <summary>
        /// Device Warning Flag Property
        /// </summary>
        public IXFaultFlagProperty DeviceWarningFlag
        {
            get { return GetFlag(DeviceStateFlags.Warning); }
        }
        /// <summary>
        /// Task Engine Mask Property
        /// </summary>
        public IXFaultMaskProperty TaskEngineMask
        {
            // Backed by TaskEngine, value 61.
            get { return GetMask(DeviceStateFlags.TaskEngine); }
        }
        /// <summary>
        /// Task Engine Flag Property
        /// </summary>
        public IXFaultFlagProperty TaskEngineFlag
        {
            get { return GetFlag(DeviceStateFlags.TaskEngine); }
        }
        /// <summary>
        /// User Flag 1 Mask Property
        /// </summary>
        public IXFaultMaskProperty Userflag1Mask
        {
            // User1 maps to UserFlag1, value 64; the User series runs up to UserFlag10 at 73.
            get { return GetMask(DeviceStateFlags.User1); }
        }
        /// <summary>
        /// User Flag 1 Flag Property
        /// </summary>
        public IXFaultFlagProperty Userflag1Flag
        {
            get { return GetFlag(DeviceStateFlags.User1); }
        }
        /// <summary>
        /// User Flag 2 Mask Property
        /// </summary>
        public IXFaultMaskProperty Userflag2Mask
        {
            get { return GetMask(DeviceStateFlags.User2); }
        }
        /// <summary>
        /// User Flag 2 Flag Property
        /// </summary>
        public IXFaultFlagProperty Userflag2Flag
        {
            get { return GetFlag(DeviceStateFlags.User2); }
        }
        /// <summary>
        /// User Flag 3 Mask Property
        /// </summary>
        public IXFaultMaskProperty Userflag3Mask
        {
            get { return GetMask(DeviceStateFlags.User3); }
        }
        /// <summary>
        /// User Flag 3 Flag Property
        /// </summary>
        public IXFaultFlagProperty Userflag3Flag
        {
            get { return GetFlag(DeviceStateFlags.User3); }
        }
        /// <summary>
        /// User Flag 4 Mask Property
        /// </summary>
        public IXFaultMaskProperty Userflag4Mask
        {
            get { return GetMask(DeviceStateFlags.User4); }
        }
        /// <summary>
        /// User Flag 4 Flag Property
        /// </summary>
        public IXFaultFlagProperty Userflag4Flag
        {
            get { return GetFlag(DeviceStateFlags.User4); }
        }
        /// <summary>
        /// User Flag 5 Mask Property
        /// </summary>
        public IXFaultMaskProperty Userflag5Mask
        {
            get { return GetMask(DeviceStateFlags.User5); }
        }
        /// <summary>
        /// User Flag 5 Flag Property
        /// </summary>
        public IXFaultFlagProperty Userflag5Flag
        {
            get { return GetFlag(DeviceStateFlags.User5); }
        }
        /// <summary>
        /// User Flag 6 Mask Property
        /// </summary>
        public IXFaultMaskProperty Userflag6Mask
        {
            get { return GetMask(DeviceStateFlags.User6); }
        }
        /// <summary>
        /// User Flag 6 Flag Property
        /// </summary>
        public IXFaultFlagProperty Userflag6Flag
        {
            get { return GetFlag(DeviceStateFlags.User6); }
        }
        /// <summary>
        /// User Flag 7 Mask Property
        /// </summary>
        public IXFaultMaskProperty Userflag7Mask
        {
            get { return GetMask(DeviceStateFlags.User7); }
        }
        /// <summary>
        /// User Flag 7 Flag Property
        /// </summary>
        public IXFaultFlagProperty Userflag7Flag
        {
            get { return GetFlag(DeviceStateFlags.User7); }
        }
        /// <summary>
        /// User Flag 8 Mask Property
        /// </summary>
        public IXFaultMaskProperty Userflag8Mask
        {
            get { return GetMask(DeviceStateFlags.User8); }
        }
        /// <summary>
        /// User Flag 8 Flag Property
        /// </summary>
        public IXFaultFlagProperty Userflag8Flag
        {
            get { return GetFlag(DeviceStateFlags.User8); }
        }
        /// <summary>
        /// User Flag 9 Mask Property
        /// </summary>
        public IXFaultMaskProperty Userflag9Mask
        {
            get { return GetMask(DeviceStateFlags.User9); }
        }
        /// <summary>
        /// User Flag 9 Flag Property
        /// </summary>
        public IXFaultFlagProperty Userflag9Flag
        {
            get { return GetFlag(DeviceStateFlags.User9); }
        }
        /// <summary>
        /// User Flag 10 Mask Property
        /// </summary>
        public IXFaultMaskProperty Userflag10Mask
        {
            get { return GetMask(DeviceStateFlags.User10); }
        }
        /// <summary>
        /// User Flag 10 Flag Property
        /// </summary>
        public IXFaultFlagProperty Userflag10Flag
        {
            // Together the getters read exactly the 38 keys the constructor stored, so each lookup
            // finds an entry.
            get { return GetFlag(DeviceStateFlags.User10); }
        }
        /// <summary>
        /// Set the status of the is collected error hold state
        /// </summary>
        /// <param name="value">New value</param>
        /// <returns></returns>
        public async Task SetCollectedErrorHold(bool value)
        {
            // The anonymous object has one member named value that carries the argument. The
            // command name and that member name are passed as written. Awaiting the send lets any
            // exception from SendCommand reach the caller, and this class keeps no local copy of
            // the hold state.
            await this.controller.SendCommand("setIsCollectedErrorHold", new { value });
        }
        /// <summary>
        /// Reset the collected error
        /// </summary>
        /// <returns></returns>
        public async Task ResetCollectedError()
        {
            // Passes null as the argument object. Any exception from the send is passed on to the
            // caller, and nothing in this class is reset locally.
            await this.controller.SendCommand("resetCollectedError", null);
        }
        /// <summary>
        /// TryGetValue leaves ret null when the key is missing, so this returns null instead of
        /// throwing. Every key the public getters pass was stored by the constructor, so for them
        /// the result is never null.
        /// </summary>
        private IXFaultMaskProperty GetMask(DeviceStateFlags flag)
        {
            IXFaultMaskProperty ret;
            this.maskProperties.TryGetValue(flag, out ret);
            return ret;
        }
        /// <summary>
        /// Same lookup against the flag table. The two tables are filled side by side, so a key
        /// present in one is present in the other.
        /// </summary>
        private IXFaultFlagProperty GetFlag(DeviceStateFlags flag)
        {
            IXFaultFlagProperty ret;
            this.flagProperties.TryGetValue(flag, out ret);
            return ret;
        }
    }
}
