// Stand-in for the SharpRaven client's event, which no registry here serves.
namespace SharpRaven.Data
{
    public class SentryEvent
    {
        public SentryEvent(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
