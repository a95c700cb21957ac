using System;
using System.IO;

namespace RPCMSI
{
    class MSIInstallerLog
    {
        public static void WriteLogFile(string message)
        {
            // Errors are swallowed so that logging can never make an install step fail.
            try
            {
                string logPath = Path.Combine(Path.GetTempPath(), "MSIInstallerLog.txt");
                File.AppendAllText(logPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
            }
            catch (Exception) { }
        }
    }
}
