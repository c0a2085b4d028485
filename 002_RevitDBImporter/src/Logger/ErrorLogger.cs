using System;
using System.IO;

namespace RevitDBImporter.Logger
{
    /// <summary>
    /// Keeps a log of failed imports in the plug-in's per-user folder, beside its Downloads folder.
    /// </summary>
    public static class ErrorLogger
    {
        /// <summary>
        /// Appends one dated entry: the buildup's name, the message and the stack trace.
        /// </summary>
        public static void WriteErrorLogFile(string name, string message, string stackTrace)
        {
            string folder = Path.Combine(Environment.ExpandEnvironmentVariables("%userprofile%"), "Documents") + "/SoldaroTelviria/";
            Directory.CreateDirectory(folder);
            File.AppendAllText(folder + "ErrorLog.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + name + "\n" + message + "\n" + stackTrace + "\n\n");
        }
    }
}
