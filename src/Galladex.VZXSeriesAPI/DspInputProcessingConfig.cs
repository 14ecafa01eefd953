/*
 * Names two input processing choices with Description strings; Compressor is 0 and therefore the
 * default value.
 */
using System.ComponentModel;

namespace Galladex.VZXSeriesAPI
{
	public enum DspInputProcessingConfig
	{
		[Description("COMPRESSOR")]
		Compressor, 
		[Description("AGC")]
		Agc
	}
}
