using Galladex.Utilities;

namespace Galladex.VZXSeriesAPI
{
	/// <summary>
	/// Class containing controls and properties for virtual mixer peripheral inputs.
	/// </summary>
	public class VirtualMixerPeriphInput : VirtualMixerInputBase
	{
		/// <summary>
		/// Only passes InputType.Peripheral, which makes the base read VU slots from 148 on.
		/// </summary>
		public VirtualMixerPeriphInput(VZXController controller, string path, int inputIdx) : base(controller, path, inputIdx, InputType.Peripheral)
		{
		}
	}
}
