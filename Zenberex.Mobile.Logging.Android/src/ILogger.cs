using System;
using System.Runtime.CompilerServices;

namespace Zenberex.Mobile.Logging
{
	/// <summary>
	/// Defines the different types of logging levels.
	/// </summary>
	/// <remarks>
	/// Specially important for observing logging messages.
	/// </remarks>
	/// <example> 
	///	Log.v ==> Verbose ==> VERBOSE ==> Trace
	///	Log.d ==> Debug ==> DEBUG ==> Debug
	///	Log.i ==> Info ==> INFO ==> Info
	///	Log.w ==> Warning ==> WARN ==> Warn
	///	Log.e ==> Error ==> ERROR ==> Error
	///	Log.wtf ==> Assert ==> ASSERT ==> Fatal
	/// </example>
	public enum LogLevel
	{
		/// <summary>
		/// Logging disabled
		/// </summary>
		None = 0,
		/// <summary>
		/// Traceeee
		/// </summary>
		Trace = 64,
		/// <summary>
		/// Debugggg
		/// </summary>
		Debug = 32,
		/// <summary>
		/// Informacion
		/// </summary>
		Info = 16,
		/// <summary>
		/// Warrrrrrrrrrr
		/// </summary>
		Warn = 8,
		/// <summary>
		/// Errorrrrr
		/// </summary>
		Error = 4,
		/// <summary>
		/// Fatalllll
		/// </summary>
		Fatal = 2,

	}

	/// <summary>
	/// Interface to a Logger that can be used to handle application-wide logging.
	/// </summary>
	public interface ILogger
	{
		/// <summary>
		/// Creates a child ILogger from the current one
		/// </summary>
		ILogger CreateChild(String childTag);

		/// <summary>
		/// Writes a trace message to the log.
		/// </summary>
		/// <param name="format">Message or format string of the message to write to the log.</param>
		/// <param name="args">An optional list of objects to write using the format string.</param>
		void Trace(string format, params object[] args);

		/// <summary>
		/// Writes a debug message to the log.
		/// </summary>
		/// <param name="format">Message or format string of the message to write to the log.</param>
		/// <param name="args">An optional list of objects to write using the format string.</param>
		void Debug(string format, params object[] args);

		/// <summary>
		/// Writes an information message to the log.
		/// </summary>
		/// <param name="format">Message or format string of the message to write to the log.</param>
		/// <param name="args">An optional list of objects to write using the format string.</param>
		void Info(string format, params object[] args);

		/// <summary>
		/// Writes a warning message to the log.
		/// </summary>
		/// <param name="format">Message or format string of the message to write to the log.</param>
		/// <param name="args">An optional list of objects to write using the format string.</param>
		void Warn(string format, params object[] args);

		/// <summary>
		/// Writes an error message to the log.
		/// </summary>
		/// <param name="format">Message or format string of the message to write to the log.</param>
		/// <param name="args">An optional list of objects to write using the format string.</param>
		void Error(string format, params object[] args);

		/// <summary>
		/// Writes a fatal message to the log.
		/// </summary>
		/// <param name="format">Message or format string of the message to write to the log.</param>
		/// <param name="args">An optional list of objects to write using the format string.</param>
		void Fatal(string format, params object[] args);

		/// <summary>
		/// Writes the diagnostic message and exception at the Trace log level.
		/// </summary>
		/// <param name="ex">An exception to be logged.</param>
		/// <param name="format">Message or format string of the message to write to the log.</param>
		/// <param name="args">An optional list of objects to write using the format string.</param>
		void TraceException(Exception ex, string format, params object[] args);

		/// <summary>
		/// Writes the diagnostic message and exception at the Debug log level.
		/// </summary>
		/// <param name="ex">An exception to be logged.</param>
		/// <param name="format">Message or format string of the message to write to the log.</param>
		/// <param name="args">An optional list of objects to write using the format string.</param>
		void DebugException(Exception ex, string format, params object[] args);

		/// <summary>
		/// Writes the diagnostic message and exception at the Info log level.
		/// </summary>
		/// <param name="ex">An exception to be logged.</param>
		/// <param name="format">Message or format string of the message to write to the log.</param>
		/// <param name="args">An optional list of objects to write using the format string.</param>
		void InfoException(Exception ex, string format, params object[] args);

		/// <summary>
		/// Writes the diagnostic message and exception at the Warn log level.
		/// </summary>
		/// <param name="ex">An exception to be logged.</param>
		/// <param name="format">Message or format string of the message to write to the log.</param>
		/// <param name="args">An optional list of objects to write using the format string.</param>
		void WarnException(Exception ex, string format, params object[] args);

		/// <summary>
		/// Writes the diagnostic message and exception at the Error log level.
		/// </summary>
		/// <param name="ex">An exception to be logged.</param>
		/// <param name="format">Message or format string of the message to write to the log.</param>
		/// <param name="args">An optional list of objects to write using the format string.</param>
		void ErrorException(Exception ex, string format, params object[] args);

		/// <summary>
		/// Writes the diagnostic message and exception at the Fatal log level.
		/// </summary>
		/// <param name="ex">An exception to be logged.</param>
		/// <param name="format">Message or format string of the message to write to the log.</param>
		/// <param name="args">An optional list of objects to write using the format string.</param>
		void FatalException(Exception ex, string format, params object[] args);
	}
}
