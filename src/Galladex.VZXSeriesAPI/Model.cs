/*
 * Names device models with Description strings; Unknown is 0, so default(Model) is Unknown, and
 * VZX8 is 1 with Description "VZX-8".
 */
using System.ComponentModel;

namespace Galladex.VZXSeriesAPI
{
	public enum Model
	{
		[Description("UNKNOWN")]
		Unknown, 
		[Description("VZX-8")]
		VZX8
	}
}
