using System;
using System.Threading.Tasks;
using Galladex.Utilities;

namespace Galladex.VZXSeriesAPI
{
	/// <summary>
	/// Class containing controls and properties for microphone inputs.
	/// </summary>
	public class MicInput : InputBase
	{
		/// <summary>
		/// The gain (in dB) applied to the microphone signal.
		/// Range: 0-60.
		/// </summary>
		public IVZXProperty<float> GainInDb => gainInDb;
		/// <summary>
		/// Phantom power enabled for this input.
		/// </summary>
		public IVZXProperty<bool> PhantomPower => phantomPower;

		private VZXIndexedProperty<float> gainInDb;
		private VZXIndexedProperty<bool> phantomPower;

		public MicInput(VZXController controller, string path, int inputIdx) : base(controller, path, inputIdx, InputType.Mic)
		{
			// Clamped to 0–60 dB, so 75 is sent as 60. It is shown with one decimal, e.g. "12.3
			// dB".
			gainInDb = new VZXIndexedProperty<float>(controller, inputIdx)
			{
				DBKey = path + "gainInDb",
				MethodName = "setInputGain",
				JsonIndexName = "input",
				JsonPropertyName = "gainInDb",
				CoerceValue = v => Math.Max(0f, Math.Min(60f, v)),
				Formatter = v => $"{v:F1} dB"
			};

			phantomPower = new VZXIndexedProperty<bool>(controller, inputIdx)
			{
				DBKey = path + "phantomPower",
				MethodName = "setInputPhantomPower",
				JsonIndexName = "input",
				JsonPropertyName = "phantomPower"
			};
		}

		/// <summary>
		/// Sets the input mode.
		/// </summary>
		/// <param name="inputMode">The desired mode.</param>
		public async Task SetMode(MicInputMode inputMode)
		{
			// mode is inherited from InputBase. The enum's description string is written, not its
			// name.
			await this.mode.SetValue(inputMode.GetDescription());
		}
	}
}
