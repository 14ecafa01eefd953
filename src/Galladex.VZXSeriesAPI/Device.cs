using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Galladex.Utilities;

namespace Galladex.VZXSeriesAPI
{
	/// <summary>
	/// Main class containing all device DSP parameters.
	/// </summary>
	public class Device
	{
		/// <summary>
		/// Amount of available microphone inputs.
		/// </summary>
		public const int NumMicInputs = 8;
		/// <summary>
		/// Amount of available AUX inputs.
		/// </summary>
		public const int NumAuxInputs = 4;
		/// <summary>
		/// Amount of available peripheral inputs.
		/// </summary>
		public const int NumPeriphInputs = 4;
		/// <summary>
		/// Amount of available player inputs.
		/// </summary>
		public const int NumPlayerInputs = 8;
		/// <summary>
		/// Amount of available line outputs.
		/// </summary>
		public const int NumLineOutputs = 8;
		/// <summary>
		/// Number of available zone mixes.
		/// </summary>
		public const int NumZones = 8;
		/// <summary>
		/// Number of GPIOs.
		/// </summary>
		public const int NumGpio = 8;
		/// <summary>
		/// Number of files for internal media storage.
		/// </summary>
		public const int NumInternalMediaStorageFiles = 100;
		/// <summary>
		/// Number of files for external media storage.
		/// </summary>
		public const int NumExternalMediaStorageFiles = 100;
		/// <summary>
		/// Max Call Station Number
		/// </summary>
		public const int MaxCallStations = 8;
		/// <summary>
		/// Max Wallpanel Number
		/// </summary>
		public const int MaxWallPanels = 16;

		/// <summary>
		/// Shared with every child object created in the constructor. Only the clone commands use
		/// it directly.
		/// </summary>
		private VZXController controller;

		/// <summary>
		/// Gets the microphone inputs array.
		/// </summary>
		public MicInput[] MicInputs => micInputs;
		/// <summary>
		/// Gets the AUX inputs array.
		/// </summary>
		public AuxInput[] AuxInputs => auxInputs;
		/// <summary>
		/// Gets the peripheral inputs array.
		/// </summary>
		public PeriphInput[] PeriphInputs => periphInputs;
		/// <summary>
		/// Gets the player inputs array.
		/// </summary>
		public PlayerInput[] PlayerInputs => playerInputs;
		/// <summary>
		/// Gets the virtual mixer object.
		/// </summary>
		public VirtualMixer VirtualMixer => virtualMixer;
		/// <summary>
		/// Gets the zones array.
		/// </summary>
		public Zone[] Zones => zones;
		/// <summary>
		/// Gets the line outputs array.
		/// </summary>
		public LineOutput[] LineOutputs => lineOutputs;
		/// <summary>
		/// Gets the media players array.
		/// </summary>
		public MediaPlayer[] MediaPlayers => mediaPlayers;
		/// <summary>
		/// Gets the storage controls.
		/// </summary>
		public Storage Storage => storage;
		/// <summary>
		/// Gets the signal generator controls.
		/// </summary>
		public SignalGenerator SignalGenerator => signalGenerator;
		/// <summary>
		/// GPIO objects.
		/// </summary>
		public GPIO[] Gpio => gpio;
		/// <summary>
		/// Network controls.
		/// </summary>
		public Network Network => network;
		/// <summary>
		/// Time controls.
		/// </summary>
		public Time Time => time;
		/// <summary>
		/// Controls for State flags.
		/// </summary>
		public StateFlags StateFlags => stateFlags;
		/// <summary>
		/// Gets the call station array.
		/// </summary>
		public CallStation[] CallStations => callStations;
		/// <summary>
		/// Gets the wall panel array.
		/// </summary>
		public WallPanel[] WallPanels => wallPanels;
		/// <summary>
		/// Device name.
		/// </summary>
		public IVZXReadOnlyProperty<string> Name => name;
		/// <summary>
		/// Firmware version.
		/// </summary>
		public IVZXReadOnlyProperty<string> FirmwareVersion => version;
		/// <summary>
		/// Ready flag.
		/// </summary>
		public IVZXReadOnlyProperty<bool> Ready => ready;
		/// <summary>
		/// Main fault flag.
		/// </summary>
		public IVZXReadOnlyProperty<bool> MainFault => mainFault;

