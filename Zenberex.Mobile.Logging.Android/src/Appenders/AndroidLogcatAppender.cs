using Android.Util;
using Zenberex.Mobile.Logging.Formatters;

namespace Zenberex.Mobile.Logging.Appenders
{
	/// <summary>
	/// 
	/// Visualizing the logged information
	/// -----------------------------------
	/// Viewing the log results differs with the environment where you
	/// run your code.
	/// 
	/// Successful execution of your code results in the following labels
	/// for each log type:
	///
	///	Log.v ==> Verbose ==> VERBOSE ==> Trace
	///	Log.d ==> Debug ==> DEBUG ==> Debug
	///	Log.i ==> Info ==> INFO ==> Info
	///	Log.w ==> Warning ==> WARN ==> Warn
	///	Log.e ==> Error ==> ERROR ==> Error
	///	Log.wtf ==> Assert ==> ASSERT ==> Fatal
	///
	/// </summary>
	public class AndroidLogcatAppender : AbstractAppender
	{
		public AndroidLogcatAppender()
		{
			// Logcat already shows the tag, so this formatter omits it.
			Formatter = new LogcatFormatter();
		}

		public override void Init()
		{
		}

		public override void Append(LogEntry entry)
		{
			var level = entry.Level;
			var tag = entry.Tag;
			var message = Formatter.Format(entry);

			// None and unknown levels fall through and write nothing.
			switch (level)
			{
				case LogLevel.Trace: Log.Verbose(tag, message); break;
				case LogLevel.Debug: Log.Debug(tag, message); break;
				case LogLevel.Info: Log.Info(tag, message); break;
				case LogLevel.Warn: Log.Warn(tag, message); break;
				case LogLevel.Error: Log.Error(tag, message); break;
				// Fatal maps to Wtf, which Android treats as a condition that should never happen.
				case LogLevel.Fatal: Log.Wtf(tag, message); break;
			}
		}
	}
}
