// Stands in for the Android runtime: Java.Lang.JavaSystem.
using System;

namespace Java.Lang
{
	public static class JavaSystem
	{
		/// <summary>
		/// Milliseconds since 1970-01-01 UTC.
		/// </summary>
		public static long CurrentTimeMillis()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		}
	}
}
