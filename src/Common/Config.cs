/*
 * Central settings for the installer: fixed data and log paths under the user's roaming AppData
 * folder, download links that switch between a demo host and a production host, and mutable run
 * flags that are set at startup. The three link properties read IsRunInDemo on every get, so
 * setting that flag changes which host later reads return.
 */
using System;
using System.IO;

namespace BelsaRen.Common
{
    public static class Config
    {
        public const string SentryDsn = @"https://YOUR_SENTRY_KEY@sentry.example/5";

        public const string WpfClientDownloadLink_Demo = @"https://pkg-cdn-demo.example/static/exe/installer/RenleniaAiWriterWindows_Full.exe";

        public const string WebView2RuntimeDownloadLink_x64_Demo = @"https://pkg-cdn-demo.example/static/exe/installer/WebView2Runtime-x64.7z";

        public const string WebView2RuntimeDownloadLink_x86_Demo = @"https://pkg-cdn-demo.example/static/exe/installer/WebView2Runtime-x86.7z";

        /// <summary>
        /// Resolves to a folder in the current user's roaming AppData. LogsDir and both log file
        /// paths are built from it, so all logs land beneath this folder.
        /// </summary>
        public static readonly string AppDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "BelsaRen-AiWriter"
        );

        public static readonly string LogsDir = Path.Combine(AppDir, "Logs");

        public static string InstallerLogFile = Path.Combine(LogsDir, "installer.log");
        
        public static string InstallErrorLogFile = Path.Combine(LogsDir, "install_error.log");

        /// <summary>
        /// 512 * 1024 = 524,288 bytes, that is 512 KiB.
        /// </summary>
        public static long LogFileUploadSizeLimit = 512 * 1024;

        public static bool IsRunInDemo { get; set; }

        public static bool IsSilence { get; set; }
        
        public static bool IsAutoUpdate { get; set; }
        
        public static string TargetPath { get; set; }
        
        /// <summary>
        /// Starts as an empty string, so readers that embed it get empty text rather than null when
        /// no channel was set. The analytics header in FinderSender is one such reader.
        /// </summary>
        public static string Channel { get; set; } = string.Empty;

        public static string WpfClientDownloadLink
        {
            get
            {
                // Chosen afresh on each read: a demo run gets the _Demo constant, and any other
                // run gets the production link.
                return IsRunInDemo
                    ? WpfClientDownloadLink_Demo
                    : @"https://pkg-cdn.example/static/exe/installer/RenleniaAiWriterWindows_Full.exe";
            }
        }

        public static string WebView2RuntimeDownloadLink_x64
        {
            get
            {
                return IsRunInDemo
                    ? WebView2RuntimeDownloadLink_x64_Demo
                    : @"https://pkg-cdn.example/static/exe/installer/WebView2Runtime-x64.7z";
            }
        }

        public static string WebView2RuntimeDownloadLink_x86
        {
            get
            {
                return IsRunInDemo
                    ? WebView2RuntimeDownloadLink_x86_Demo
                    : @"https://pkg-cdn.example/static/exe/installer/WebView2Runtime-x86.7z";
            }
        }

        public static string[] DigitalSignatureSigners = {
            @"Example Signer Alpha Co.",
            @"Example Signer Beta Co.",
            @"Example Signer Gamma Co.",
            @"Example Signer Delta Co.",
            @"Example Signer Epsilon Inc."
        };
    }
}
