/*
 * Runs the FingerprintPatch program as a separate process against a throwaway install folder and
 * checks the files it leaves and the log it writes, then tests Utility.ExpandPath directly.
 * RunPatch builds a fresh temp root for each run, holding a program copy with its own config and
 * an install folder, and returns both paths. Each test deletes that root itself when its
 * assertions pass.
 */
using System;
using System.IO;
using System.Diagnostics;
using Xunit;

namespace FingerprintPatch.Tests
{
    public class PatchTests
    {
        /// <summary>
        /// Copies the program into a new folder, points its config at an install folder holding
        /// "old" (and, when given, a backup), puts the replacement (when given) beside the program
        /// and runs its apphost.
        /// </summary>
        private static (string program, string install) RunPatch(string existingBackup, string replacement = "new")
        {
            // ExpandPath lowercases the path, so the install folder's name must be lowercase.
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string program = Path.Combine(root, "program");
            string install = Path.Combine(root, "install");
            Directory.CreateDirectory(program);
            Directory.CreateDirectory(install);
            // Every file in the test output folder is copied, so each run has its own apphost,
            // config and log beside it.
            foreach (string file in Directory.GetFiles(AppContext.BaseDirectory))
                File.Copy(file, Path.Combine(program, Path.GetFileName(file)));
            File.WriteAllText(Path.Combine(program, "FingerprintPatch.dll.config"),
                "<configuration><appSettings>" +
                "<add key=\"FilePath\" value=\"" + install + "\" />" +
                "<add key=\"FileName\" value=\"driver.dll\" />" +
                "<add key=\"BackupName\" value=\"driver.bak\" />" +
                "</appSettings></configuration>");
            File.WriteAllText(Path.Combine(install, "driver.dll"), "old");
            // A null argument means no backup file exists before the run.
            if (null != existingBackup)
                File.WriteAllText(Path.Combine(install, "driver.bak"), existingBackup);
            // A null replacement leaves no driver.dll beside the program, which sets up the
            // missing-replacement case.
            if (null != replacement)
                File.WriteAllText(Path.Combine(program, "driver.dll"), replacement);

            using (Process p = Process.Start(Path.Combine(program, "FingerprintPatch")))
            {
                // The assertion fails if the program is still running after 60 seconds.
                Assert.True(p.WaitForExit(60000));
            }
            return (program, install);
        }

        private static string Log(string program)
        {
            string[] logs = Directory.GetFiles(program, "*.log");
            // Exactly one log file must exist, so a run that writes none or several fails here.
            Assert.Single(logs);
            return File.ReadAllText(logs[0]);
        }

        [Fact]
        public void PatchBacksUpInstalledFileAndCopiesNewOne()
        {
            // With no prior backup, the run is expected to move "old" to the backup name and then
            // copy "new" in.
            var (program, install) = RunPatch(null);

            Assert.Equal("new", File.ReadAllText(Path.Combine(install, "driver.dll")));
            Assert.Equal("old", File.ReadAllText(Path.Combine(install, "driver.bak")));
            string log = Log(program);
            Assert.Contains("Move file from: " + Path.Combine(install, "driver.dll"), log);
            Assert.Contains("Copy file from: " + Path.Combine(program, "driver.dll"), log);
            // The parent of the program folder is the temp root, so this removes the whole run. A
            // failed assertion above skips it and leaves the folder behind.
            Directory.Delete(Path.GetDirectoryName(program), true);
        }

        [Fact]
        public void ExistingBackupLeavesInstalledFileAndLogsError()
        {
            // When a backup "older" already exists, the test expects both files unchanged, an
            // error logged and no copy attempted.
            var (program, install) = RunPatch("older");

            Assert.Equal("old", File.ReadAllText(Path.Combine(install, "driver.dll")));
            Assert.Equal("older", File.ReadAllText(Path.Combine(install, "driver.bak")));
            string log = Log(program);
            Assert.Contains("An error is occured, error message is: ", log);
            Assert.DoesNotContain("Copy file from: ", log);
            Directory.Delete(Path.GetDirectoryName(program), true);
        }

        [Fact]
        public void MissingReplacementPutsInstalledFileBack()
        {
            // With no replacement present, the test expects "old" back under its own name and no
            // backup left.
            var (program, install) = RunPatch(null, null);

            Assert.Equal("old", File.ReadAllText(Path.Combine(install, "driver.dll")));
            Assert.False(File.Exists(Path.Combine(install, "driver.bak")));
            Assert.Contains("An error is occured, error message is: ", Log(program));
            Directory.Delete(Path.GetDirectoryName(program), true);
        }

        [Fact]
        public void ExpandPathFollowsItsRules()
        {
            // Null and empty input both give an empty string.
            Assert.Equal(string.Empty, Utility.ExpandPath(null));
            Assert.Equal(string.Empty, Utility.ExpandPath(string.Empty));
            string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            // The expected value is lowercased too, because ExpandPath lowercases its result after
            // expanding %ProgramFiles%.
            Assert.Equal(Path.Combine(programFiles, @"Vendor\App\").ToLower(),
                Utility.ExpandPath(@"%ProgramFiles%\Vendor\App\"));
            // The test expects "Program Files (x86)" to come back as "program files", all
            // lowercase.
            Assert.Equal(@"c:\program files\vendor\", Utility.ExpandPath(@"C:\Program Files (x86)\Vendor\"));
        }
    }
}
