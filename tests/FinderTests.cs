/*
 * Checks what FinderUtils posts, using a loopback server set as the default proxy. One test traces
 * an install-success event into the posted JSON: method, path, app key header, event name, both
 * durations, the three-part assembly version and the registry user id. The other test answers the
 * first post with 429 and expects the same events to arrive again.
 */
using BelsaRen.Finder;
using BelsaRen.Utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BelsaRen.Tests
{
    public class FinderTests
    {
        [Fact]
        public void InstallSuccessEventIsPostedToFinder()
        {
            using (var finder = LoopbackServer.AsFinder())
            {
                FinderUtils.SendInstallSuccessEventAsync(12.5, 3.25);

                var request = finder.Next();
                Assert.Equal("POST", request.Method);
                Assert.Equal("/v2/event/json", request.Url.AbsolutePath);
                Assert.False(string.IsNullOrEmpty(request.Headers["X-MCS-AppKey"]));

                var message = JObject.Parse(request.Body);
                Assert.Equal("installer_install_success", (string)message["events"][0]["event"]);
                var parameters = JObject.Parse((string)message["events"][0]["params"]);
                Assert.Equal(12.5, (double)parameters["download_duration"]);
                Assert.Equal(3.25, (double)parameters["install_duration"]);
                Assert.Equal(typeof(FinderSender).Assembly.GetName().Version.ToString(3), (string)message["header"]["app_version"]);

                var userId = RegistryUtils.GetUserUniqueId();
                Assert.False(string.IsNullOrEmpty(userId));
                Assert.Equal(userId, (string)message["user"]["user_unique_id"]);
            }
        }

        [Fact]
        public void TooManyRequestsAnswerSendsTheSameEventAgain()
        {
            using (var finder = LoopbackServer.AsFinder(429))
            {
                FinderUtils.SendDownloadFailedEventAsync("network");

                // The server answers the first post with 429 and later posts with 200. Posts whose
                // first event has another name are skipped, so the two messages taken here should
                // carry identical events.
                var first = finder.NextFinderMessage("installer_download_failed");
                var second = finder.NextFinderMessage("installer_download_failed");
                Assert.True(JToken.DeepEquals(first["events"], second["events"]));
            }
        }
    }
}
