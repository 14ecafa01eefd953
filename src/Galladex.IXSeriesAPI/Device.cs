/*
 * Builds the full object tree for one device from a controller and a model type. The constructor
 * first chooses the input, output and channel counts from the model. It then creates arrays of
 * per-input and per-channel objects and the device-wide properties, each keyed by a database path
 * under "device/". Sub-objects receive their own path with a trailing slash and append their keys
 * to it. The sample-rate property carries two functions that convert between the SR_48 and SR_96
 * codes and the labels "48kHz" and "96kHz".
 */
using System;
using System.Threading.Tasks;
using Galladex.Utilities;

namespace Galladex.IXSeriesAPI
{
    public class Device
    {
        /// <summary>
        /// Every key built in this class starts with this prefix except serviceName, which reads
        /// the absolute key "sys/hostname".
        /// </summary>
        private string basePath = "device/";

        /// <summary>
        /// Defaults for the smaller layout. The constructor raises four of them before any array is
        /// sized, while the net input and output counts stay at 8 for every model.
        /// </summary>
        private int numAmpChannels = 4;
        private int numMicInputs = 4;
        private int numNetInputs = 8;
        private int numNetOutputs = 8;
        private int numMixInputs = 14;
        private int numMixOutputs = 12;

        private MicInput[] micInput;
        private NetInput[] netInput;
        private NetOutput[] netOutput;
        private InputMixer mixer;
        private Fx fx;
        private Channel[] channel;
        private IXProperty<float> channelPilotToneFreqInHz;
        private IXProperty<float> netOutputPilotToneFreqInHz;
        private IXProperty<bool> findActive;
        private IXProperty<int> id;
        private IXProperty<string> name;
        private IXProperty<int> ontimeInSeconds;
        private IXProperty<bool> powerActualState;
        private IXProperty<bool> powerTarget;
        private IXProperty<bool> muteByRelay;
        private IXProperty<string> sampleRate;
        private IXReadOnlyProperty<string> serviceName;
        private IXReadOnlyProperty<string> model;
        private IXReadOnlyProperty<string> version;
        private SignalGenerator signalGenerator;
        private Network network;
        private Presets presets;
        private Temperature temperature;
        private PowerConsumption powerConsumption;
        private Time time;
        private ControlPort controlPort;
        private TaskEngine taskEngine;
        private DeviceStatus status;

        public MicInput[] MicInput => micInput;
        public NetInput[] NetInput => netInput;
        public NetOutput[] NetOutput => netOutput;
        public InputMixer Mixer => mixer;
        public Fx Fx => fx;
        public Channel[] Channel => channel;
        public IIXProperty<float> ChannelPilotToneFrequency => channelPilotToneFreqInHz;
        public IIXProperty<bool> Identify => findActive;
        public IIXProperty<string> Name => name;
        public IIXProperty<int> Id => id;
        public IIXProperty<float> NetOutputPilotToneFrequency => netOutputPilotToneFreqInHz;
        public IIXProperty<int> Ontime => ontimeInSeconds;
        public IIXProperty<bool> PowerActualState => powerActualState;
        public IIXProperty<bool> PowerTarget => powerTarget;
        public IIXProperty<bool> MuteByRelay => muteByRelay;
        public IIXProperty<string> SampleRate => sampleRate;
        public IIXReadOnlyProperty<string> ServiceName => serviceName;
        public IIXReadOnlyProperty<string> Model => model;
        public IIXReadOnlyProperty<string> Version => version;
        public SignalGenerator SignalGenerator => signalGenerator;
        public Network Network => network;
        public Presets Presets => presets;
        public Temperature Temperature => temperature;
        public PowerConsumption PowerConsumption => powerConsumption;
        public Time Time => time;
        public ControlPort ControlPort => controlPort;
        public TaskEngine TaskEngine => taskEngine;
        public DeviceStatus Status => status;


