using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Zenberex.Mobile.Logging
{
    /// <summary>
    /// Lower values mean more severe, which is what the &gt;= check in Logger relies on.
    /// </summary>
    public enum LogLevel
    {
        None = 0,
        Trace = 1 << 6,
        Debug = 1 << 5,
        Info = 1 << 4,
        Warn = 1 << 3,
        Error = 1 << 2,
        Fatal = 1 << 1,
    }

    public interface IAppender
    {
        void Init();
        void Append(LogEntry entry);
    }

    public interface IFormatter
    {
        string Format(LogEntry entry);
    }

    public interface ILogger
    {
        ILogger CreateChild(string childTag);

        void Trace(string format, params object[] args);
        void Debug(string format, params object[] args);
        void Info(string format, params object[] args);
        void Warn(string format, params object[] args);
        void Error(string format, params object[] args);
        void Fatal(string format, params object[] args);

        void TraceException(Exception ex, string format, params object[] args);
        void DebugException(Exception ex, string format, params object[] args);
        void InfoException(Exception ex, string format, params object[] args);
        void WarnException(Exception ex, string format, params object[] args);
        void ErrorException(Exception ex, string format, params object[] args);
        void FatalException(Exception ex, string format, params object[] args);
    }

    public class LogManager
    {
        public const string Version = "1.00";

        readonly List<IAppender> Appenders = new List<IAppender>();
        readonly DateTime StartTime = DateTime.UtcNow;
        public readonly IAppender[] DefaultAppenders;
        public LogLevel Level{ get; set; }
        /// <summary>
        /// Measured in UTC so clock zone changes do not make the elapsed time jump.
        /// </summary>
        public long MillisSinceStart { get { return (long)(DateTime.UtcNow - StartTime).TotalMilliseconds; } }

        public LogManager()
        {
            Level = LogLevel.Trace;
            LogTag = "App";
            // Taken while the list is still empty, so this array is always empty and never tracks
            // later appenders.
            DefaultAppenders = Appenders.ToArray();
        }

        /// <summary>
        /// Set the application tag used by all loggers when the global tag is enabled.
        /// </summary>
        /// <value>The log tag.</value>
        public string LogTag { get; set; }

        /// <summary>
        /// Specify is everythings logged by the application should use the application tag.
        /// 
        /// Usefull if your app has thousands of classes and many tags, where filtering the logs become diffcult
        /// until it's a tricky task...especially under Android with logcat.
        /// 
        /// Removing the tag is useful for two functionalities :
        /// - you can use the tag as a category, and then use advenced filters for logcat ; ie adb logcat -s tag_name:i
        /// - this reduce the size of each log by 20-30 bytes.
        /// </summary>
        /// <value><c>true</c> if use global tag; otherwise, <c>false</c>.</value>
        public bool UseGlobalTag { get; set; }

        public static LogManager Instance { get { return _instance; } }

        /// <summary>
        /// Replaces everything: existing appenders are disposed first, and a null list leaves none.
        /// </summary>
        public void SetConfiguration(LogLevel minLevel, params IAppender[] appenders)
        {
            Level = minLevel;
            ClearAppenders();

            if (appenders != null)
                AddAppender(appenders);
        }

        /// <summary>
        /// Each appender is initialised right as it is added; a duplicate is added and initialised
        /// again and will receive every entry twice.
        /// </summary>
        public void AddAppender(params IAppender[] appenders)
        {
            foreach (var appender in appenders)
            {
                Appenders.Add(appender);
                appender.Init();
            }
        }

        /// <summary>
        /// The kept list is copied first because the removal query is lazy and would see nothing
        /// once the list is cleared.
        /// </summary>
        public void RemoveAppendersOfType<T>() where T : IAppender
        {
            var toKeep = Appenders.Where(g => !(g is T)).ToList();
            var toRemove = Appenders.Where(g => g is T);
            DisposeAppenders(toRemove);
            Appenders.Clear();
            Appenders.AddRange(toKeep);
        }

        public void ClearAppenders()
        {
            DisposeAppenders(Appenders);
            Appenders.Clear();
        }

        void DisposeAppenders(IEnumerable<IAppender> appenders)
        {
            // Only appenders that implement IDisposable are disposed; the rest are just dropped.
            DisposeAppenders(from t in appenders where t is IDisposable select (IDisposable)t);
        }

        void DisposeAppenders(IEnumerable<IDisposable> disposables)
        {
            foreach (var disposable in disposables)
                disposable.Dispose();
        }

        internal void AppendMessage(LogEntry entry)
        {
            // Appenders run in the order they were added, synchronously on the caller's thread; an
            // exception from one stops the rest.
            foreach (var appender in Appenders)
                appender.Append(entry);
        }

        /// <summary>
        /// The member name is captured but not used; the tag is the caller's runtime type, so a
        /// subclass logs under its own name.
        /// </summary>
        public static ILogger GetCurrentClassLogger(object caller, [CallerMemberName] string memberName = "")
        {
            return new Logger (Instance, caller.GetType ().FullName);
        }

        public static ILogger GetCurrentClassLogger(Type callerType, [CallerMemberName] string memberName = "")
        {
            return new Logger (Instance, callerType.FullName);
        }

        public static ILogger GetCurrentClassLogger<T>([CallerMemberName] string memberName = "")
        {
            return GetCurrentClassLogger(typeof(T), memberName);
        }

        /// <summary>
        /// Created with the class, so Instance is never null.
        /// </summary>
        static readonly LogManager _instance = new LogManager();
    }
}
