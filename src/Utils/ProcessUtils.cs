/*
 * Finds the process that launched a given process by asking WMI for its ParentProcessId. It uses
 * that to tell whether the current process was started by one specific client executable. Each
 * method logs its own errors and returns null or false instead of throwing, so callers treat a
 * failure as "parent unknown".
 */
using System;
using System.Diagnostics;
using System.Management;
using log4net;

namespace BelsaRen.Utils
{        
    public static class ProcessUtils
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ProcessUtils));

        /// <summary>
        /// 获取父进程
        /// </summary>
        /// <param name="process"></param>
        /// <returns></returns>
        public static Process GetParentProcess(Process process)
        {
            if (process == null)
            {
                return null;
            }

            try
            {

                // The WMI object path selects the Win32_Process instance by its handle, which is
                // the process id as a string; e.g. id 4242 gives win32_process.handle='4242'.
                const string queryTemplate = "win32_process.handle='{0}'";
                var query = string.Format(queryTemplate, process.Id);
                using (var managementObject = new ManagementObject(query))
                {
                    managementObject.Get();
                    var ppid = Convert.ToInt32(managementObject["ParentProcessId"]);
                    // GetProcessById throws if the parent has already exited, which lands in the
                    // catch below and yields null.
                    return Process.GetProcessById(ppid);
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to get parent process.", e);
                return null;
            }
        }

        /// <summary>
        /// 判断是否由 AI 写作客户端启动，用于区分安装渠道
        /// </summary>
        /// <returns></returns>
        public static bool IsStartByRenleniaAiWriter()
        {
            try
            {
                // GetParentProcess may return null; a using statement accepts null and simply
                // skips disposal, so the null check inside still runs.
                using (var currentProcess = Process.GetCurrentProcess())
                using (var parentProcess = GetParentProcess(currentProcess))
                {
                    if (parentProcess == null || string.IsNullOrEmpty(parentProcess.ProcessName))
                    {
                        return false;
                    }
                    return parentProcess.ProcessName.Equals("RenleniaAiWriter", StringComparison.OrdinalIgnoreCase);
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to check if start by RenleniaAiWriter.", e);
                return false;
            }
        }
    }
}
