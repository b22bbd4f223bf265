/*
 * Builds analytics events for install progress and hands them to FinderSender. Each public method
 * names one event and packs its durations or reason into an anonymous object. SendEventAsync
 * serializes that object into the event's Params string and stamps the event with the local
 * Unix-millisecond time.
 */
using System;
using System.Threading;
using Newtonsoft.Json;
using BelsaRen.Finder;

namespace BelsaRen.Utils
{
    /// <summary>
    /// The installer's analytics events. Each is sent on a pool thread, so no caller waits on the
    /// network.
    /// </summary>
    public static class FinderUtils
    {
        public static void SendWebView2VersionEventAsync(string version)
        {
            SendEventAsync("installer_webview2_version", new { version });
        }

        public static void SendDownloadFailedEventAsync(string reason)
        {
            SendEventAsync("installer_download_failed", new { reason });
        }

        public static void SendInstallSuccessEventAsync(double downloadSeconds, double installSeconds)
        {
            // The anonymous member names become the JSON keys: 12.5 and 3.25 give
            // {"download_duration":12.5,"install_duration":3.25}.
            SendEventAsync("installer_install_success", new { download_duration = downloadSeconds, install_duration = installSeconds });
        }

        public static void SendInstallFailEventAsync(double downloadSeconds, double installSeconds, string reason)
        {
            SendEventAsync("installer_install_fail", new { download_duration = downloadSeconds, install_duration = installSeconds, reason });
        }

        public static void SendInstallCancelEventAsync(double downloadSeconds, double installSeconds)
        {
            SendEventAsync("installer_install_cancel", new { download_duration = downloadSeconds, install_duration = installSeconds });
        }

        private static void SendEventAsync(string eventName, object parameters)
        {
            // The event is built on the caller's thread, so its timestamp is the time of the call
            // rather than the time it is sent.
            var finderEvent = new FinderEvent
            {
                EventName = eventName,
                Params = JsonConvert.SerializeObject(parameters),
                LocalTimeMs = DateTimeOffset.Now.ToUnixTimeMilliseconds()
            };

            // The caller gets no result or error back; whatever FinderSender does happens on the
            // pool thread.
            ThreadPool.QueueUserWorkItem(_ => FinderSender.SendEvent(finderEvent));
        }
    }
}
