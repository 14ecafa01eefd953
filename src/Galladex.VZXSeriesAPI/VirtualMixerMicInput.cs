using Galladex.Utilities;

namespace Galladex.VZXSeriesAPI
{
	/// <summary>
	/// Class containing controls and properties for virtual mixer microphone inputs.
	/// </summary>
	public class VirtualMixerMicInput : VirtualMixerInputBase
	{
		/// <summary>
		/// State of the AutoMix.
		/// </summary>
		public IVZXProperty<bool> EnableAutoMix => autoMix;

		private VZXAutoMixProperty<bool> autoMix;

		public VirtualMixerMicInput(VZXController controller, string path, int inputIdx) : base(controller, path, inputIdx, InputType.Mic)
		{
			// AutoMix exists only on virtual mixer mic inputs. It is keyed by inputIdx alone and
			// sets no index name.
			autoMix = new VZXAutoMixProperty<bool>(controller, inputIdx)
			{
				DBKey = path + "autoMix",
				MethodName = "setAutoMixEnabled",
				JsonPropertyName = "enabled"
			};
		}
	}
}
