/*
 * Names six input modes. The subset enums below reuse these Description strings but with different
 * values, for example ANC is 5 here and 3 in MicInputMode, so integer casts between them mismatch.
 */
using System.ComponentModel;

namespace Galladex.VZXSeriesAPI
{
	public enum InputMode
	{
		[Description("BGM")]
		BGM, 
		[Description("MIX")]
		MIX, 
		[Description("VOX")]
		VOX, 
		[Description("MSG")]
		MSG, 
		[Description("EMG")]
		EMG, 
		[Description("ANC")]
		ANC
	}
}