		/// <summary>
		/// Assigned once in the constructor and never replaced, so the references returned by the
		/// public getters stay the same for the device's lifetime.
		/// </summary>
		private MicInput[] micInputs;
		private AuxInput[] auxInputs;
		private PeriphInput[] periphInputs;
		private PlayerInput[] playerInputs;
		private VirtualMixer virtualMixer;
		private Zone[] zones;
		private LineOutput[] lineOutputs;
		private MediaPlayer[] mediaPlayers;
		private Storage storage;
		private SignalGenerator signalGenerator;
		private GPIO[] gpio;
		private Network network;
		private Time time;
		private StateFlags stateFlags;
		private CallStation[] callStations;
		private WallPanel[] wallPanels;
		private VZXReadOnlyProperty<string> name;
		private VZXReadOnlyProperty<string> version;
		private VZXReadOnlyProperty<bool> ready;
		private VZXReadOnlyProperty<bool> mainFault;

		/// <summary>
		/// Root prefix of every key below. Child paths end in '/', so a child's own key name can be
		/// appended straight on, e.g. "device/micInput/3/".
		/// </summary>
		private string basePath = "device/";
		public Device(VZXController controller, Model type)
		{
			this.controller = controller;

			// Array lengths come from the constants above. The index passed to each child equals
			// its array position and the number in its path.
			micInputs = new MicInput[NumMicInputs];
			for (int i = 0; i < NumMicInputs; i++)
				micInputs[i] = new MicInput(controller, $"{basePath}micInput/{i}/", i);

			auxInputs = new AuxInput[NumAuxInputs];
			for (int i = 0; i < NumAuxInputs; i++)
				auxInputs[i] = new AuxInput(controller, $"{basePath}auxInput/{i}/", i);

			periphInputs = new PeriphInput[NumPeriphInputs];
			for (int i = 0; i < NumPeriphInputs; i++)
				periphInputs[i] = new PeriphInput(controller, $"{basePath}periphInput/{i}/", i);

			playerInputs = new PlayerInput[NumPlayerInputs];
			for (int i = 0; i < NumPlayerInputs; i++)
				playerInputs[i] = new PlayerInput(controller, $"{basePath}playerInput/{i}/", i);

			// Single-instance objects get the bare base path and no index.
			virtualMixer = new VirtualMixer(controller, basePath);

			zones = new Zone[NumZones];
			for (int i = 0; i < NumZones; i++)
				zones[i] = new Zone(controller, $"{basePath}zones/{i}/", i);

			lineOutputs = new LineOutput[NumLineOutputs];
			for (int i = 0; i < NumLineOutputs; i++)
				lineOutputs[i] = new LineOutput(controller, $"{basePath}lineOut/{i}/", i);

			// There is one media player per player input, so this array is also sized by
			// NumPlayerInputs.
			mediaPlayers = new MediaPlayer[NumPlayerInputs];
			for (int i = 0; i < NumPlayerInputs; i++)
				mediaPlayers[i] = new MediaPlayer(controller, $"{basePath}mediaPlayer/{i}/", i);

			storage = new Storage(controller, basePath);

			gpio = new GPIO[NumGpio];
			for (int i = 0; i < NumGpio; i++)
				gpio[i] = new GPIO(controller, $"{basePath}gpio/{i}/", i);

			signalGenerator = new SignalGenerator(controller, basePath);

			network = new Network(controller, basePath);

			time = new Time(controller, basePath);

			stateFlags = new StateFlags(controller, basePath);

			callStations = new CallStation[MaxCallStations];
			for (int i = 0; i < MaxCallStations; i++)
				callStations[i] = new CallStation(controller, $"{basePath}callstation/{i}/", i);

			wallPanels = new WallPanel[MaxWallPanels];
			for (int i = 0; i < MaxWallPanels; i++)
				wallPanels[i] = new WallPanel(controller, $"{basePath}wallpanel/{i}/", i);

			// Read-only values keyed directly under the base path, e.g. "device/ready". Unlike the
			// children, they get no index.
			name = new VZXReadOnlyProperty<string>(controller)
			{
				DBKey = basePath + "name"
			};

			version = new VZXReadOnlyProperty<string>(controller)
			{
				DBKey = $"{basePath}version/zynqFw"
			};

			ready = new VZXReadOnlyProperty<bool>(controller)
			{
				DBKey = $"{basePath}ready"
			};

			mainFault = new VZXReadOnlyProperty<bool>(controller)
			{
				DBKey = $"{basePath}mainFault"
			};
		}

