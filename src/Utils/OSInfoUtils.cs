using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using log4net;

namespace BelsaRen.Utils
{
    public static class OSInfoUtils
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(OSInfoUtils));

        private const ushort IMAGE_FILE_MACHINE_ARM64 = 0xAA64;

        /// <summary>
        /// ARM64 also reports true here, so callers check IsArm64Platform first.
        /// </summary>
        public static bool Is64BitOperatingSystem => Environment.Is64BitOperatingSystem;

        /// <summary>
        /// Whether the operating system runs on ARM64, also when this process is emulated.
        /// </summary>
        public static bool IsArm64Platform()
        {
            try
            {
                using (var process = Process.GetCurrentProcess())
                {
                    return IsWow64Process2(process.Handle, out _, out var nativeMachine)
                           && nativeMachine == IMAGE_FILE_MACHINE_ARM64;
                }
            }
            catch (Exception e)
            {
                // IsWow64Process2 exists from Windows 10 1709 on, the first Windows on ARM64.
                Log.Info("Unable to read the native machine type", e);
                return false;
            }
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool IsWow64Process2(IntPtr process, out ushort processMachine, out ushort nativeMachine);
    }
}
