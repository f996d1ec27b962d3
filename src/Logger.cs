/*
 * Writes plain-text diagnostic entries to one log file, created lazily beside the running
 * executable on first use of the shared instance and named by the current tick count. Each entry
 * is a separator line followed by the message and, optionally, an exception text. CloseLogFile
 * must be called at the end so that buffered output reaches disk.
 */
using System;
using System.IO;
using System.Diagnostics;
namespace FingerprintPatch
{
    public class Logger
    {
        private static string logFile = string.Empty;
        private static Logger instance;
        private StreamWriter sw = null;
       
        private Logger()
        {
            Process p = Process.GetCurrentProcess();
            string path = p.MainModule.FileName;
            path = Path.GetDirectoryName(path);
            path = Path.Combine(path, DateTime.Now.Ticks.ToString());
            path += ".log";
            sw = new StreamWriter(path);
        }
        public static Logger Instance
        {
            get 
            {
                // The instance is created on first access, so the log file is only made once
                // something is logged.
                if(null == instance)
                    instance = new Logger();
                return instance;
            }
        }
        public void LogInformation(String message)
        {
            sw.WriteLine("=====================================");
            sw.WriteLine("Message: " + message);
        }
        public void LogInformation(String message, String exception)
        {
            sw.WriteLine("=====================================");
            sw.WriteLine("Message: " + message);
            sw.WriteLine("Exception: " + exception);
        }
        public void CloseLogFile()
        {
            if (null != sw)
            {
                sw.Flush();
                sw.Close();
            }
        }
    }
}
