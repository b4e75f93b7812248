/*
 * Appends timestamped entries to a daily text file under a log directory, which defaults to the
 * relative path .\Logs. Each Write opens the file, writes one line and disposes the writer, so
 * nothing stays open between calls.
 */
using System;
using System.IO;

namespace Installer.InstallTools.Internationalization
{
    public class TextFileLogger : ILogger
    {
        private const string c_DefaultLogPath = @".\Logs";

        private string LogFilePath { get; set; }

        public TextFileLogger()
        {
            this.LogFilePath = c_DefaultLogPath;
        }

        public TextFileLogger(string logFilePath)
        {
            this.LogFilePath = logFilePath;
        }

        public void Write(string logEntry)
        {
            // The file name comes from today's date in MM_dd_yy form, so entries from one day
            // share a file and a new file starts the next day.
            string logFile = string.Format(@"{0}\Log_{1:MM_dd_yy}.txt", this.LogFilePath, DateTime.Today);

            using (StreamWriter logWriter = GetStreamWriter(logFile))
            {
                // Each line is the current time in the general date/time pattern, a colon, the
                // entry and a trailing period.
                string logLine = string.Format("{0:G}: {1}.", System.DateTime.Now, logEntry);
                logWriter.WriteLine(logLine);
            }
        }

        private StreamWriter GetStreamWriter(string filePath)
        {
            if (!Directory.Exists(LogFilePath))
            {
                Directory.CreateDirectory(LogFilePath);
            }

            StreamWriter sw;

            if (File.Exists(filePath))
            {
                sw = File.AppendText(filePath);
            }
            else
            {
                sw = File.CreateText(filePath);
            }

            return sw;
        }
    }
}
