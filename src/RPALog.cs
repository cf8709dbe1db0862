/*
 * Appends timestamped lines to a text file in the user's temp folder.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace ZalriVel
{
    public class RPALog
    {
        public static readonly string LogFile = Path.Combine(Path.GetTempPath(), "RPALog.txt");

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteLog(string title, string msg)
        {
            // Locking the static string serializes writers within this process.
            lock (LogFile)
                File.AppendAllText(LogFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {title} {msg}{Environment.NewLine}");
        }
    }
}
