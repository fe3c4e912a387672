/*
 * Checks the logging pipeline end to end: levels, line format, child and global tags, file
 * roll-over, appender removal and console output. Each test configures the process-wide LogManager
 * and writes through a class logger into either a temp-folder log file or a captured console. It
 * then compares the text after Plain has dropped the changing milliseconds column. Dispose resets
 * the shared appenders and global tag so no test sees another's setup.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;
using Zenberex.Mobile.Logging;
using Zenberex.Mobile.Logging.Appenders;

// LogManager.Instance, DatabaseManager.Instance and the console are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zenberex.Mobile.Tests
{
    public class LoggingTests : IDisposable
    {
        /// <summary>
        /// The folder is only named here; a test that never writes a file never creates it, hence
        /// the existence check in Dispose.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly FileInfo file;
        readonly string tag;

        public LoggingTests()
        {
            file = new FileInfo(Path.Combine(folder, "app.log"));
            // The class logger's category is the full type name, so expected lines start with this
            // tag.
            tag = GetType().FullName;
        }

        public void Dispose()
        {
            LogManager.Instance.ClearAppenders();
            LogManager.Instance.UseGlobalTag = false;
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        /// <summary>
        /// Drops the milliseconds column, the one part of a line that changes from run to run.
        /// </summary>
        internal static string Plain(string text)
        {
            return Regex.Replace(text, @"\[\d+\] ", "");
        }

        internal static string CaptureConsole(Action action)
        {
            var stdout = Console.Out;
            var console = new StringWriter();
            Console.SetOut(console);
            try {
                action();
            } finally {
                // Restoring in finally keeps the console redirected no longer than the action,
                // even when an assertion inside it throws.
                Console.SetOut(stdout);
            }
            return console.ToString();
        }

        string LogToFile(LogLevel level, Action<ILogger> log)
        {
            LogManager.Instance.SetConfiguration(level, new FileAppender(file));
            log(LogManager.GetCurrentClassLogger(this));
            // The appenders are cleared before the file is read, the same order every file test
            // here keeps.
            LogManager.Instance.ClearAppenders();
            return Plain(File.ReadAllText(file.FullName));
        }

        [Fact]
        public void ClassLoggerWritesWhatItsLevelLetsThrough()
        {
            var text = LogToFile(LogLevel.Warn, log => {
                log.Info("hidden");
                log.Warn("warn {0} of {1}", 1, "two");
                log.ErrorException(new InvalidOperationException("boom"), "failed");
                log.CreateChild("Net").Fatal("down");
            });

            // Warn drops the Info line. Levels are padded to five letters, an exception adds an
            // "Exception: message" line and a blank one, and a child logger appends ".Net" to the
            // category.
            Assert.Equal($"[{tag}] [Warn ] warn 1 of two\n[{tag}] [Error] failed\nException: boom\n\n[{tag}.Net] [Fatal] down\n", text);
        }

        [Fact]
        public void LevelNoneLetsNothingThrough()
        {
            // ReadAllText throws on a missing file, so this also expects the appender to create
            // the file though nothing is written.
            Assert.Equal("", LogToFile(LogLevel.None, log => log.Fatal("hidden")));
        }

        [Fact]
        public void GlobalTagLeadsAndKeepsTheCategory()
        {
            LogManager.Instance.UseGlobalTag = true;
            LogManager.Instance.LogTag = "App";

            Assert.Equal($"[App] [{tag}] [Info ] text\n", LogToFile(LogLevel.Trace, log => log.Info("text")));
        }

        [Fact]
        public void ParallelEntriesReachTheFileWhole()
        {
            var text = LogToFile(LogLevel.Trace, log => Parallel.For(0, 10000, i => log.Info("line {0}", i)));

            var expected = Enumerable.Range(0, 10000).Select(i => $"[{tag}] [Info ] line {i}");
            // Both sides are sorted, so interleaving between threads is allowed, but every one of
            // the 10000 lines must be present and unbroken.
            Assert.Equal(expected.OrderBy(l => l), text.Split('\n', StringSplitOptions.RemoveEmptyEntries).OrderBy(l => l));
        }

        [Fact]
        public void FileAppenderOverwritesOrRollsOverOnInit()
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(file.FullName, "old\n");
            LogManager.Instance.SetConfiguration(LogLevel.Trace, new FileAppender(file) { Overwrite = true });
            LogManager.GetCurrentClassLogger(this).Info("new");
            // Without Overwrite, and under MaxSize, the file keeps its contents: the single line,
            // some fifty bytes, is well under 1000.
            LogManager.Instance.SetConfiguration(LogLevel.Trace, new FileAppender(file) { MaxSize = 1000 });
            LogManager.Instance.ClearAppenders();
            Assert.Equal($"[{tag}] [Info ] new\n", Plain(File.ReadAllText(file.FullName)));

            // Opening with MaxSize 10 finds the file already larger, so it is moved to app.log.1
            // and a fresh app.log begins.
            LogManager.Instance.SetConfiguration(LogLevel.Trace, new FileAppender(file) { MaxSize = 10 });
            LogManager.Instance.ClearAppenders();

            Assert.Equal($"[{tag}] [Info ] new\n", Plain(File.ReadAllText(file.FullName + ".1")));
            Assert.DoesNotContain("new", File.ReadAllText(file.FullName));
        }

        [Fact]
        public void RemovedAppendersAreClosedAndGetNoMoreEntries()
        {
            var printed = CaptureConsole(() => {
                LogManager.Instance.SetConfiguration(LogLevel.Trace);
                LogManager.Instance.AddAppender(new FileAppender(file), new DebugConsoleAppender());
                var log = LogManager.GetCurrentClassLogger(this);
                log.Info("both");
                Assert.Contains("both", File.ReadAllText(file.FullName));
                // Removing by type drops only the file appender; the console appender keeps
                // receiving.
                LogManager.Instance.RemoveAppendersOfType<FileAppender>();
                log.Info("console");
                LogManager.Instance.ClearAppenders();
                log.Info("nobody");
            });

            Assert.DoesNotContain("console", File.ReadAllText(file.FullName));
            Assert.Contains("] console", printed);
            Assert.DoesNotContain("nobody", printed);
        }

        [Fact]
        public void DebugConsoleAppenderPrintsTheFormattedLine()
        {
            var printed = CaptureConsole(() => {
                LogManager.Instance.SetConfiguration(LogLevel.Trace, new DebugConsoleAppender());
                LogManager.GetCurrentClassLogger(this).Debug("hello {0}", "world");
            });

            Assert.Equal($"[{tag}] [Debug] hello world\n", Plain(printed));
        }
    }
}
