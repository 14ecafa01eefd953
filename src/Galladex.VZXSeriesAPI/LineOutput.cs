using System;
using Galladex.Utilities;

namespace Galladex.VZXSeriesAPI
{
	/// <summary>
	/// Class containing controls, properties and clone methods for line outputs.
	/// </summary>
	public class LineOutput
	{
		/// <summary>
		/// Output name. 20 character limit.
		/// </summary>
		public IVZXProperty<string> Name => name;
		/// <summary>
		/// Amplifier gain for the line output in dB.
		/// </summary>
		public IVZXProperty<float> AmpGainInDb => ampGainInDb;
		/// <summary>
		/// Class containing delay controls and properties for this output.
		/// </summary>
		public DspUserDelay Delay => delay;
		/// <summary>
		/// Array containing 5 EQ filters for this output.
		/// </summary>
		public DspUserEqFilter[] EQ => eqFilters;
		/// <summary>
		/// Class containg ANC controls and properties region for this output.
		/// </summary>
		public DspANC ANC => anc;
		/// <summary>
		/// The mute flag.
		/// </summary>
		public IVZXProperty<bool> Mute => mute;
		/// <summary>
		/// The linked flag.
		/// </summary>
		public IVZXProperty<bool> Linked => linked;
		/// <summary>
		/// The level in dB.
		/// Range: -100 to 6.
		/// </summary>
		public IVZXProperty<float> Level => level;
		/// <summary>
		/// VU level in dB.
		/// </summary>
		public IVZXReadOnlyArrayProperty<float?> VU => vu;

		private VZXIndexedProperty<string> name;
		private VZXIndexedProperty<float> ampGainInDb;
		private DspUserDelay delay;
		private DspUserEqFilter[] eqFilters;
		private DspANC anc;
		private VZXIndexedProperty<bool> mute;
		private VZXIndexedProperty<bool> linked;
		private VZXIndexedProperty<float> level;
		private VZXReadOnlyArrayItemProperty<float?> vu;

		public LineOutput(VZXController controller, string path, int outputIdx)
		{
			name = new VZXIndexedProperty<string>(controller, outputIdx)
			{
				DBKey = path + "name",
				MethodName = "setLineOutName",
				JsonIndexName = "output",
				JsonPropertyName = "name",
				CoerceValue = v => v.Length > 20 ? v.Substring(0, 20): v
			};

			// Gain is clamped to 20–40 dB: 15 becomes 20 and 45 becomes 40.
			ampGainInDb = new VZXIndexedProperty<float>(controller, outputIdx)
			{
				DBKey = path + "ampGainInDb",
				MethodName = "setLineOutAmpGain",
				JsonIndexName = "output",
				JsonPropertyName = "ampGainInDb",
				CoerceValue = v => Math.Max(20f, Math.Min(40f, v))
			};

			// Delay and EQ keys sit under path + "user/", unlike name, gain and linked, which sit
			// directly under path.
			delay = new DspUserDelay(controller, path + "user/", outputIdx);

			// Always five filters, each given its position 0–4 within this output.
			eqFilters = new DspUserEqFilter[5];
			for (int i = 0; i < eqFilters.Length; i++)
				eqFilters[i] = new DspUserEqFilter(controller, path + "user/", outputIdx, i);

			anc = new DspANC(controller, path ?? "", outputIdx);

			mute = new VZXIndexedProperty<bool>(controller, outputIdx)
			{
				DBKey = path + "user/mute",
				MethodName = "setLineOutMute",
				JsonIndexName = "output",
				JsonPropertyName = "mute"
			};

			// Linked exists only on even outputs. For an odd outputIdx the field stays null, and
			// so does Linked.
			if (outputIdx % 2 == 0)
			{
				linked = new VZXIndexedProperty<bool>(controller, outputIdx)
				{
					DBKey = path + "linked",
					MethodName = "setLineOutLinked",
					JsonIndexName = "output",
					JsonPropertyName = "linked"
				};
			}

			// Clamped to -100..6 dB, so 9 is sent as 6. The formatter shows whole dB, so 3.4 reads
			// "3 dB".
			level = new VZXIndexedProperty<float>(controller, outputIdx)
			{
				DBKey = path + "user/level",
				MethodName = "setLineOutLevel",
				JsonIndexName = "output",
				JsonPropertyName = "level",
				CoerceValue = v => Math.Max(-100f, Math.Min(6f, v)),
				Formatter = v => $"{v:F0} dB"
			};

			// Reads one slot of the shared supermeter VU array, offset by 24: output 3 reads slot
			// 27.
			vu = new VZXReadOnlyArrayItemProperty<float?>(controller, 24 + outputIdx)
			{
				DBKey = "device/supermeter/vus"
			};
		}
	}
}
