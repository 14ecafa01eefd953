using System.Threading.Tasks;
using Galladex.Utilities;

namespace Galladex.VZXSeriesAPI
{
	/// <summary>
	/// Class containing controls and properties for player inputs.
	/// </summary>
	public class PlayerInput : InputBase
	{
		public PlayerInput(VZXController controller, string path, int inputIdx) : base(controller, path, inputIdx, InputType.Player)
		{

		}

		/// <summary>
		/// Sets the input mode.
		/// </summary>
		/// <param name="inputMode">The desired mode.</param>
		public async Task SetMode(PlayerInputMode inputMode)
		{
			// Writes the mode's description string through the inherited mode property.
			await this.mode.SetValue(inputMode.GetDescription());
		}

		/// <summary>
		/// Gets the enum value of the player input mode.
		/// </summary>
		/// <returns>The mode description in the form of a <see cref="PlayerInputMode"/> enum value.</returns>
		public PlayerInputMode GetMode()
		{
			// Reads the current value of mode and maps that description string back to a
			// PlayerInputMode.
			return mode.GetValue().GetEnumValueFromDescription<PlayerInputMode>();
		}
	}
}