		#region Cloning commands

		/// <summary>
		/// Clone microphone input AGC configuration.
		/// </summary>
		/// <param name="originInput">The input number to clone the settings from (0 based, between 0 and <see cref="NumMicInputs"/> - 1)</param>
		/// <param name="destinationInput">The input number where the settings will be cloned to (0 based, between 0 and <see cref="NumMicInputs"/> - 1)</param>
		public async Task CloneMicInputAgcConfig(int originInput, int destinationInput) =>
			await SendInputCloneCommand("cloneInputAgcConfig", originInput, destinationInput, InputType.Mic, NumMicInputs);

		/// <summary>
		/// Clone microphone input EQ configuration.
		/// </summary>
		/// <param name="originInput">The input number to clone the settings from (0 based, between 0 and <see cref="NumMicInputs"/> - 1)</param>
		/// <param name="destinationInput">The input number where the settings will be cloned to (0 based, between 0 and <see cref="NumMicInputs"/> - 1)</param>
		public async Task CloneMicInputEqConfig(int originInput, int destinationInput) =>
			await SendInputCloneCommand("cloneInputEqConfig", originInput, destinationInput, InputType.Mic, NumMicInputs);

		/// <summary>
		/// Clone microphone input Noise Gate settings.
		/// </summary>
		/// <param name="originInput">The input number to clone the settings from (0 based, between 0 and <see cref="NumMicInputs"/> - 1)</param>
		/// <param name="destinationInput">The input number where the settings will be cloned to (0 based, between 0 and <see cref="NumMicInputs"/> - 1)</param>
		public async Task CloneMicInputNoiseGateConfig(int originInput, int destinationInput) =>
			await SendInputCloneCommand("cloneInputNoiseGateConfig", originInput, destinationInput, InputType.Mic, NumMicInputs);

		/// <summary>
		/// Clone AUX input AGC configuration.
		/// </summary>
		/// <param name="originInput">The input number to clone the settings from (0 based, between 0 and <see cref="NumAuxInputs"/> - 1)</param>
		/// <param name="destinationInput">The input number where the settings will be cloned to (0 based, between 0 and <see cref="NumAuxInputs"/> - 1)</param>
		public async Task CloneAuxInputAgcConfig(int originInput, int destinationInput) =>
			await SendInputCloneCommand("cloneInputAgcConfig", originInput, destinationInput, InputType.Aux, NumAuxInputs);

		/// <summary>
		/// Clone AUX input EQ configuration.
		/// </summary>
		/// <param name="originInput">The input number to clone the settings from (0 based, between 0 and <see cref="NumAuxInputs"/> - 1)</param>
		/// <param name="destinationInput">The input number where the settings will be cloned to (0 based, between 0 and <see cref="NumAuxInputs"/> - 1)</param>
		public async Task CloneAuxInputEqConfig(int originInput, int destinationInput) =>
			await SendInputCloneCommand("cloneInputEqConfig", originInput, destinationInput, InputType.Aux, NumAuxInputs);

		/// <summary>
		/// Clone AUX input Noise Gate settings.
		/// </summary>
		/// <param name="originInput">The input number to clone the settings from (0 based, between 0 and <see cref="NumAuxInputs"/> - 1)</param>
		/// <param name="destinationInput">The input number where the settings will be cloned to (0 based, between 0 and <see cref="NumAuxInputs"/> - 1)</param>
		public async Task CloneAuxInputNoiseGateConfig(int originInput, int destinationInput) =>
			await SendInputCloneCommand("cloneInputNoiseGateConfig", originInput, destinationInput, InputType.Aux, NumAuxInputs);

