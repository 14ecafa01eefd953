/*
 * Names six input kinds. Descriptions here are mixed case, Peripheral's is the shorter "Periph",
 * and the trailing comma adds no member.
 */
using System.ComponentModel;

namespace Galladex.VZXSeriesAPI
{
	public enum InputType
	{
		[Description("Mic")]
		Mic, 
		[Description("Aux")]
		Aux, 
		[Description("Player")]
		Player, 
		[Description("Periph")]
		Peripheral, 
		[Description("VirtualMixer")]
		VirtualMixer, 
		[Description("SignalGenerator")]
		SignalGenerator,
	}
}
