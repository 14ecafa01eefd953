/*
 * Subset of two input modes; MSG is 1 here but 3 in InputMode, so an integer cast between them
 * gives a different mode.
 */
using System.ComponentModel;

namespace Galladex.VZXSeriesAPI
{
	public enum PlayerInputMode
	{
		[Description("BGM")]
		BGM, 
		[Description("MSG")]
		MSG
	}
}
