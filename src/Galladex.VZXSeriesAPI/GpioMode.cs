/*
 * Names four GPIO pin modes with Description strings; Disabled is 0, so an unset GpioMode reads as
 * Disabled.
 */
using System.ComponentModel;

namespace Galladex.VZXSeriesAPI
{
	public enum GpioMode
	{
		[Description("DISABLED")]
		Disabled, 
		[Description("INPUT")]
		Input, 
		[Description("OUTPUT")]
		Output, 
		[Description("ANALOG_INPUT")]
		AnalogInput
	}
}
