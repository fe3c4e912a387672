using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Zenberex.Mobile.Logging.Appenders;

namespace Zenberex.Mobile.Logging
{
	public class LogManager
	{
		/// <summary>
		/// Version without beta or alpha suffixes.
		/// </summary>
		public const string Version = "1.00";

		/// <summary>
		/// Default appenders: { AndroidLogcatAppender }
		/// </summary>
		public readonly IAppender[] DefaultAppenders;

		public LogLevel Level { get; set; }
		private readonly List<IAppender> Appenders = new List<IAppender>();

		public LogManager()
		{
			// Trace is the most permissive level, so everything is logged until configured
			// otherwise.
			this.Level = LogLevel.Trace;
			this.LogTag = "App";
			this.Appenders.Add(new AndroidLogcatAppender());
			// Snapshot of the initial list; later changes to the live list do not alter it.
			this.DefaultAppenders = this.Appenders.ToArray();
		}

		public string LogTag { get; set; }

		/// <summary>
		/// Enforce to use LogManager.LogTag. If false will display current ILogger instance tag.
		/// </summary>
		public bool UseGlobalTag { get; set; }



		public void SetConfiguration(LogLevel minLevel, params IAppender[] appenders)
		{
			this.Level = minLevel;
			// Existing appenders are disposed before the new set is added and initialized.
			ClearAppenders();
			if (appenders != null)
			{
				AddAppender(appenders);
			}
		}

		public void AddAppender(params IAppender[] appenders)
		{
			foreach (var appender in appenders)
			{
				Appenders.Add(appender);
				// Init runs after the appender is listed; if it throws, the appender stays listed.
				appender.Init();
			}
		}

		public void RemoveAppendersOfType<T>() where T : IAppender
		{
			// Survivors are captured first because the list is cleared after the removed ones are
			// disposed.
			var listed = Appenders.Where(g => !(g is T)).ToList();
			DisposeAppenders(Appenders.Where(g => g is T));
			Appenders.Clear();
			Appenders.AddRange(listed);
		}

		public void ClearAppenders()
		{
			DisposeAppenders(Appenders);
			Appenders.Clear();
		}

		private void DisposeAppenders(IEnumerable<IAppender> appenders)
		{
			// Only appenders implementing IDisposable are disposed; others are just dropped.
			DisposeAppenders(appenders.Where(t => t is IDisposable).Cast<IDisposable>());
		}


		private void DisposeAppenders(IEnumerable<IDisposable> disposables)
		{
			foreach (var disposable in disposables)
			{
				disposable.Dispose();
			}
		}

		/// <summary>
		/// Appends a new message to all the appenders.
		/// </summary>
		/// <param name="entry">Message with information.</param>
		internal void AppendMessage(LogEntry entry)
		{
			// Appenders run in the order added, on the caller's thread; an exception from one
			// stops the rest.
			foreach (var appender in Appenders)
			{
				appender.Append(entry);
			}
		}

		/// <summary>
		/// Gets the application global instance of LogManager.
		/// </summary>
		public static LogManager Instance { get { return _instance; } }
		static readonly LogManager _instance = new LogManager();

		/// <summary>
		/// Creates a new logger from the calling type.
		/// </summary>
		/// <param name="caller">Type that is calling this method</param>
		/// <param name="memberName">CallerMemberName will be filled by the C# Compiler</param>
		/// <returns>New ILogger instance</returns>
		static public ILogger GetCurrentClassLogger(object caller, [CallerMemberName] string memberName = "")
		{
			// The logger name comes from the runtime type, so a subclass instance gets the
			// subclass name.
			return new Logger(Instance, caller.GetType().FullName);
		}

		/// <summary>
		/// Creates a new logger from the provided type.
		/// </summary>
		/// <param name="callerType">Type that is used as owner for the logger</param>
		/// <param name="memberName">CallerMemberName will be filled by the C# Compiler</param>
		/// <returns>New ILogger instance</returns>
		static public ILogger GetCurrentClassLogger(Type callerType, [CallerMemberName] string memberName = "")
		{
			return new Logger(Instance, callerType.FullName);
		}

		/// <summary>
		/// Creates a new logger from the specified generic type.
		/// </summary>
		/// <typeparam name="T">Type that is used as owner for the logger</typeparam>
		/// <param name="memberName">CallerMemberName will be filled by the C# Compiler</param>
		/// <returns>New ILogger instance</returns>
		static public ILogger GetCurrentClassLogger<T>([CallerMemberName] string memberName = "")
		{
			return GetCurrentClassLogger(typeof(T), memberName);
		}

		/// <summary>
		/// Time in milliseconds since the LogManager was created.
		/// </summary>
		public long MillisSinceStart { get { return Java.Lang.JavaSystem.CurrentTimeMillis() - StartTime; } }
		/// <summary>
		/// Field initializer runs at construction, so the shared instance measures from its own
		/// creation.
		/// </summary>
		private readonly long StartTime = Java.Lang.JavaSystem.CurrentTimeMillis();
	}
}
