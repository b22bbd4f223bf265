/*
 * Wraps the 7-Zip command-line tool to extract and create archives by launching it as a hidden
 * child process and waiting for it to exit. The executable is expected in the application folder;
 * if it is absent, it is first written out from a resource embedded in this assembly. Zip and
 * Unzip build a command string and ProcessSevenZipCommand runs it. Launch failures and fatal exit
 * codes are logged and rethrown, but if the executable is missing and cannot be recreated, the
 * operations return silently.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using log4net;
using BelsaRen.Common;

namespace BelsaRen.Utils
{
    public static class SevenZipUtils
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SevenZipUtils));
        
        private static readonly string SevenZipExePath = Path.Combine(Config.AppDir, "7za.exe");
        private const string AddCommandFormat = "a {0} {1}";
        /// <summary>
        /// x extracts with the folder structure kept, -o sets the output folder with no space
        /// before the path, and -aoa overwrites existing files without prompting.
        /// </summary>
        private const string ExtractCommandFormat = "x {0} -o{1} -aoa";

        /// <summary>
        /// 解压压缩文件
        /// </summary>
        /// <param name="sourceFilePath">压缩包路径</param>
        /// <param name="targetDirectoryPath">解压目标文件夹</param>
        public static void Unzip(string sourceFilePath, string targetDirectoryPath)
        {
            if (!IsExistsSevenZipExeFile()) return;

            ProcessSevenZipCommand(string.Format(ExtractCommandFormat, WrapPath(sourceFilePath), WrapPath(targetDirectoryPath)));
        }

        /// <summary>
        /// 压缩文件/文件夹，将源文件内容（不含外层目录）压入至压缩包根目录
        /// </summary>
        /// <param name="sourcePath">待压缩文件路径/源文件目录路径</param>
        /// <param name="targetPath">压缩包目标路径包含压缩包文件名</param>
        /// <param name="containDirPrefixInArchive">压缩目录是否包含外层目录</param>
        public static void Zip(string sourcePath, string targetPath, bool containDirPrefixInArchive = false)
        {
            if (!containDirPrefixInArchive && Directory.Exists(sourcePath))
            {
                // Adding dir\* puts the folder's contents at the archive root; e.g. C:\data
                // holding a.txt yields an archive containing a.txt rather than data\a.txt.
                sourcePath = sourcePath + "\\*";
            }

            Zip(new[]{ sourcePath }, targetPath);
        }

        private static void Zip(IEnumerable<string> sourcePaths, string targetPath)
        {
            // The a command adds to an existing archive, so any old file at the target is removed
            // first to get an archive that holds only the new content.
            if (File.Exists(targetPath))
            {
                File.Delete(targetPath);
            }

            ProcessSevenZipCommand(string.Format(AddCommandFormat, WrapPath(targetPath), string.Join(" ", sourcePaths.Select(WrapPath))));
        }

        private static void ProcessSevenZipCommand(string command)
        {
            try
            {
                if (!IsExistsSevenZipExeFile()) return;

                var info = new ProcessStartInfo(SevenZipExePath, command)
                {
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true
                };

                using (var process = Process.Start(info))
                {
                    process.WaitForExit();

                    // 7-Zip exits with 1 on a warning, such as a locked file left out, and with 2 or
                    // more on a fatal error.
                    if (process.ExitCode > 1)
                    {
                        throw new Exception("7za.exe exited with code " + process.ExitCode + ".");
                    }
                }

            }
            catch (Exception e)
            {
                log.Warn("Failed to process 7za.exe. Command is " + command + ".", e);
                throw;
            }
        }

        private static bool IsExistsSevenZipExeFile()
        {
            try
            {
                if (File.Exists(SevenZipExePath)) return true;
                
                var directory = Path.GetDirectoryName(SevenZipExePath);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                // Single throws when no resource name, or more than one, contains 7za.exe; the
                // catch below then reports the tool as missing.
                var resourceName = assembly.GetManifestResourceNames().Single(x => x.Contains("7za.exe"));
                
                using (var stream = assembly.GetManifestResourceStream(resourceName))
                using (Stream fileStream = new FileStream(SevenZipExePath, FileMode.Create))
                {
                    stream.CopyTo(fileStream);
                    return File.Exists(SevenZipExePath);
                }

            }
            catch (Exception e)
            {
                log.Warn("Failed to check 7za.exe file exists.", e);
                return false;
            }
        }

        private static string WrapPath(string path)
        {
            // Quotes each path so that a path containing spaces reaches 7-Zip as a single
            // argument.
            return "\"" + path + "\"";
        }

    }
}
