/*
 * Reads and writes two per-user string values, the install channel and a unique user id, under one
 * fixed HKEY_CURRENT_USER key, and reads an install path from an HKEY_LOCAL_MACHINE key. Every
 * method logs and swallows registry errors: the getters fall back to an empty string or a Program
 * Files default, SetInstallChannel only logs, and SetUserUniqueId reports success as a bool.
 */
using System;
using System.IO;
using Microsoft.Win32;
using log4net;

namespace BelsaRen.Utils
{
    public static class RegistryUtils
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RegistryUtils));

        private const string REGISTRY_KEY_HKLM_SOFTWARE_MIDATOR = @"HKEY_LOCAL_MACHINE\SOFTWARE\Midator";
        private const string REGISTRY_KEY_HKCU_SOFTWARE_RENLENIA_AI_WRITER = @"HKEY_CURRENT_USER\Software\RenleniaAiWriter";
        private const string REGISTRY_NAME_CHANNEL = @"InstallChannel";
        private const string REGISTRY_NAME_USER_UNIQUE_ID = @"UserUniqueId";

        /// <summary>
        /// 设置用户安装渠道
        /// </summary>
        /// <param name="channel"></param>
        public static void SetInstallChannel(string channel)
        {
            try
            {
                // Registry.SetValue creates the key if it does not exist yet; a failure, such as a
                // null channel, is only logged and not reported to the caller.
                Registry.SetValue(REGISTRY_KEY_HKCU_SOFTWARE_RENLENIA_AI_WRITER, REGISTRY_NAME_CHANNEL, channel);
            }
            catch (Exception e)
            {
                Log.Error($@"Failed to set {REGISTRY_KEY_HKCU_SOFTWARE_RENLENIA_AI_WRITER} value from registry {REGISTRY_NAME_CHANNEL}", e);
            }
        }

        /// <summary>
        /// 获取用户安装渠道
        /// </summary>
        /// <returns></returns>
        public static string GetInstallChannel()
        {
            try
            {
                // Registry.GetValue returns null when the key itself is missing and the supplied
                // default (string.Empty) when only the value name is missing, so both cases end as
                // an empty string.
                var value = Registry.GetValue(REGISTRY_KEY_HKCU_SOFTWARE_RENLENIA_AI_WRITER, REGISTRY_NAME_CHANNEL, string.Empty);
                if (value != null)
                {
                    return value.ToString();
                }
            }
            catch (Exception e)
            {
                Log.Error($"Failed to get {REGISTRY_KEY_HKCU_SOFTWARE_RENLENIA_AI_WRITER} value from registry {REGISTRY_NAME_CHANNEL}", e);
            }

            return string.Empty;
        }

        /// <summary>
        /// 获取用户唯一ID
        /// </summary>
        /// <returns></returns>
        public static string GetUserUniqueId()
        {
            try
            {
                var value = Registry.GetValue(REGISTRY_KEY_HKCU_SOFTWARE_RENLENIA_AI_WRITER, REGISTRY_NAME_USER_UNIQUE_ID, string.Empty);
                if (value != null)
                {
                    return value.ToString();
                }
            }
            catch (Exception e)
            {
                Log.Error($"Failed to get {REGISTRY_KEY_HKCU_SOFTWARE_RENLENIA_AI_WRITER} value from registry {REGISTRY_NAME_USER_UNIQUE_ID}", e);
            }

            return string.Empty;
        }

        /// <summary>
        /// 设置用户唯一ID
        /// </summary>
        /// <returns></returns>
        public static bool SetUserUniqueId(string id)
        {
            try
            {
                // Unlike SetInstallChannel, this method reports a failed write to the caller
                // through the false return instead of only logging it.
                Registry.SetValue(REGISTRY_KEY_HKCU_SOFTWARE_RENLENIA_AI_WRITER, REGISTRY_NAME_USER_UNIQUE_ID, id);
                return true; 
            }
            catch (Exception e)
            {
                Log.Error($@"Failed to set {REGISTRY_KEY_HKCU_SOFTWARE_RENLENIA_AI_WRITER} value from registry {REGISTRY_NAME_USER_UNIQUE_ID}", e);
            }
            return false;
        }

        /// <summary>
        /// 获取默认安装路径
        /// </summary>
        public static string GetDefaultInstallationPath()
        {
            try
            {
                // An empty or missing Path value is treated the same as a lookup failure and falls
                // through to the default below.
                var value = Registry.GetValue(REGISTRY_KEY_HKLM_SOFTWARE_MIDATOR, "Path", string.Empty)?.ToString();
                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }
            }
            catch (Exception e)
            {
                Log.Warn("Failed to get installation path from registry " + REGISTRY_KEY_HKLM_SOFTWARE_MIDATOR, e);
            }

            // The fallback is a fixed folder name joined to the Program Files folder that the
            // environment reports for this process.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "RenleniaAiWriter");
        }
    }
}
