/*
 * Zips a folder holding one log file and unzips the archive elsewhere. The test expects the file
 * back, with its text intact, under a folder named like the zipped one.
 */
using System.IO;
using BelsaRen.Utils;
using Xunit;

namespace BelsaRen.Tests
{
    public class SevenZipUtilsTests
    {
        [Fact]
        public void ZippedFolderUnzipsUnderItsName()
        {
            var root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var logsDir = Path.Combine(root, "Logs");
            Directory.CreateDirectory(logsDir);
            File.WriteAllText(Path.Combine(logsDir, "installer.log"), "Online installer started");
            var archive = Path.Combine(root, "logs.7z");
            var target = Path.Combine(root, "extracted");

            SevenZipUtils.Zip(logsDir, archive, true);
            SevenZipUtils.Unzip(archive, target);

            Assert.Equal("Online installer started", File.ReadAllText(Path.Combine(target, "Logs", "installer.log")));
            // Runs only when every assert passes; a failed assert leaves the temporary folder
            // behind.
            Directory.Delete(root, true);
        }
    }
}
