/*
 * Flags enum whose zero member is Numerical, so Numerical holds only when the Sleep bit is clear.
 */
using System;

namespace TelviTra
{
	[Flags]
	public enum HeadBoxType
	{
		Numerical = 0,
		Sleep = 1
	}
}
