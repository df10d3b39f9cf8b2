/*
 * Appends exception reports to a log file in the current directory named after the weekday, so
 * every Monday's entries share one file. The static constructor opens the writer once, in append
 * mode, for all Log calls.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics;

namespace WPFMetronom
{
    static class Logger
    {
        static string msPathToLog = "";
        static StreamWriter mswStreamWriter;

        static Logger()
        {
            msPathToLog = Directory.GetCurrentDirectory();
            mswStreamWriter = new StreamWriter(Path.Combine(msPathToLog, DateTime.Now.DayOfWeek+""), true);
        }

        public static void Log(Exception exception)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(System.DateTime.Now.ToString() + " " + exception.Message);
            StackTrace st = new StackTrace(exception, true);
            foreach (StackFrame sf in st.GetFrames())
            {
                // One line per stack frame: file name, line, column and method.
                sb.AppendLine(Path.GetFileName(sf.GetFileName()) + " " + sf.GetFileLineNumber() + " " + sf.GetFileColumnNumber() + " " + sf.GetMethod());
            }
            mswStreamWriter.WriteLine(sb);
            mswStreamWriter.Flush();
        }
    }
}
