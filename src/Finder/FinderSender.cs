/*
 * Posts single analytics events as JSON to a remote event endpoint. SendEvent builds a message
 * from the event, a device id and a header computed once per process. SendMessage then posts it
 * and maps the HTTP status to success, retry or failure. The device id comes from the SMBIOS UUID
 * through WMI, else from a registry-stored GUID, else a fixed constant, and is cached in a static
 * field after the first lookup. No exception leaves SendEvent; failures end as log entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BelsaRen.Utils;

// ReSharper disable InconsistentNaming
// ReSharper disable MemberCanBePrivate.Global

namespace BelsaRen.Finder
{
    public class FinderSender
    {
        #region Private fields

        private const string RequestUrl = "http://mcs.snssdk.com/v2/event/json";

        private const string Method = "POST";

        private const string ContentType = "application/json";

        private const string AppKeyHeaderName = "X-MCS-AppKey";

        private const string AppKeyHeaderValue = "YOUR_FINDER_APP_KEY";

        private const string UuidCategory = @"Win32_ComputerSystemProduct";

        private const string UuidProperty = @"UUID";

        private const string EmptySmBiosUuid = @"00000000-0000-0000-0000-000000000000";

        private const int MaxRetryCount = 3;

        private const int RetryDelayMilliseconds = 1000;

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(FinderSender));
        
        /// <summary>
        /// Built by GetHeader when the type is initialized. Config.Channel must therefore be set
        /// before the first use of this class, or the header carries the empty default channel for
        /// the rest of the process.
        /// </summary>
        private static readonly FinderHeader _header = GetHeader();
        #endregion
        
        #region Private properties

        /// <summary>
        /// Cache for GetSmBiosUuid. Once it is set, even to the fallback constant, no further
        /// lookup is made.
        /// </summary>
        private static string deviceId;
        
        #endregion

        #region Public methods

        /// <summary>
        /// Blocks the calling thread for the whole exchange, including retry pauses. Traced: four
        /// 429 answers in a row are sent at retryCount 0, 1, 2 and 3, and the last one stops
        /// because 3 &lt; 3 is false. That gives at most four posts and three one-second pauses.
        /// </summary>
        public static void SendEvent(FinderEvent finderEvent, int retryCount = 0)
        {
            var finderMessage = GetFinderMessage(finderEvent);

            try
            {
                // Only a 429 answer causes another attempt, with the same event, after a pause and
                // at most MaxRetryCount times. Transport failures are logged here and not retried.
                if (!SendMessage(finderMessage, out var needRetry))
                {
                    if (needRetry && retryCount < MaxRetryCount)
                    {
                        Thread.Sleep(RetryDelayMilliseconds);
                        SendEvent(finderEvent, retryCount + 1);
                    }
                }
            }
            catch (Exception e)
            {
                // Catches transport errors rethrown by SendMessage, as well as its exceptions for
                // unknown status codes.
                Log.Warn("Failed to send finder message. [" + finderEvent?.EventName + "]", e);
            }
        }

        #endregion

        #region Private methods

        private static bool SendMessage(FinderMessage message, out bool needRetry)
        {
            needRetry = false;

            // WebRequest.Create picks the request type from the URL scheme, and an http URL yields
            // HttpWebRequest, so the throw guards only against a different scheme.
            if (!(WebRequest.Create(RequestUrl) is HttpWebRequest request))
            {
                throw new InvalidOperationException($"WebRequest create from {RequestUrl} is not HttpWebRequest");
            }


            var messageJson = JsonConvert.SerializeObject(message);

            HttpWebResponse response;

            try
            {
                request.Method = Method;
                request.ContentType = ContentType;
                request.Headers.Add(AppKeyHeaderName, AppKeyHeaderValue);

                using (var stream = request.GetRequestStream())
                {
                    using (var sw = new StreamWriter(stream))
                    {
                        sw.Write(messageJson);
                    }
                }


                response = request.GetResponse() as HttpWebResponse;
            }
            catch (WebException ex)
            {
                // Non-success HTTP statuses arrive as a WebException carrying the response, so
                // they are handled like normal answers. Errors without a response, such as a
                // failed name lookup or a timeout, are rethrown to SendEvent.
                if (ex.Response is HttpWebResponse httpWebResponse)
                {
                    response = httpWebResponse;
                }
                else
                {
                    throw;
                }
            }

            if (response == null)
            {
                throw new Exception("Get finder HttpWebResponse failed");
            }

            var responseCode = (int)response.StatusCode;
            if (responseCode != 200)
            {
                // Only a 200 answer's body is read, which closes the response; any other answer is
                // closed here, so its connection is released.
                response.Close();
            }

            // Only 200 can return true, and only when the body says success. 400, 413 and 503
            // return false without retry, 429 returns false with needRetry set, and any other code
            // throws.
            switch (responseCode)
            {
                case 200:
                    Log.Info("Finder request succeed. " + Environment.NewLine + " Request Json : " + messageJson);
                    return GetResponseResult(response);
                case 400:
                    Log.Info("Finder request malformed. " + Environment.NewLine + " Request Json : " + messageJson);
                    break;
                case 413:
                    Log.Info($"Too many finder events {message.Events.Count}");
                    break;
                case 429:
                    needRetry = true;
                    Log.Info("Too many finder requests");
                    break;
                case 503:
                    Log.Info("Finder sever error");
                    break;
                default:
                    throw new Exception($"Unknown finder response code : {responseCode}");
            }

            return false;
        }

        private static bool GetResponseResult(WebResponse response)
        {
            using (var stream = response.GetResponseStream())
            {
                using (var reader = new StreamReader(stream))
                {
                    var responseJson = reader.ReadToEnd();
                    var finderResponse = JsonConvert.DeserializeObject<FinderResponse>(responseJson);

                    // The match ignores case, so "Success" also counts, and a missing Message
                    // gives false.
                    return finderResponse.Message?.Equals("success", StringComparison.OrdinalIgnoreCase) ?? false;
                }
            }
        }

        private static FinderMessage GetFinderMessage(FinderEvent finderEvent)
        {
            // Fields that could not be filled stay at their defaults, and the partly built message
            // is still returned and sent.
            var finderMessage = new FinderMessage();

            try
            {
                finderMessage.User = new FinderUser(GetSmBiosUuid());

                finderMessage.Header = _header;

                finderMessage.Events = new List<FinderEvent> { finderEvent };
            }
            catch (Exception ex)
            {
                Log.Warn("Failed to create finder message.[" + finderEvent.EventName + "]", ex);
            }

            return finderMessage;
        }

        private static FinderHeader GetHeader()
        {
            var customHeaders = new JObject
            {
                new JProperty("bd_channel", Common.Config.Channel),
                new JProperty("location", "mainland")
            };

            return new FinderHeader
            {
                AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(3),
                ClientIp = GetIpAddress(),
                CustomHeaders = customHeaders
            };
        }

        private static string GetIpAddress()
        {
            try
            {
                // Returns the first IPv4 address of the local host's DNS entry and skips IPv6
                // entries. If there is no IPv4 address or the lookup fails, the result is an empty
                // string.
                foreach (var ip in Dns.GetHostEntry(Environment.MachineName).AddressList)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return ip.ToString();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warn("Failed to get ip address", e);
            }

            return string.Empty;
        }

        public static string GetSmBiosUuid()
        {
            try
            {
                if (!string.IsNullOrEmpty(deviceId))
                {
                    return deviceId;
                }
                // Takes the first instance whose UUID property is a non-empty string and skips the
                // others.
                using (var managementClass = new ManagementClass(UuidCategory))
                {
                    foreach (var o in managementClass.GetInstances())
                    {
                        using (var currentObject = o)
                        {
                            if (!(currentObject[UuidProperty] is string uuid))
                            {
                                continue;
                            }

                            if (string.IsNullOrEmpty(uuid))
                            {
                                continue;
                            }

                            return deviceId = uuid;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A WMI failure is logged at Info level and falls through to the registry id.
                Log.Info("Unable to read smBIOS UUID", ex);
            }

            var userUniqueId = GetUserUniqueIdFromRegistry();

            if (!string.IsNullOrEmpty(userUniqueId))
            {
                return deviceId = userUniqueId;
            }

            // Reached only when neither WMI nor the registry gives an id, and the constant is
            // cached like a real id.
            return deviceId = EmptySmBiosUuid;
        }

        public static string GetUserUniqueIdFromRegistry()
        {
            try
            {
                // Reuses the stored id across runs. When none is stored, a new upper-case GUID is
                // generated and written back, so later runs report the same id.
                var userId = RegistryUtils.GetUserUniqueId();

                if (string.IsNullOrEmpty(userId))
                {
                    userId = Guid.NewGuid().ToString().ToUpper();

                    RegistryUtils.SetUserUniqueId(userId);
                }

                return userId;
            }
            catch (Exception ex)
            {
                // Any failure, including one while writing the new id, yields an empty string, so
                // GetSmBiosUuid falls back to its constant.
                Log.Warn("Failed to GetUserUniqueIdFromRegistry", ex);
            }

            return string.Empty;
        }
        #endregion
    }
}