        public Device(IXController controller, Model type)
        {
            // Chooses the larger layout when the model's description contains ":8": 8 amplifier
            // channels, 8 mic inputs, 18 mixer inputs and 16 mixer outputs. Otherwise the defaults
            // of 4, 4, 14 and 12 remain. This must run before the arrays below are allocated.
            if (type.GetDescription().Contains(":8"))
            {
                numAmpChannels = 8;
                numMicInputs = 8;
                numMixInputs = 18;
                numMixOutputs = 16;
            }

            // Each element gets its index both as a path segment and as its channel number, so mic
            // input 3 reads keys under "device/micInput/3/".
            micInput = new MicInput[numMicInputs];
            for (int channel = 0; channel < numMicInputs; channel++)
            {
                micInput[channel] = new MicInput(controller, $"{basePath}micInput/{channel}/", channel);
            }

            netInput = new NetInput[numNetInputs];
            for (int channel = 0; channel < numNetInputs; channel++)
            {
                netInput[channel] = new NetInput(controller, $"{basePath}netInput/{channel}/", channel); 
            }

            netOutput = new NetOutput[numNetOutputs];
            for (int channel = 0; channel < numNetOutputs; channel++)
            {
                netOutput[channel] = new NetOutput(controller, $"{basePath}netOutput/{channel}/", channel);
            }

            // The mixer receives the counts chosen above, so its size follows the model.
            mixer = new InputMixer(controller, basePath + "inputMixer/", numMixInputs, numMixOutputs);
            fx = new Fx(controller, basePath + "fx/");

            // Channel paths follow the same pattern, so channel 2 gets "device/channel/2/" and its
            // status keys fall under "device/channel/2/stateFlags/".
            channel = new Channel[numAmpChannels];
            for (int channelIdx = 0; channelIdx < numAmpChannels; channelIdx++)
            {
                channel[channelIdx] = new Channel(controller, $"{basePath}channel/{channelIdx}/", channelIdx);
            }

            // Both pilot tone frequencies use the method name setPilotToneFreq and differ only by
            // DB key.
            channelPilotToneFreqInHz = new IXProperty<float>(controller)
            {
                DBKey = basePath + "channelPilotToneFreqInHz",
                MethodName = "setPilotToneFreq",
            };

            netOutputPilotToneFreqInHz = new IXProperty<float>(controller)
            {
                DBKey = basePath + "netOutputPilotToneFreqInHz",
                MethodName = "setPilotToneFreq",
            };

            findActive = new IXProperty<bool>(controller)
            {
                DBKey = basePath + "findActive",
                MethodName = "setIsFindActive",
                JsonPropertyName = "findActive",
            };

            name = new IXProperty<string>(controller)
            {
                DBKey = basePath + "name",
                MethodName = "setName",
            };

            id = new IXProperty<int>(controller)
            {
                DBKey = basePath + "id",
                MethodName = "setDeviceId",
                JsonPropertyName = "deviceId",
            };

            // Ontime and actual power state are given only a DB key, with no method name or JSON
            // property name.
            ontimeInSeconds = new IXProperty<int>(controller)
            {
                DBKey = basePath + "ontimeInSeconds",
            };

            powerActualState = new IXProperty<bool>(controller)
            {
                DBKey = basePath + "powerActualState",
            };

            powerTarget = new IXProperty<bool>(controller)
            {
                DBKey = basePath + "powerTarget",
                MethodName = "setIsPowered",
                JsonPropertyName = "power",
            };

            muteByRelay = new IXProperty<bool>(controller)
            {
                DBKey = basePath + "muteByRelay",
                MethodName = "setMuteByRelay",
                JsonPropertyName = "enabled",
            };

            sampleRate = new IXProperty<string>(controller)
            {
                DBKey = basePath + "sampleRate/current",
                MethodName = "setSampleRate",
                JsonPropertyName = "rate",
                CoerceValue = (v) =>
                {
                    // Accepts either label or code: "48kHz" and "SR_48" both become
                    // SampleRates.Sr48's description, and "96kHz" and "SR_96" become Sr96's.
                    // Anything else, such as "44.1kHz" or null, throws ArgumentException.
                    switch (v)
                    {
                        case "48kHz":
                        case "SR_48":
                            return SampleRates.Sr48.GetDescription();
                        case "96kHz":
                        case "SR_96":
                            return SampleRates.Sr96.GetDescription();
                        default:
                            throw new ArgumentException("Invalid sample rate value. Allowed values are '48kHz' and '96kHz' ", nameof(v));
                    }
                },
                Formatter = (v) =>
                {
                    // Only the codes map to labels, so "SR_96" shows as "96kHz", while a stored
                    // "96kHz", null or any other value shows as "Unknown".
                    switch (v)
                    {
                        case "SR_48":
                            return "48kHz";
                        case "SR_96":
                            return "96kHz";
                        default:
                            return "Unknown";
                    }
                }
            };

            serviceName = new IXReadOnlyProperty<string>(controller)
            {
                DBKey = "sys/hostname",
            };

            model = new IXReadOnlyProperty<string>(controller)
            {
                DBKey = basePath + "model",
            };

            version = new IXReadOnlyProperty<string>(controller)
            {
                DBKey = basePath + "version/zynqFw",
            };

            // The remaining subsystems each get their own sub-path under the base path, for
            // example "device/network/".
            signalGenerator = new SignalGenerator(controller, basePath + "signalGenerator/");
            network = new Network(controller, basePath + "network/");
            presets = new Presets(controller, basePath + "presets/");
            temperature = new Temperature(controller, basePath + "temperature/");
            time = new Time(controller, basePath + "time/");
            powerConsumption = new PowerConsumption(controller, basePath + "powerConsumption/");
            controlPort = new ControlPort(controller, basePath + "controlPort/");
            taskEngine = new TaskEngine(controller, basePath + "taskEngine/");
            // DeviceStatus gets the bare base path rather than a sub-path and builds its own keys
            // under it.
            status = new DeviceStatus(controller, basePath);
        }

        /// <summary>
        /// Converts the enum with GetDescription and hands the string to sampleRate.SetValue, the
        /// same route a caller of the SampleRate property would take.
        /// </summary>
        public async Task SetSampleRate(SampleRates rate)
        {
            await sampleRate.SetValue(rate.GetDescription());
        }
    }
}
