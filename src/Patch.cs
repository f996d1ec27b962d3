/*
 * Replaces a library file in an installed program folder with the copy shipped next to this
 * executable, and keeps the original as a backup. Main reads the folder and file names from app
 * settings and expands the folder path. It then renames the existing file to the backup name and
 * copies the new one in. On 64-bit Windows, file-system redirection is turned off first so the
 * real folder is used. Any failure is logged, the backup is renamed back if the rename had already
 * happened, and the exit code is set to 1.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Configuration;

namespace FingerprintPatch
{
    public class Patch
    {
        private string filePath = @"%PROGRAMFILES%\Lenovo Fingerprint Software\";
        private string  fileName = "ATCSSINT.dll";
        private string backupName = @"ATCSSINT#402112.bak";

        [STAThread]
        public static void Main(string[] args) 
        {
            Patch patch = new Patch();
            // ReadConfiguration overwrites the field defaults with app settings, so a missing key
            // leaves its field null rather than falling back to the default; ExpandPath turns a
            // null folder into an empty string.
            patch.ReadConfiguration();

            string expandedFilePath = Utility.ExpandPath(patch.filePath);            
            string sourcePath = Path.Combine(expandedFilePath, patch.fileName);
            string destPath = Path.Combine(expandedFilePath, patch.backupName);
            
            Logger.Instance.LogInformation("Expanded source path is: " + sourcePath);
            Logger.Instance.LogInformation("Expanded destination path is: " + destPath);

            bool is64Bit = Utility.Is64BitOS();            
            IntPtr OldValue = IntPtr.Zero;
            bool moved = false;

            try
            {
                if (is64Bit)
                {
                    Logger.Instance.LogInformation("The OS is 64bit");
                    Utility.Wow64DisableWow64FsRedirection(ref OldValue);
                }
                // Move must succeed before the copy; if the target file is missing or the backup
                // already exists, nothing is replaced; if the copy then fails, the moved file is put
                // back.
                File.Move(sourcePath, destPath);
                moved = true;
                Logger.Instance.LogInformation("Move file from: " + sourcePath + " to: " + destPath);
                // The original file's old path becomes the copy target, and the source switches to
                // the file of the same name in this executable's folder.
                destPath = sourcePath;
                sourcePath = Process.GetCurrentProcess().MainModule.FileName;
                sourcePath = Path.GetDirectoryName(sourcePath);
                sourcePath = Path.Combine(sourcePath, patch.fileName);
                File.Copy(sourcePath, destPath, true);
                Logger.Instance.LogInformation("Copy file from: " + sourcePath + " to: " + destPath);
                if (is64Bit)
                    Utility.Wow64RevertWow64FsRedirection(OldValue);
            }
            catch (Exception e)
            {
                Logger.Instance.LogInformation("An error is occured, error message is: " + e.Message);
                if (moved)
                {
                    // Both paths are rebuilt here because sourcePath and destPath were reassigned
                    // for the copy step.
                    sourcePath = Path.Combine(expandedFilePath, patch.backupName);
                    destPath = Path.Combine(expandedFilePath, patch.fileName);
                    File.Move(sourcePath, destPath, true);
                    Logger.Instance.LogInformation("Restore file from: " + sourcePath + " to: " + destPath);
                }
                Environment.ExitCode = 1;
            }
            Logger.Instance.CloseLogFile();
        }

        public void ReadConfiguration()
        {
            this.filePath = ConfigurationSettings.AppSettings["FilePath"];
            this.fileName = ConfigurationSettings.AppSettings["FileName"];
            this.backupName = ConfigurationSettings.AppSettings["BackupName"];

            Logger.Instance.LogInformation("File Path is: " + this.filePath);
            Logger.Instance.LogInformation("File Name is: " + this.fileName);
            Logger.Instance.LogInformation("Back Up name is: " + this.backupName);
        }
    }
}
