using Galladex.Utilities;

namespace Galladex.VZXSeriesAPI
{
	/// <summary>
	/// Class containing controls and properties for virtual mixer aux inputs.
	/// </summary>
	public class VirtualMixerAuxInput : VirtualMixerInputBase
	{
		/// <summary>
		/// Differs from the base only by passing InputType.Aux, which selects its VU slot.
		/// </summary>
		public VirtualMixerAuxInput(VZXController controller, string path, int inputIdx) : base(controller, path, inputIdx, InputType.Aux)
		{
		}
	}
}
