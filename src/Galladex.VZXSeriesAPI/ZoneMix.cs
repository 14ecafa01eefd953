using System;
using Galladex.Utilities;

namespace Galladex.VZXSeriesAPI
{
	/// <summary>
	/// Class containing controls and properties relevant to the 8 zone mixes available in the device.
	/// </summary>
	public class ZoneMix
	{
		/// <summary>
		/// Array containing controls for microphone inputs on this mix.
		/// </summary>
		public ZoneInput[] MicInputs => micInputs;
		/// <summary>
		/// Array containing controls for aux inputs on this mix.
		/// </summary>
		public ZoneInput[] AuxInputs => auxInputs;
		/// <summary>
		/// Array containing controls for peripheral inputs on this mix.
		/// </summary>
		public ZoneInput[] PeriphInputs => periphInputs;
		/// <summary>
		/// Array containing controls for player inputs on this mix.
		/// </summary>
		public ZoneInput[] PlayerInputs => playerInputs;
		/// <summary>
		/// Controls for signal generator inputs on this mix.
		/// </summary>
		public ZoneInput SignalGeneratorInput => signalGeneratorInput;
		/// <summary>
		/// Controls for virtual mixer inputs on this mix.
		/// </summary>
		public ZoneInput VirtualMixer => virtualMixer;
		/// <summary>
		/// Array containing controls for outputs on this mix.
		/// </summary>
		public ZoneOutput[] Outputs => outputs;
		/// <summary>
		/// Main level value in dB for this mix.
		/// </summary>
		public IVZXProperty<float> MainLevel => mainLevel;
		/// <summary>
		/// Minimum level in dB for this zone mix.
		/// </summary>
		public IVZXProperty<float> MinLevel => minLevel;
		/// <summary>
		/// Maximum level in dB for this zone mix.
		/// </summary>
		public IVZXProperty<float> MaxLevel => maxLevel;
		/// <summary>
		/// Controls whether the mix is muted.
		/// </summary>
		public IVZXProperty<bool> MainMute => mainMute;
		/// <summary>
		/// Controls mute privilege status for this zone.
		/// </summary>
		public IVZXProperty<bool> AllowMute => allowMute;

		private ZoneInput[] micInputs;
		private ZoneInput[] auxInputs;
		private ZoneInput[] periphInputs;
		private ZoneInput[] playerInputs;
		private ZoneInput signalGeneratorInput;
		private ZoneInput virtualMixer;
		private ZoneOutput[] outputs;
		private VZXIndexedProperty<float> mainLevel;
		private VZXIndexedProperty<float> minLevel;
		private VZXIndexedProperty<float> maxLevel;
		private VZXIndexedProperty<bool> mainMute;
		private VZXIndexedProperty<bool> allowMute;

		/// <summary>
		/// Builds one ZoneInput per device input of each kind and one ZoneOutput per line output,
		/// all sharing zoneIdx. Keys nest under path + "mix/", so a path of "z/" gives
		/// "z/mix/micInput/0/" for the first mic.
		/// </summary>
		public ZoneMix(VZXController controller, string path, int zoneIdx)
		{
			micInputs = new ZoneInput[Device.NumMicInputs];
			for (int i = 0; i < Device.NumMicInputs; i++)
				micInputs[i] = new ZoneInput(controller, $"{path}mix/micInput/{i}/", zoneIdx, i, InputType.Mic);

			auxInputs = new ZoneInput[Device.NumAuxInputs];
			for (int i = 0; i < Device.NumAuxInputs; i++)
				auxInputs[i] = new ZoneInput(controller, $"{path}mix/auxInput/{i}/", zoneIdx, i, InputType.Aux);

			periphInputs = new ZoneInput[Device.NumPeriphInputs];
			for (int i = 0; i < Device.NumPeriphInputs; i++)
				periphInputs[i] = new ZoneInput(controller, $"{path}mix/periphInput/{i}/", zoneIdx, i, InputType.Peripheral);

			playerInputs = new ZoneInput[Device.NumPlayerInputs];
			for (int i = 0; i < Device.NumPlayerInputs; i++)
				playerInputs[i] = new ZoneInput(controller, $"{path}mix/playerInput/{i}/", zoneIdx, i, InputType.Player);

			// The signal generator and virtual mixer appear once per zone, so both use input index
			// 0.
			signalGeneratorInput = new ZoneInput(controller, $"{path}mix/signalGeneratorInput/", zoneIdx, 0, InputType.SignalGenerator);
			virtualMixer = new ZoneInput(controller, $"{path}mix/virtualMixer/", zoneIdx, 0, InputType.VirtualMixer);

			outputs = new ZoneOutput[Device.NumLineOutputs];
			for (int i = 0; i < Device.NumLineOutputs; i++)
				outputs[i] = new ZoneOutput(controller, $"{path}mix/outputs/{i}/", zoneIdx, i);

			// Main level and main mute send the zone as "zoneIndex", while min, max and allowMute
			// use "zone"; keep each with its method. Clamped to -100..10 dB, so 12 is sent as 10.
			mainLevel = new VZXIndexedProperty<float>(controller, zoneIdx)
			{
				DBKey = $"{path}mix/mainLevelInDb",
				MethodName = "setZoneMainLevel",
				JsonIndexName = "zoneIndex",
				JsonPropertyName = "level",
				CoerceValue = v => Math.Max(-100f, Math.Min(10f, v)),
				Formatter = v => $"{v:F0} dB"
			};

			// Min and max are each clamped to -100..10 dB on their own. Nothing here keeps min
			// below max.
			minLevel = new VZXIndexedProperty<float>(controller, zoneIdx)
			{
				DBKey = $"{path}mix/minLevel",
				MethodName = "setZoneMinLevel",
				JsonIndexName = "zone",
				JsonPropertyName = "minLevel",
				CoerceValue = v => Math.Max(-100f, Math.Min(10f, v)),
				Formatter = v => $"{v:F0} dB"
			};

			maxLevel = new VZXIndexedProperty<float>(controller, zoneIdx)
			{
				DBKey = $"{path}mix/maxLevel",
				MethodName = "setZoneMaxLevel",
				JsonIndexName = "zone",
				JsonPropertyName = "maxLevel",
				CoerceValue = v => Math.Max(-100f, Math.Min(10f, v)),
				Formatter = v => $"{v:F0} dB"
			};

			mainMute = new VZXIndexedProperty<bool>(controller, zoneIdx)
			{
				DBKey = $"{path}mix/mainMute",
				MethodName = "setZoneMainMute",
				JsonIndexName = "zoneIndex",
				JsonPropertyName = "mute"
			};

			allowMute = new VZXIndexedProperty<bool>(controller, zoneIdx)
			{
				DBKey = $"{path}mix/allowMute",
				MethodName = "setZoneAllowMute",
				JsonIndexName = "zone",
				JsonPropertyName = "allowMute"
			};
		}
	}
}
