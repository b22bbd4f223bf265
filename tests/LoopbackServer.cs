using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

// The Finder endpoint is reached through the process-wide WebRequest.DefaultWebProxy, so the tests
// run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelsaRen.Tests
{
    /// <summary>
    /// An HTTP server of the tests on a free loopback port, which records each request. Its first
    /// answers take the given status codes, every later one is 200 with the given body.
    /// </summary>
    sealed class LoopbackServer : IDisposable
    {
        public class Request
        {
            public string Method;
            public Uri Url;
            public NameValueCollection Headers;
            public string Body;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly BlockingCollection<Request> _requests = new BlockingCollection<Request>();
        private readonly ConcurrentQueue<int> _firstStatusCodes;
        private readonly string _okBody;
        private bool _isProxy;
        private IWebProxy _previousProxy;

        public int Port { get; }

        public LoopbackServer(string okBody, params int[] firstStatusCodes)
        {
            _okBody = okBody;
            _firstStatusCodes = new ConcurrentQueue<int>(firstStatusCodes);

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // The + host accepts a proxied request, whose Host is the real server's.
            _listener.Prefixes.Add($"http://+:{Port}/");
            _listener.Start();
            Task.Run(Serve);
        }

        /// <summary>
        /// Plays the Finder server: FinderSender's fixed endpoint is reached through this server as
        /// the default proxy, so no event leaves the machine.
        /// </summary>
        public static LoopbackServer AsFinder(params int[] firstStatusCodes)
        {
            var server = new LoopbackServer("{\"message\":\"success\"}", firstStatusCodes);
            server._isProxy = true;
            server._previousProxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", server.Port);
            return server;
        }

        public Request Next()
        {
            Assert.True(_requests.TryTake(out var request, TimeSpan.FromSeconds(30)), "No request reached the server.");
            return request;
        }

        /// <summary>
        /// The next Finder message that carries the event, as JSON.
        /// </summary>
        public JObject NextFinderMessage(string eventName)
        {
            while (true)
            {
                var message = JObject.Parse(Next().Body);
                if ((string)message["events"][0]["event"] == eventName)
                {
                    return message;
                }
            }
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                var input = context.Request.InputStream;
                if (context.Request.Headers["Content-Encoding"] == "gzip")
                {
                    input = new GZipStream(input, CompressionMode.Decompress);
                }
                using (var reader = new StreamReader(input))
                {
                    _requests.Add(new Request
                    {
                        Method = context.Request.HttpMethod,
                        Url = context.Request.Url,
                        Headers = context.Request.Headers,
                        Body = reader.ReadToEnd()
                    });
                }

                var tooEarly = _firstStatusCodes.TryDequeue(out var statusCode);
                context.Response.StatusCode = tooEarly ? statusCode : 200;
                var body = Encoding.UTF8.GetBytes(tooEarly ? string.Empty : _okBody);
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            if (_isProxy)
            {
                WebRequest.DefaultWebProxy = _previousProxy;
            }
            _listener.Close();
        }
    }
}
