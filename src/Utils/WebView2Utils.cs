/*
 * Decides whether a usable WebView2 runtime is installed by reading the runtime's EdgeUpdate
 * registry entries. Four keys are tried in a fixed order, machine-wide and per-user, under both
 * the WOW6432Node and the plain software paths. The first key with a version, an install location
 * and an msedgewebview2.exe file beneath that location wins. A version whose major number is 100
 * or lower counts as not installed, and the outcome is logged and reported through FinderUtils
 * before it is returned.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using BelsaRen.Finder;

namespace BelsaRen.Utils
{
    /// <summary>
    /// 用于在安装前检查系统环境中是否有足够的组件支持客户端运行
    /// </summary>
    public static class WebView2Utils
    {
        private const string REGISTRY_KEY_HKLM_X64_WEBVIEW2 = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
        private const string REGISTRY_KEY_HKCU_X64_WEBVIEW2 = @"HKEY_CURRENT_USER\Software\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
        private const string REGISTRY_KEY_HKLM_X86_WEBVIEW2 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
        private const string REGISTRY_KEY_HKCU_X86_WEBVIEW2 = @"HKEY_CURRENT_USER\Software\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";

        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(OSInfoUtils));

        /// <summary>
        /// 检查系统环境中是否可用的WebView2
        /// </summary>
        /// <returns>是否可用</returns>
        public static bool IsWebView2Available()
        {
            try
            {
                var webview2VersionStr = GetWebView2VersionString();
                // A malformed version string makes the Version constructor throw, which lands in
                // the catch below and returns false without reporting. For example, "99.0.1150.38"
                // has major 99 and is cleared, while "110.0.1587.40" passes.
                if (!string.IsNullOrEmpty(webview2VersionStr) && new Version(webview2VersionStr).Major <= 100)
                {
                    webview2VersionStr = string.Empty;
                }

                Logger.Info("Current system WebView2 version is [" + webview2VersionStr + "]");

                // The reported string is empty both when no runtime was found and when the one
                // found was too old.
                FinderUtils.SendWebView2VersionEventAsync(webview2VersionStr);

                return !string.IsNullOrEmpty(webview2VersionStr);
            }
            catch (Exception ex)
            {
                Logger.Warn("Failed to check WebView2 installation status.", ex);
            }

            return false;
        }

        private static string GetWebView2VersionString()
        {
            try
            {
                // The first non-empty result ends the search, so a machine-wide entry takes
                // precedence over a per-user one of the same layout.
                var version = GetWebView2VersionStringFromRegistry(REGISTRY_KEY_HKLM_X64_WEBVIEW2);

                if (!string.IsNullOrEmpty(version))
                {
                    return version;
                }

                version = GetWebView2VersionStringFromRegistry(REGISTRY_KEY_HKCU_X64_WEBVIEW2);

                if (!string.IsNullOrEmpty(version))
                {
                    return version;
                }

                version = GetWebView2VersionStringFromRegistry(REGISTRY_KEY_HKLM_X86_WEBVIEW2);

                if (!string.IsNullOrEmpty(version))
                {
                    return version;
                }

                version = GetWebView2VersionStringFromRegistry(REGISTRY_KEY_HKCU_X86_WEBVIEW2);

                if (!string.IsNullOrEmpty(version))
                {
                    return version;
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("GetWebView2VersionString failed.", ex);
            }

            return string.Empty;
        }

        private static string GetWebView2VersionStringFromRegistry(string registryKey)
        {
            try
            {
                // Registry.GetValue returns the given default, here null, when the value is
                // absent, and null when the key does not exist, so both cases end the check.
                var version = Registry.GetValue(registryKey, "pv", default);

                if (version == null)
                {
                    return string.Empty;
                }

                var location = Registry.GetValue(registryKey, "location", default);

                if (location == null)
                {
                    return string.Empty;
                }

                // The version is accepted only if the executable is present somewhere below
                // location. A missing or unreadable folder throws and is logged, and this key is
                // left unused.
                if (Directory
                    .EnumerateFiles(location.ToString(), "*msedgewebview2.exe",
                        SearchOption.AllDirectories)
                    .Any())
                {
                    return version.ToString();
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("Check if WebView2 process file exist failed.", ex);
            }

            return string.Empty;
        }
    }
}
