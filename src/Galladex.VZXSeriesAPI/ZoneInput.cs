using System;
using Galladex.Utilities;


namespace Galladex.VZXSeriesAPI
{
	/// <summary>
	/// Class containing controls and properties for zone inputs.
	/// </summary>
	public class ZoneInput
	{
		/// <summary>
		/// State of the mute.
		/// </summary>
		public IVZXProperty<bool> Mute => mute;
		/// <summary>
		/// Input level in dB.
		/// Range: -100 to 10.
		/// </summary>
		public IVZXProperty<float> Level => level;
		/// <summary>
		/// Selection status of this input.
		/// </summary>
		public IVZXProperty<bool> Selected => selected;

		private VZXZoneInputProperty<bool> mute;
		private VZXZoneInputProperty<float> level;
		private VZXZoneInputProperty<bool> selected;

		/// <summary>
		/// Every property here is keyed by both the zone and input indexes plus the input type.
		/// </summary>
		public ZoneInput(VZXController controller, string path, int zoneIdx, int inputIdx, InputType inputType)
		{
			mute = new VZXZoneInputProperty<bool>(controller, zoneIdx, inputIdx, inputType)
			{
				DBKey = path + "mute",
				MethodName = "setZoneInputMute",
				JsonIndexName = "zoneIndex",
				JsonInputIndexName = "inputIndex",
				JsonPropertyName = "mute"
			};

			// The input index travels as "input" here but as "inputIndex" for mute and selection,
			// so keep each name with its method. Clamped to -100..10 dB, and shown in whole dB.
			level = new VZXZoneInputProperty<float>(controller, zoneIdx, inputIdx, inputType)
			{
				DBKey = path + "levelInDb",
				MethodName = "setZoneInputLevel",
				JsonIndexName = "zoneIndex",
				JsonInputIndexName = "input",
				JsonPropertyName = "level",
				CoerceValue = v => Math.Max(-100f, Math.Min(10f, v)),
				Formatter = v => $"{v:F0} dB"
			};

			selected = new VZXZoneInputProperty<bool>(controller, zoneIdx, inputIdx, inputType)
			{
				DBKey = path + "selected",
				MethodName = "selectZoneInput",
				JsonIndexName = "zoneIndex",
				JsonInputIndexName = "inputIndex",
				JsonPropertyName = "selected"
			};
		}
	}
}
