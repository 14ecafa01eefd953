/*
 * Names five player states with Description strings equal to the member names; IDLE is 0 and the
 * default.
 */
using System.ComponentModel;

namespace Galladex.VZXSeriesAPI
{
	public enum PlayerStatus
	{
		[Description("IDLE")]
		IDLE, 
		[Description("PLAYING")]
		PLAYING, 
		[Description("PAUSED")]
		PAUSED, 
		[Description("STOPPED")]
		STOPPED, 
		[Description("ERROR")]
		ERROR
	}
}
