/*
 * Helpers for finding and reaching the target folder. They cover a 64-bit check through a WMI
 * processor query, imports of the kernel calls that turn WOW64 file-system redirection off and
 * back on, and expansion of a leading %PROGRAMFILES% token into the Program Files folder.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Management;

namespace FingerprintPatch
{
    public class Utility
    {
        private static string PROGRAMFILES = "%PROGRAMFILES%";
        private static string X86 = " (x86)";

        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "Wow64DisableWow64FsRedirection")]
        public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);

        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "Wow64RevertWow64FsRedirection")]
        public static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);

        /// <summary>
        /// Reads AddressWidth from each Win32_Processor instance and keeps the last one seen; a
        /// query error is logged and yields false, as does an empty result.
        /// </summary>
        public static bool Is64BitOS()
        { 
            string addressWidth = string.Empty;
            try
            {
                ConnectionOptions o = new ConnectionOptions();
                ManagementScope scope = new ManagementScope("\\\\localhost", o);
                ObjectQuery oq = new ObjectQuery("Select AddressWidth From Win32_Processor");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, oq);
                ManagementObjectCollection queryCollection = searcher.Get();

                foreach (ManagementObject mo in queryCollection)
                {                                             
                    addressWidth = mo["AddressWidth"].ToString();   
                }
            }
            catch (Exception e)
            {
                Logger.Instance.LogInformation("Detect Windows Address Width Error, Message: " + e.Message);
                addressWidth = string.Empty;
            }            
            return "64" == addressWidth;
        }
        public static string ExpandPath(string path) 
        {
            if (null == path || string.Empty == path)
                return string.Empty;
            // The token match ignores case.
            string upperPath = path.ToUpper();            
            if (upperPath.StartsWith(PROGRAMFILES))
            {
                string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                // Skips the token plus the one character after it, which is expected to be a
                // separator, so "%PROGRAMFILES%\App\" gives "App\".
                string relativePath = path.Substring(PROGRAMFILES.Length + 1, path.Length - PROGRAMFILES.Length - 1);                
                path = Path.Combine(programFiles, relativePath);
            }
            string lowerPath = path.ToLower();
            // Lowercases the whole path and removes " (x86)", so "C:\Program Files (x86)\App\"
            // becomes "c:\program files\app\".
            lowerPath = lowerPath.Replace(X86, "");

            return lowerPath;
        }
    }
}
