using log4net.Appender;
using log4net.Core;
using SharpRaven;
using SharpRaven.Data;

namespace BelsaRen.Common
{
    /// <summary>
    /// Sends each logging event that passes the threshold to Sentry, as its rendered message with
    /// the exception's text when there is one.
    /// </summary>
    public class SentryAppender : AppenderSkeleton
    {
        private RavenClient _ravenClient;

        public string DSN { get; set; }

        public override void ActivateOptions()
        {
            base.ActivateOptions();
            _ravenClient = new RavenClient(DSN);
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            var message = loggingEvent.RenderedMessage;
            var exceptionText = loggingEvent.GetExceptionString();
            if (!string.IsNullOrEmpty(exceptionText))
            {
                message += System.Environment.NewLine + exceptionText;
            }

            _ravenClient.Capture(new SentryEvent(message));
        }
    }
}
