using Galladex.Utilities;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Galladex.VZXSeriesAPI
{
	/// <summary>
	/// Provides control of the signal generator.
	/// </summary>
	public class SignalGenerator
	{
		/// <summary>
		/// The current signal generator mode.
		/// </summary>
		public IVZXProperty<string> Mode => mode;
		private VZXProperty<string> mode;

		/// <summary>
		/// The current sine generator frequency in Hz.
		/// </summary>
		public IVZXProperty<float> SineFrequency => sineFrequency;
		private VZXProperty<float> sineFrequency;

		/// <summary>
		/// Creates a new signal generator.
		/// </summary>
		/// <param name="controller">The VZX Controller.</param>
		/// <param name="path">The base DB key path.</param>
		public SignalGenerator(VZXController controller, string path)
		{
			// The path is joined directly to "signalGenerator/", so it must end with its own
			// separator.
			mode = new VZXProperty<string>(controller) { DBKey = path + "signalGenerator/mode", MethodName = "setSignalGeneratorMode", JsonPropertyName = "mode" };
			// Requested frequencies are clamped to 20–20000 Hz. For example, 5 becomes 20 and
			// 25000 becomes 20000.
			sineFrequency = new VZXProperty<float>(controller) { DBKey = path + "signalGenerator/sineFreqInHz", MethodName = "setSignalGeneratorSineFrequency", JsonPropertyName = "frequency", CoerceValue = v => Math.Max(20, Math.Min(20000, v)) };
		}

		/// <summary>
		/// Sets the signal generator mode.
		/// </summary>
		/// <param name="generatorMode">The new signal generator mode.</param>
		public async Task SetMode(SignalGeneratorMode generatorMode)
		{
			// The value written is the enum member's description string, not its name.
			await mode.SetValue(generatorMode.GetDescription());
		}
	}
}
