using Galladex.Utilities;

namespace Galladex.VZXSeriesAPI
{
	/// <summary>
	/// Class containing controls and properties for virtual mixer player inputs.
	/// </summary>
	public class VirtualMixerPlayerInput : VirtualMixerInputBase
	{
		/// <summary>
		/// Only passes InputType.Player, which makes the base read VU slots from 152 on.
		/// </summary>
		public VirtualMixerPlayerInput(VZXController controller, string path, int inputIdx) : base(controller, path, inputIdx, InputType.Player)
		{
		}
	}
}
