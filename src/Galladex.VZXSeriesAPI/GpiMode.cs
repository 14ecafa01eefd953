/*
 * Names two GPI contact modes with Description strings; MakeContact is 0 and the default.
 */
using System.ComponentModel;

namespace Galladex.VZXSeriesAPI
{
	public enum GpiMode
	{
		[Description("MAKE_CONTACT")]
		MakeContact, 
		[Description("BREAK_CONTACT")]
		BreakContact
	}
}
