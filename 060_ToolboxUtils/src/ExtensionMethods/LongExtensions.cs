/*
 * Converts tick counts, nullable or not, into DateTime values; a null count stays null.
 */
using System;

namespace Toolbox.Utils.ExtensionMethods
{
	public static class LongExtensions
	{
		public static DateTime? TicksToDateTime(this long? ticks)
		{
			if (!ticks.HasValue)
			{
				return null;
			}
			return new DateTime(ticks.Value);
		}
	
		public static DateTime TicksToDateTime(this long ticks)
		{
			return new DateTime(ticks);
		}
	}
}
