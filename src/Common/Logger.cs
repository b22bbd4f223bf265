/*
 * Sets up log4net for the process: ConfigureFileAppender attaches a UTF-8 file appender and a
 * Sentry appender to the root logger. The file keeps Info and above, and only Error and above
 * reach Sentry.
 */
using System.IO;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace BelsaRen.Common
{
    class Logger
    {
        public static void ConfigureFileAppender(string logFile, string dsn)
        {
            var fileAppender = GetFileAppender(logFile);

            var sentryAppender = GetSentryAppender(dsn);


            // The root level is set after the appenders are attached, and events below Info are
            // dropped before either threshold is checked.
            BasicConfigurator.Configure(new IAppender[] { fileAppender, sentryAppender });

            ((Hierarchy)LogManager.GetRepository()).Root.Level = log4net.Core.Level.Info;
        }

        private static IAppender GetFileAppender(string logFile)
        {
            var fileAppenderLayout = new PatternLayout("%date %-5level %logger - %message%newline")
            {
                Header = "[Header]\n",
                Footer = "[Footer]\n\n"
            };
            // The layout is activated before the appender that uses it, because log4net applies
            // option values only on ActivateOptions.
            fileAppenderLayout.ActivateOptions();
            // Appends to logFile in UTF-8. With MinimalLock the file is opened only while each
            // event is written, so other processes can read it between writes.
            var fileAppender = new FileAppender()
            {
                File = logFile,
                Encoding = Encoding.UTF8,
                Threshold = log4net.Core.Level.Info,
                Layout = fileAppenderLayout,
                AppendToFile = true,
                LockingModel = new FileAppender.MinimalLock()
            };
            fileAppender.ActivateOptions();

            return fileAppender;
        }

        private static IAppender GetSentryAppender(string dsn)
        {
            var sentryAppender = new SentryAppender
            {
                DSN = dsn,
                Threshold = log4net.Core.Level.Error,
                Name = "SentryAppender"
            };
            sentryAppender.ActivateOptions();

            return sentryAppender;
        }
    }
}
