/*
 * Sends logging both to a temporary file and to a loopback server used as Sentry. It checks that
 * an error with its exception reaches Sentry while an info line does not, and that the file holds
 * both lines.
 */
using System;
using System.IO;
using BelsaRen.Common;
using log4net;
using Xunit;

namespace BelsaRen.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void EveryLineGoesToTheFileAndErrorsToSentry()
        {
            var logFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "installer.log");
            using (var sentry = new LoopbackServer("{}"))
            {
                try
                {
                    Logger.ConfigureFileAppender(logFile, $"http://key@127.0.0.1:{sentry.Port}/5");
                    var log = LogManager.GetLogger(typeof(LoggerTests));

                    log.Info("info line");
                    log.Error("error line", new InvalidOperationException("broken download"));

                    var request = sentry.Next();
                    Assert.Equal("POST", request.Method);
                    Assert.StartsWith("/api/5/", request.Url.AbsolutePath);
                    Assert.Contains("error line", request.Body);
                    Assert.Contains("broken download", request.Body);
                    Assert.DoesNotContain("info line", request.Body);
                }
                finally
                {
                    // Removes the appenders so that later tests do not log here, and closes the
                    // log file so it can be read below.
                    LogManager.ResetConfiguration();
                }
            }

            var text = File.ReadAllText(logFile);
            Assert.Contains("info line", text);
            Assert.Contains("error line", text);
        }
    }
}
