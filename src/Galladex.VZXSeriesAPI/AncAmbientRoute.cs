/*
 * Eight microphone routes; GetDescription turns each into its MIC_n text and
 * GetEnumValueFromDescription turns that text back.
 */
using System.ComponentModel;

namespace Galladex.VZXSeriesAPI
{
	public enum AncAmbientRoute
	{
		[Description("MIC_1")]
		Mic1, 
		[Description("MIC_2")]
		Mic2, 
		[Description("MIC_3")]
		Mic3, 
		[Description("MIC_4")]
		Mic4, 
		[Description("MIC_5")]
		Mic5, 
		[Description("MIC_6")]
		Mic6, 
		[Description("MIC_7")]
		Mic7, 
		[Description("MIC_8")]
		Mic8
	}
}
