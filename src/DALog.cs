using System;
using System.Diagnostics;
using System.IO;

namespace DAModder
{
    /// <summary>
    /// Appends the program's trace to DAModder\DAModder.log in the user's Documents folder,
    /// beside Backup and temp. The file is opened once and every line is flushed.
    /// </summary>
    static class DALog
    {
        static DALog()
        {
            String pathLog = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\DAModder";
            Directory.CreateDirectory(pathLog);
            Trace.Listeners.Add(new TextWriterTraceListener(pathLog + "\\DAModder.log"));
            Trace.AutoFlush = true;
        }

        public static void TraceIn(String function, String args)
        {
            Trace.WriteLine(DateTime.Now + " > " + function + "(" + args + ")");
        }

        public static void TraceOut(String function, String result)
        {
            Trace.WriteLine(DateTime.Now + " < " + function + ": " + result);
        }

        public static void Note(String text)
        {
            Trace.WriteLine(DateTime.Now + "   " + text);
        }
    }
}
