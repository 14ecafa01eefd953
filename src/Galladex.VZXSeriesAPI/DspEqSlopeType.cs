/*
 * Names three EQ slope settings, each with an upper-case Description string; Slope0DB is 0 and so
 * the default value.
 */
using System.ComponentModel;

namespace Galladex.VZXSeriesAPI
{
	public enum DspEqSlopeType
	{
		[Description("SLOPE_0DB")]
		Slope0DB, 
		[Description("SLOPE_6DB")]
		Slope6DB, 
		[Description("SLOPE_12DB")]
		Slope12DB
	}
}
