/*
 * Reads the command-line switches into the shared Config, sets auto-update mode when the desktop
 * client started the process, and then sends logging to the installer log file and to Sentry. All
 * of this happens before base.OnStartup raises the Startup event, so anything that handles that
 * event sees Config already filled.
 */
using System;
using System.Windows;
using BelsaRen.Common;
using BelsaRen.Utils;

namespace BelsaRen
{
    public partial class App : Application
    {
        private const string TargetPathSwitch = "/targetpath=";
        private const string ChannelSwitch = "/channel=";

        protected override void OnStartup(StartupEventArgs e)
        {
            // Switches are case-insensitive; TargetPath is read in silent mode only.
            foreach (var arg in e.Args)
            {
                // An unknown argument matches no branch and is ignored. When a switch that takes a
                // value is given twice, the last one wins.
                if (arg.Equals("/silent", StringComparison.OrdinalIgnoreCase))
                {
                    Config.IsSilence = true;
                }
                else if (arg.Equals("/demo", StringComparison.OrdinalIgnoreCase))
                {
                    Config.IsRunInDemo = true;
                }
                else if (arg.StartsWith(TargetPathSwitch, StringComparison.OrdinalIgnoreCase))
                {
                    // Substring keeps the value exactly as typed: /TargetPath=D:\Apps gives
                    // D:\Apps, and a bare /targetpath= gives an empty string.
                    Config.TargetPath = arg.Substring(TargetPathSwitch.Length);
                }
                else if (arg.StartsWith(ChannelSwitch, StringComparison.OrdinalIgnoreCase))
                {
                    Config.Channel = arg.Substring(ChannelSwitch.Length);
                }
            }

            // Started by the desktop client means an update, which starts installing at once.
            Config.IsAutoUpdate = ProcessUtils.IsStartByRenleniaAiWriter();

            Logger.ConfigureFileAppender(Config.InstallerLogFile, Config.SentryDsn);

            base.OnStartup(e);
        }
    }
}
