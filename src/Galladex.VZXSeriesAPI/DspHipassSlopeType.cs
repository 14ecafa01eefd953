/*
 * Names four high-pass slope settings with Description strings; implicit values 0 to 3 follow
 * declaration order, so HPSlope06_DBButterworth is 0 and the default.
 */
using System.ComponentModel;

namespace Galladex.VZXSeriesAPI
{
	public enum DspHipassSlopeType
	{
		[Description("HP_SLOPE_06_DB_BUTTERWORTH")]
		HPSlope06_DBButterworth, 
		[Description("HP_SLOPE_12_DB_BUTTERWORTH")]
		HPSlope12_DBButterworth, 
		[Description("HP_SLOPE_18_DB_BUTTERWORTH")]
		HPSlope18_DBButterworth,
		[Description("HP_SLOPE_24_DB_BUTTERWORTH")]
		HPSlope24_DBButterworth
	}
}
