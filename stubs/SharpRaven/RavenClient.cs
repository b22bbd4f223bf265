// Stand-in for the SharpRaven client, which no registry here serves: it hands each event on to the
// Sentry package.
using System;
using Sentry;

namespace SharpRaven
{
    public class RavenClient
    {
        private static readonly TimeSpan FlushTimeout = TimeSpan.FromSeconds(3);

        private readonly SentryClient _client;

        public RavenClient(string dsn)
        {
            _client = new SentryClient(new SentryOptions { Dsn = dsn });
        }

        /// <summary>
        /// Sends the event at level Error and returns its id; like the client it stands in for, it
        /// never throws, and returns null when the event could not be sent.
        /// </summary>
        public string Capture(Data.SentryEvent @event)
        {
            try
            {
                var id = _client.CaptureMessage(@event.Message, SentryLevel.Error);
                _client.Flush(FlushTimeout);
                return id.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
