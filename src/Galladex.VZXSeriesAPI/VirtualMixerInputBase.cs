/*
 * Sets up one virtual mixer input: level, mute and selection properties written through the shared
 * controller with this input's index and type, a read-only type value, and a VU reading taken from
 * one slot of the shared supermeter array. Subclasses only choose the input type.
 */
using System;
using Galladex.Utilities;

namespace Galladex.VZXSeriesAPI
{
	/// <summary>
	/// Class containing controls and properties for virtual mixer inputs.
	/// </summary> 
	public class VirtualMixerInputBase
	{
		/// <summary>
		/// Input level in dB.
		/// Range: -100 to 10.
		/// </summary>
		public IVZXProperty<float> Level => level;
		/// <summary>
		/// State of the mute.
		/// </summary>
		public IVZXProperty<bool> Mute => mute;
		/// <summary>
		/// Selection status of this input.
		/// </summary>
		public IVZXProperty<bool> Selected => selected;
		/// <summary>
		/// Input type.
		/// </summary>
		public IVZXReadOnlyProperty<string> Type => type;
		/// <summary>
		/// Input VU level in dBFS.
		/// </summary>
		public IVZXReadOnlyArrayProperty<float?> VU => vu;

		private VZXInputProperty<float> level;
		private VZXInputProperty<bool> mute;
		private VZXInputProperty<bool> selected;
		private VZXReadOnlyProperty<string> type;
		private VZXReadOnlyArrayItemProperty<float?> vu;

		public VirtualMixerInputBase(VZXController controller, string path, int inputIdx, InputType inputType)
		{
			// Requested levels are clamped to -100..10 dB before sending, so 15 becomes 10.
			level = new VZXInputProperty<float>(controller, inputIdx, inputType)
			{
				DBKey = path + "level",
				MethodName = "setVirtualMixerInputLevel",
				JsonPropertyName = "level",
				CoerceValue = v => Math.Max(-100f, Math.Min(10f, v)),
				Formatter = v => $"{v:F0} dB"
			};

			mute = new VZXInputProperty<bool>(controller, inputIdx, inputType)
			{
				DBKey = path + "mute",
				MethodName = "setVirtualMixerInputMute",
				JsonPropertyName = "mute"
			};

			// Only this property sets a JSON index name, "inputIndex"; level and mute leave it
			// unset.
			selected = new VZXInputProperty<bool>(controller, inputIdx, inputType)
			{
				DBKey = path + "selected",
				MethodName = "selectVirtualMixerInput",
				JsonIndexName = "inputIndex",
				JsonPropertyName = "selected"
			};

			type = new VZXReadOnlyProperty<string>(controller)
			{
				DBKey = path + "type"
			};

			// Each type's block starts where the previous one ends: 8 mic slots from 136, 4 aux
			// from 144, 4 peripheral from 148, and players from 152. For example, aux input 2
			// reads slot 146. Any other input type stays at slot 0.
			int supermeterIndex = 0;
			switch (inputType)
			{
				case InputType.Mic:
					supermeterIndex = 136 + inputIdx;
					break;

				case InputType.Aux:
					supermeterIndex = 144 + inputIdx;
					break;

				case InputType.Peripheral:
					supermeterIndex = 148 + inputIdx;
					break;

				case InputType.Player:
					supermeterIndex = 152 + inputIdx;
					break;
			}

			vu = new VZXReadOnlyArrayItemProperty<float?>(controller, supermeterIndex)
			{
				DBKey = "device/supermeter/vus"
			};
		}
	}
}
