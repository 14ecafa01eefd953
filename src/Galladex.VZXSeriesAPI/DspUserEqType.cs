/*
 * Names eight user EQ filter types with values 0 to 7 in declaration order, each tagged with an
 * upper-case Description that differs from its C# name, such as LOW_SHELFQ for LowShelfQ.
 */
using System.ComponentModel;

namespace Galladex.VZXSeriesAPI
{
	public enum DspUserEqType
	{
		[Description("PARAM_EQ")]
		ParamEq, 
		[Description("LOW_SHELF")]
		LowShelf, 
		[Description("HIGH_SHELF")]
		HighShelf, 
		[Description("LOWPASS")]
		Lowpass, 
		[Description("HIGHPASS")]
		Highpass, 
		[Description("NOTCH")]
		Notch, 
		[Description("LOW_SHELFQ")]
		LowShelfQ, 
		[Description("HIGH_SHELFQ")]
		HighShelfQ
	}
}
