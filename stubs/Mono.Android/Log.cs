// Stands in for the Android runtime: Android.Util.Log writes "P/tag: message" lines to standard output.
using System;

namespace Android.Util
{
	public static class Log
	{
		public static void Verbose(string tag, string msg) { Write('V', tag, msg); }
		public static void Debug(string tag, string msg) { Write('D', tag, msg); }
		public static void Info(string tag, string msg) { Write('I', tag, msg); }
		public static void Warn(string tag, string msg) { Write('W', tag, msg); }
		public static void Error(string tag, string msg) { Write('E', tag, msg); }
		public static void Wtf(string tag, string msg) { Write('A', tag, msg); }

		static void Write(char priority, string tag, string msg)
		{
			Console.WriteLine("{0}/{1}: {2}", priority, tag, msg);
		}
	}
}
