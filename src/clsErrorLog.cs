using System;
using System.IO;

namespace DLL_Error_Log
{
    /// <summary>
    /// Appends each error, with its time, to LogFile (by default in the current directory).
    /// </summary>
    public class clsErrorLog
    {
        public static string LogFile = "DLL_SFApi_error.log";

        public void errLog(Exception e, string message)
        {
            File.AppendAllText(LogFile, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}{3}", DateTime.Now, message, e, Environment.NewLine));
        }
    }
}