		/// <summary>
		/// Clone peripheral input AGC configuration.
		/// </summary>
		/// <param name="originInput">The input number to clone the settings from (0 based, between 0 and <see cref="NumPeriphInputs"/> - 1)</param>
		/// <param name="destinationInput">The input number where the settings will be cloned to (0 based, between 0 and <see cref="NumPeriphInputs"/> - 1)</param>
		public async Task ClonePeriphInputAgcConfig(int originInput, int destinationInput) =>
			await SendInputCloneCommand("cloneInputAgcConfig", originInput, destinationInput, InputType.Peripheral, NumPeriphInputs);

		/// <summary>
		/// Clone peripheral input EQ configuration.
		/// </summary>
		/// <param name="originInput">The input number to clone the settings from (0 based, between 0 and <see cref="NumPeriphInputs"/> - 1)</param>
		/// <param name="destinationInput">The input number where the settings will be cloned to (0 based, between 0 and <see cref="NumPeriphInputs"/> - 1)</param>
		public async Task ClonePeriphInputEqConfig(int originInput, int destinationInput) =>
			await SendInputCloneCommand("cloneInputEqConfig", originInput, destinationInput, InputType.Peripheral, NumPeriphInputs);

		/// <summary>
		/// Clone peripheral input Noise Gate settings.
		/// </summary>
		/// <param name="originInput">The input number to clone the settings from (0 based, between 0 and <see cref="NumPeriphInputs"/> - 1)</param>
		/// <param name="destinationInput">The input number where the settings will be cloned to (0 based, between 0 and <see cref="NumPeriphInputs"/> - 1)</param>
		public async Task ClonePeriphInputNoiseGateConfig(int originInput, int destinationInput) =>
			await SendInputCloneCommand("cloneInputNoiseGateConfig", originInput, destinationInput, InputType.Peripheral, NumPeriphInputs);

		/// <summary>
		/// Clone player input AGC configuration.
		/// </summary>
		/// <param name="originInput">The input number to clone the settings from (0 based, between 0 and <see cref="NumPlayerInputs"/> - 1)</param>
		/// <param name="destinationInput">The input number where the settings will be cloned to (0 based, between 0 and <see cref="NumPlayerInputs"/> - 1)</param>
		public async Task ClonePlayerInputAgcConfig(int originInput, int destinationInput) =>
			await SendInputCloneCommand("cloneInputAgcConfig", originInput, destinationInput, InputType.Player, NumPlayerInputs);

		/// <summary>
		/// Clone player input EQ configuration.
		/// </summary>
		/// <param name="originInput">The input number to clone the settings from (0 based, between 0 and <see cref="NumPlayerInputs"/> - 1)</param>
		/// <param name="destinationInput">The input number where the settings will be cloned to (0 based, between 0 and <see cref="NumPlayerInputs"/> - 1)</param>
		public async Task ClonePlayerInputEqConfig(int originInput, int destinationInput) =>
			await SendInputCloneCommand("cloneInputEqConfig", originInput, destinationInput, InputType.Player, NumPlayerInputs);

		/// <summary>
		/// Clone player input Noise Gate settings.
		/// </summary>
		/// <param name="originInput">The input number to clone the settings from (0 based, between 0 and <see cref="NumPlayerInputs"/> - 1)</param>
		/// <param name="destinationInput">The input number where the settings will be cloned to (0 based, between 0 and <see cref="NumPlayerInputs"/> - 1)</param>
		public async Task ClonePlayerInputNoiseGateConfig(int originInput, int destinationInput) =>
			await SendInputCloneCommand("cloneInputNoiseGateConfig", originInput, destinationInput, InputType.Player, NumPlayerInputs);

		/// <summary>
		/// Clone line output ANC configuration.
		/// </summary>
		/// <param name="originOutput">The output number to clone the settings from (0 based, between 0 and <see cref="NumLineOutputs"/> - 1)</param>
		/// <param name="destinationOutput">The output number where the settings will be cloned to (0 based, between 0 and <see cref="NumLineOutputs"/> - 1)</param>
		public async Task CloneLineOutANCConfig(int originOutput, int destinationOutput) =>
			await SendLineOutCloneCommand("cloneLineOutANCConfig", originOutput, destinationOutput, NumLineOutputs);

