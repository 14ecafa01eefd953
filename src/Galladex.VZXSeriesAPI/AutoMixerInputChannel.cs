/*
 * Eight microphone channels whose values start at 0, so each value is its microphone number minus
 * one, e.g. Mic3 is 2.
 */
using System.ComponentModel;

namespace Galladex.VZXSeriesAPI
{
	public enum AutoMixerInputChannel : int
	{
		[Description("MIC_1")]
		Mic1 = 0, 
		[Description("MIC_2")]
		Mic2 = 1, 
		[Description("MIC_3")]
		Mic3 = 2, 
		[Description("MIC_4")]
		Mic4 = 3, 
		[Description("MIC_5")]
		Mic5 = 4, 
		[Description("MIC_6")]
		Mic6 = 5, 
		[Description("MIC_7")]
		Mic7 = 6, 
		[Description("MIC_8")]
		Mic8 = 7
	}
}
