/*
 * Models one amplifier channel as a set of device-database properties and sub-objects, all bound
 * to one controller and one channel index. The constructor builds every database key by appending
 * a fixed suffix to the path it is given. It passes the controller and the index to each settable
 * property, so reads and writes are routed to this channel. Enum-typed settings are written as
 * their description strings through the matching string property. The four impedance limits are
 * read through read-only properties but written by sending commands straight to the controller
 * with a clamped value.
 */
using Galladex.Utilities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Galladex.IXSeriesAPI
{
    public class Channel
    {
        /// <summary>
        /// Kept only to build the command parameters in GetZParam; the properties receive the index
        /// directly in the constructor.
        /// </summary>
        private int channelIndex;
        /// <summary>
        /// Used by the SetZ methods, which send commands without going through a property object.
        /// </summary>
        private IXController controller;
        private IXChannelProperty<string> name;
        private IXChannelProperty<float> ampGainInDb;
        private IXChannelProperty<bool> ampBridgedMode;
        private IXChannelProperty<string> ampDriveMode;
        private IXChannelProperty<float> pilotToneLevelInV;
        private IXChannelProperty<bool> pilotToneActive;
        /// <summary>
        /// Read-only views of the impedance limits with no method name, so changes go through
        /// SetZMin, SetZMax, SetZMinPilot and SetZMaxPilot instead.
        /// </summary>
        private IXReadOnlyProperty<float> zMin;
        private IXReadOnlyProperty<float> zMax;
        private IXReadOnlyProperty<float> zMinPilot;
        private IXReadOnlyProperty<float> zMaxPilot;
        private IXChannelProperty<string> failoverMode;
        private IXChannelProperty<float> failoverTime;
        private IXChannelProperty<float> fallbackTime;
        private IXChannelProperty<bool> signalGeneratorEnabled;
        private IXChannelProperty<float> signalGeneratorLevelInDbu;
        private InputRoute inputRoute;
        private InputRoute inputRouteFailover;
        private UserProcessing userProcessing;
        private ArrayProcessing arrayProcessing;
        private ChannelStatus status;


        public IIXProperty<string> Name => name;
        public InputRoute InputRoute => inputRoute;
        public InputRoute InputRouteFailover => inputRouteFailover;
        public UserProcessing UserProcessing => userProcessing;
        public ArrayProcessing ArrayProcessing => arrayProcessing;
        public IIXProperty<float> AmpGainInDb => ampGainInDb;
        public IIXProperty<bool> AmpBridgedMode => ampBridgedMode;
        public IIXProperty<string> AmpDriveMode => ampDriveMode;
        public IIXProperty<bool> PilotToneActive => pilotToneActive;
        public IIXProperty<float> PilotToneLevel => pilotToneLevelInV;
        public IIXReadOnlyProperty<float> ZMin => zMin;
        public IIXReadOnlyProperty<float> ZMax => zMax;
        public IIXReadOnlyProperty<float> ZMinPilot => zMinPilot;
        public IIXReadOnlyProperty<float> ZMaxPilot => zMaxPilot;
        public IIXProperty<string> FailoverMode => failoverMode;
        public IIXProperty<float> FailoverTime => failoverTime;
        public IIXProperty<float> FallbackTime => fallbackTime;
        public IIXProperty<bool> SignalGeneratorEnabled => signalGeneratorEnabled;
        public IIXProperty<float> SignalGeneratorLevel => signalGeneratorLevelInDbu;
        public ChannelStatus Status => status;

        /// <summary>
        /// The path must end with a separator because keys are built by plain concatenation: for
        /// "device/channel/2/" the name key becomes "device/channel/2/name" and user processing
        /// gets "device/channel/2/user/".
        /// </summary>
        public Channel(IXController controller, string path, int channelIdx)
        {
            this.controller = controller;
            this.channelIndex = channelIdx;

            name = new IXChannelProperty<string>(controller, channelIdx)
            {
                DBKey = path + "name",
                MethodName = "setChannelName",
                JsonPropertyName = "name",
            };

            // The default and failover routes share the JSON property name "source" and differ
            // only in DB key and method name.
            inputRoute = new InputRoute(controller, channelIdx)
            {
                DBKey = path + "inputRoute",
                MethodName = "setChannelDefaultInputRoute",
                JsonPropertyName = "source",
            };

            inputRouteFailover = new InputRoute(controller, channelIdx)
            {
                DBKey = path + "inputRouteFailover",
                MethodName = "setChannelFailoverInputRoute",
                JsonPropertyName = "source",
            };

            userProcessing = new UserProcessing(controller, path + "user/", channelIdx);
            arrayProcessing = new ArrayProcessing(controller, path + "array/", channelIdx);

            ampGainInDb = new IXChannelProperty<float>(controller, channelIdx)
            {
                DBKey = path + "ampGainInDb",
                MethodName = "setAmplifierGain",
                JsonPropertyName = "gainInDb",
            };

            ampBridgedMode = new IXChannelProperty<bool>(controller, channelIdx)
            {
                DBKey = path + "ampBridgedMode",
                MethodName = "setAmplifierBridgedMode",
                JsonPropertyName = "isBridged",
            };

            ampDriveMode = new IXChannelProperty<string>(controller, channelIdx)
            {
                DBKey = path + "ampDriveMode",
                MethodName = "setAmplifierDriveMode",
                JsonPropertyName = "mode",
            };

            // The DB keys for the failover settings carry an "amp" prefix that the field names
            // lack, so take keys from here rather than deriving them from the field names.
            failoverMode = new IXChannelProperty<string>(controller, channelIdx)
            {
                DBKey = path + "ampFailoverMode",
                MethodName = "setFailoverMode",
                JsonPropertyName = "mode",
            };                        

            // No JsonPropertyName is set here, nor for fallbackTime and pilotToneActive, so each
            // keeps whatever default the property type gives it.
            failoverTime = new IXChannelProperty<float>(controller, channelIdx)
            {
                DBKey = path + "ampFailoverTime",
                MethodName = "setFailoverTime",
            };

            fallbackTime = new IXChannelProperty<float>(controller, channelIdx)
            {
                DBKey = path + "ampFallbackTime",
                MethodName = "setFailoverFallbackTime",
            };

            pilotToneLevelInV = new IXChannelProperty<float>(controller, channelIdx)
            {
                DBKey = path + "pilotToneLevelInV",
                MethodName = "setPilotToneLevel",
                JsonPropertyName = "value",
            };

            pilotToneActive = new IXChannelProperty<bool>(controller, channelIdx)
            {
                DBKey = path + "pilotToneActive",
                MethodName = "setPilotToneActive",
            };    

            // Read-only properties take only the controller, not the channel index; they are tied
            // to this channel through the DB key alone.
            zMin = new IXReadOnlyProperty<float>(controller)
            {
                DBKey = path + "zMin",
            };

            zMax = new IXReadOnlyProperty<float>(controller)
            {
                DBKey = path + "zMax",
            };

            zMinPilot = new IXReadOnlyProperty<float>(controller)
            {
                DBKey = path + "zMinPilot",
            };

            zMaxPilot = new IXReadOnlyProperty<float>(controller)
            {
                DBKey = path + "zMaxPilot",
            };

            signalGeneratorEnabled = new IXChannelProperty<bool>(controller, channelIdx)
            {
                DBKey = path + "signalGeneratorEnabled",
                MethodName = "setGeneratorEnabled",
                JsonPropertyName = "active",
            };

            signalGeneratorLevelInDbu = new IXChannelProperty<float>(controller, channelIdx)
            {
                DBKey = path + "signalGeneratorLevelInDbu",
                MethodName = "setGeneratorLevelInDb",
                JsonPropertyName = "level",
            };

            // The status object receives the same base path and appends its own stateFlags keys to
            // it.
            status = new ChannelStatus(controller, path, channelIdx);
        }

        /// <summary>
        /// Converts the enum with GetDescription and writes the resulting string through the
        /// ampDriveMode property, so it uses that property's method name and JSON field.
        /// </summary>
        public async Task SetDriveMode(AmplifierDriveMode mode)
        {
            await ampDriveMode.SetValue(mode.GetDescription());
        }

        public async Task SetFailoverMode(FailoverMode mode)
        {
            await failoverMode.SetValue(mode.GetDescription());
        }

        /// <summary>
        /// Each limit setter sends its own command name with the same parameter shape built by
        /// GetZParam.
        /// </summary>
        public async Task SetZMin(float value)
        {
            await controller.SendCommand("setZMin", GetZParam(value));
        }

        public async Task SetZMax(float value)
        {
            await controller.SendCommand("setZMax", GetZParam(value));
        }

        public async Task SetZMinPilot(float value)
        {
            await controller.SendCommand("setZMinPilot", GetZParam(value));
        }

        public async Task SetZMaxPilot(float value)
        {
            await controller.SendCommand("setZMaxPilot", GetZParam(value));
        }

        /// <summary>
        /// Clamps the value to the range 0 to 10000 before packing it with this channel's index:
        /// 12000 becomes 10000, -3 becomes 0 and 250.5 passes unchanged. A NaN input is not caught
        /// by Math.Min or Math.Max and is sent as NaN.
        /// </summary>
        private Dictionary<string, object> GetZParam(float value)
        {
            value = Math.Max(0f, Math.Min(10000f, value));
            return new Dictionary<string, object>
            {
                { "channelIndex", channelIndex },
                { "value", value },
            };
        }
    }
}