		/// <summary>
		/// Clone line output delay configuration.
		/// </summary>
		/// <param name="originOutput">The output number to clone the settings from (0 based, between 0 and <see cref="NumLineOutputs"/> - 1)</param>
		/// <param name="destinationOutput">The output number where the settings will be cloned to (0 based, between 0 and <see cref="NumLineOutputs"/> - 1)</param>
		public async Task CloneLineOutDelayConfig(int originOutput, int destinationOutput) =>
			await SendLineOutCloneCommand("cloneLineOutDelayConfig", originOutput, destinationOutput, NumLineOutputs);

		/// <summary>
		/// Clone line output eq configuration.
		/// </summary>
		/// <param name="originOutput">The output number to clone the settings from (0 based, between 0 and <see cref="NumLineOutputs"/> - 1)</param>
		/// <param name="destinationOutput">The output number where the settings will be cloned to (0 based, between 0 and <see cref="NumLineOutputs"/> - 1)</param>
		public async Task CloneLineOutEqConfig(int originOutput, int destinationOutput) =>
			await SendLineOutCloneCommand("cloneLineOutEqConfig", originOutput, destinationOutput, NumLineOutputs);

		/// <summary>
		/// Clone zone priorities settings.
		/// </summary>
		/// <param name="originZone">The zone number to clone the settings from (0 based, between 0 and <see cref="NumZones"/> - 1)</param>
		/// <param name="destinationZone">The zone number where the settings will be cloned to (0 based, between 0 and <see cref="NumZones"/> - 1)</param>
		public async Task CloneZoneDucker(int originZone, int destinationZone) =>
			await SendZoneCloneCommand("cloneZoneDucker", originZone, destinationZone, NumZones);

		/// <summary>
		/// The AGC, EQ and noise gate clones for all four input kinds share one command name each.
		/// The inputType entry tells them apart. numInputs is the count for that kind and is used
		/// only for the range check.
		/// </summary>
		private async Task SendInputCloneCommand(string method, int originInput, int destinationInput, InputType type, int numInputs)
		{
			// Both checks run before anything is sent, so a bad index sends no command. Because
			// the method is async, the exception is stored in the returned Task rather than thrown
			// at the call, so callers see it only when they await. Origin equal to destination
			// passes.
			if (originInput < 0 || originInput >= numInputs)
				throw new ArgumentOutOfRangeException("Origin input index is out of range.");
			if (destinationInput < 0 || destinationInput >= numInputs)
				throw new ArgumentOutOfRangeException("Destination input index is out of range.");

			// inputType carries the description text of type, or its name when it has none.
			var param = new Dictionary<string, object>()
			{
				{ "originInput", originInput },
				{ "destinationInput", destinationInput },
				{ "inputType", type.GetDescription() }
			};

			// Any exception from SendCommand reaches the caller through the awaited Task.
			await controller.SendCommand(method, param);
		}

		/// <summary>
		/// Same pattern as the input clone, but with no type entry. Every caller passes
		/// NumLineOutputs.
		/// </summary>
		private async Task SendLineOutCloneCommand(string method, int originOutput, int destinationOutput, int numOutputs)
		{
			if (originOutput < 0 || originOutput >= numOutputs)
				throw new ArgumentOutOfRangeException("Origin output index is out of range.");
			if (destinationOutput < 0 || destinationOutput >= numOutputs)
				throw new ArgumentOutOfRangeException("Destination output index is out of range.");

			var param = new Dictionary<string, object>()
			{
				{ "originOutput", originOutput },
				{ "destinationOutput", destinationOutput }
			};

			await controller.SendCommand(method, param);
		}

		/// <summary>
		/// Used only by CloneZoneDucker, with the same rule: 0 to numZones - 1 for both indices.
		/// </summary>
		private async Task SendZoneCloneCommand(string method, int originZone, int destinationZone, int numZones)
		{
			if (originZone < 0 || originZone >= numZones)
				throw new ArgumentOutOfRangeException("Origin zone index is out of range.");
			if (destinationZone < 0 || destinationZone >= numZones)
				throw new ArgumentOutOfRangeException("Destination output index is out of range.");

			var param = new Dictionary<string, object>()
			{
				{ "originZone", originZone },
				{ "destinationZone", destinationZone }
			};

			await controller.SendCommand(method, param);
		}
		#endregion
	}
}
