/*
 * Appends log entries to one file under local application data, and only while the test
 * configuration has trace files turned on. Log formats the entry on the caller's thread and hands
 * the write to the thread pool. A lock shared by every instance serialises file access, so entries
 * never interleave within a line, though their order in the file may differ from the order of the
 * calls.
 */
using callerio.biOnyx.Mobile.Core.Environment;
using Microsoft.AppCenter.Analytics;
using Microsoft.Extensions.Logging;
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Logging
{
    public class ConsoleLogger : BaseLogger
    {
        private static readonly object lockObj = new object();
        /// <summary>
        /// 3145728 bytes is 3 × 1024 × 1024. Once the file exceeds this size, the whole file is
        /// deleted and the next line starts a new one.
        /// </summary>
        private const int MaxLogFileSize = 3145728; // 3MB
        private readonly TestConfiguration testConfiguration;

        public ConsoleLogger(string categoryName, TestConfiguration testConfiguration) : base(categoryName)
        {
            this.testConfiguration = testConfiguration;
        }

        public override void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (!IsEnabled(logLevel))
            {
                return;
            }

            // The text comes from the state's ToString rather than from formatter. The exception,
            // if there is one, follows on its own line.
            var message = $"#{System.Environment.CurrentManagedThreadId} {GetLogLevelString(logLevel)}: " +
                $"{state}{(exception != null ? "\n" : string.Empty)}{exception} ";
            Task.Run(() => WriteToFile(message));
        }

        public override bool IsEnabled(LogLevel logLevel)
        {
            // If trace file is disabled, don't log
            return testConfiguration.EnableTraceFile || testConfiguration.EnableTraceFileUntil != default(DateTime) && testConfiguration.EnableTraceFileUntil >= DateTime.UtcNow;
        }

        private void WriteToFile(string message)
        {
            // ensures that multiple tasks not access the file at the same time
            lock (lockObj)
            {
                try
                {
                    string logFilePath = GetAppLogsFilePath();
                    var appLogFile = new FileInfo(logFilePath);
                    if (appLogFile.Exists && appLogFile.Length > MaxLogFileSize)
                    {
                        appLogFile.Delete();
                    }

                    DateTime targetDate = DateTime.UtcNow;
                    var targetDateString = targetDate.ToString("yyyy.MM.dd HH:mm:ss:fff", CultureInfo.GetCultureInfo("de-DE"));
                    using var textWriter = new StreamWriter(logFilePath, true);
                    textWriter.WriteLine(targetDateString + ":" + categoryName + ": " + message);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Write Log Exception: " + ex.ToString()); // Do not log as it may loop
                }
            }
        }

        public static string GetAppLogsFilePath()
        {
            return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "bionyx_app.log");
        }
    }
}
