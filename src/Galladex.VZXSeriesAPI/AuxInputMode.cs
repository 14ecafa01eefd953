using System.ComponentModel;

namespace Galladex.VZXSeriesAPI
{
	/// <summary>
	/// Each description equals the member name, so GetDescription returns the name.
	/// </summary>
	public enum AuxInputMode
	{
		[Description("BGM")]
		BGM, 
		[Description("MIX")]
		MIX, 
		[Description("VOX")]
		VOX
	}
}
