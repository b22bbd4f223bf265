// Stand-in for 7-Zip's Windows console (7za.exe), which no registry here serves: it runs Debian's
// 7za (package p7zip-full) with the same arguments and exits with its exit code.
using System.Diagnostics;
using System.Linq;

namespace SevenZa
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Each argument is quoted again, so a path with spaces stays one argument.
            var arguments = string.Join(" ", args.Select(a => "\"" + a.Replace("\"", "\\\"") + "\""));

            using (var process = Process.Start(new ProcessStartInfo("7za", arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
