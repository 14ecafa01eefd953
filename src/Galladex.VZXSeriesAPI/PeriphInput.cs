using System.Threading.Tasks;
using Galladex.Utilities;

namespace Galladex.VZXSeriesAPI
{
	/// <summary>
	/// Class containing controls and properties for peripheral inputs.
	/// </summary>
	public class PeriphInput : InputBase
	{
		/// <summary>
		/// Adds no properties. Passing InputType.Peripheral to the base is its only difference.
		/// </summary>
		public PeriphInput(VZXController controller, string path, int inputIdx) : base(controller, path, inputIdx, InputType.Peripheral)
		{

		}

		/// <summary>
		/// Sets the input mode.
		/// </summary>
		/// <param name="inputMode">The desired mode.</param>
		public async Task SetMode(PeriphInputMode inputMode)
		{
			// Accepts only PeriphInputMode, so other input kinds' modes cannot be set here.
			await this.mode.SetValue(inputMode.GetDescription());
		}
	}
}
