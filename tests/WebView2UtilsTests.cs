/*
 * Registers a fake WebView2 runtime under the current user's EdgeUpdate client key, with a
 * matching executable in a temporary folder. It then checks IsWebView2Available in three states: a
 * new version with its executable, version 100, and the new version with the executable removed.
 * Each check also posts a version event through the loopback Finder proxy, and those events are
 * compared at the end.
 */
using System.IO;
using System.Linq;
using BelsaRen.Utils;
using Microsoft.Win32;
using Xunit;

namespace BelsaRen.Tests
{
    public class WebView2UtilsTests
    {
        private const string ClientKey = @"Software\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";

        [Fact]
        public void RuntimeCountsOnlyAboveVersion100WithItsExecutable()
        {
            var location = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var exe = Path.Combine(location, "120.0.2210.91", "msedgewebview2.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(exe));
            File.WriteAllText(exe, string.Empty);

            using (var finder = LoopbackServer.AsFinder())
            using (var key = Registry.CurrentUser.CreateSubKey(ClientKey))
            {
                try
                {
                    key.SetValue("location", location);
                    key.SetValue("pv", "120.0.2210.91");
                    Assert.True(WebView2Utils.IsWebView2Available());

                    // Version 100.0.1185.36 is refused, so a runtime must be above 100, not merely
                    // at it.
                    key.SetValue("pv", "100.0.1185.36");
                    Assert.False(WebView2Utils.IsWebView2Available());

                    key.SetValue("pv", "120.0.2210.91");
                    // The version is the same, but location\120.0.2210.91\msedgewebview2.exe is
                    // gone, so the runtime must count as absent.
                    File.Delete(exe);
                    Assert.False(WebView2Utils.IsWebView2Available());

                    // Each check reports its version, and an absent or too old runtime as empty.
                    var versions = Enumerable.Range(0, 3)
                        .Select(_ => finder.NextFinderMessage("installer_webview2_version"))
                        .Select(m => (string)Newtonsoft.Json.Linq.JObject.Parse((string)m["events"][0]["params"])["version"])
                        .OrderBy(v => v);
                    // The three events are sorted before comparing, since they come from pool
                    // threads in any order. The empty versions sort first.
                    Assert.Equal(new[] { "", "", "120.0.2210.91" }, versions);
                }
                finally
                {
                    // Passing false means no exception is thrown if the key is already gone.
                    Registry.CurrentUser.DeleteSubKeyTree(ClientKey, false);
                    Directory.Delete(location, true);
                }
            }
        }
    }
}
