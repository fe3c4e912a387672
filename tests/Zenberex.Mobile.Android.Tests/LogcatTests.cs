/*
 * Checks that the default appenders are just one logcat appender and that each level reaches the
 * stub's Android log at its own priority letter, read back from the captured console.
 */
using System;
using Xunit;
using Zenberex.Mobile.Logging;
using Zenberex.Mobile.Logging.Appenders;

namespace Zenberex.Mobile.Tests
{
    public class LogcatTests : IDisposable
    {
        public void Dispose()
        {
            LogManager.Instance.ClearAppenders();
        }

        [Fact]
        public void DefaultLogcatAppenderWritesEachLevelAtItsPriority()
        {
            var defaults = LogManager.Instance.DefaultAppenders;
            Assert.IsType<AndroidLogcatAppender>(Assert.Single(defaults));

            var printed = LoggingTests.CaptureConsole(() => {
                LogManager.Instance.SetConfiguration(LogLevel.Trace, defaults);
                var log = LogManager.GetCurrentClassLogger<LogcatTests>();
                log.Trace("t");
                log.Debug("d");
                log.Info("i");
                log.Warn("w");
                log.Error("e");
                log.Fatal("f");
            });

            var tag = typeof(LogcatTests).FullName;
            // Fatal shows as A, the letter the stub's Wtf writes. The logcat tag carries the
            // category, so the message starts at the level.
            Assert.Equal(
                $"V/{tag}: [Trace] t\nD/{tag}: [Debug] d\nI/{tag}: [Info ] i\n" +
                $"W/{tag}: [Warn ] w\nE/{tag}: [Error] e\nA/{tag}: [Fatal] f\n",
                LoggingTests.Plain(printed));
        }
    }
}
