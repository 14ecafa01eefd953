/*
 * Subset of three input modes whose values 0 to 2 match the first three members of InputMode.
 */
using System.ComponentModel;

namespace Galladex.VZXSeriesAPI
{
	public enum PeriphInputMode
	{
		[Description("BGM")]
		BGM, 
		[Description("MIX")]
		MIX, 
		[Description("VOX")]
		VOX
	}
}
