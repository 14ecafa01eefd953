/*
 * Subset of four input modes; ANC is 3 here but 5 in InputMode, so convert by name or Description
 * rather than by value.
 */
using System.ComponentModel;

namespace Galladex.VZXSeriesAPI
{
	public enum MicInputMode
	{
		[Description("BGM")]
		BGM, 
		[Description("MIX")]
		MIX, 
		[Description("VOX")]
		VOX, 
		[Description("ANC")]
		ANC
	}
}
