using DordeRo.Domain.Data;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;

namespace DordeRo.Domain.Helpers
{
    /// <summary>
    /// A named log channel. Every entry is written to the day's log file under
    /// Constants.Paths.LogDir; the non-silent ones are also added to the list of their kind, which
    /// the log view binds. Callers log from worker threads, so the lists are filled on the UI
    /// thread when a WPF application is running.
    /// </summary>
    public class LogMessenger
    {
        private static readonly object fileLock = new object();

        public string Name { get; set; }

        public ObservableCollection<LogEntry> LogInfo { get; set; } = new ObservableCollection<LogEntry>();
        public ObservableCollection<LogEntry> LogBroker { get; set; } = new ObservableCollection<LogEntry>();
        public ObservableCollection<LogEntry> LogErrors { get; set; } = new ObservableCollection<LogEntry>();
        public ObservableCollection<LogEntry> LogExecutions { get; set; } = new ObservableCollection<LogEntry>();
        public ObservableCollection<LogEntry> LogDataUpdates { get; set; } = new ObservableCollection<LogEntry>();
        public ObservableCollection<LogEntry> LogExecsFlow { get; set; } = new ObservableCollection<LogEntry>();

        public LogMessenger() : this("Main")
        {
        }

        public LogMessenger(string name)
        {
            Name = name;
        }

        public void AppendInfo(string message)
        {
            Append(LogInfo, "INFO", message);
        }

        public void AppendError(string message)
        {
            Append(LogErrors, "ERROR", message);
        }

        /// <summary>
        /// The title heads the entry; the text follows on the next line.
        /// </summary>
        public void AppendTrade(string title, string text)
        {
            Append(LogExecutions, "TRADE", title + Environment.NewLine + text);
        }

        public void AppendDataUpdate(string message)
        {
            Append(LogDataUpdates, "DATA", message);
        }

        public void AppendExecsFlow(string message)
        {
            Append(LogExecsFlow, "FLOW", message);
        }

        public void AppendSilentBroker(string message)
        {
            Append(null, "BROKER", message);
        }

        public void AppendSilentInfo(string message)
        {
            Append(null, "INFO", message);
        }

        public void AppendSilentWarning(string message)
        {
            Append(null, "WARNING", message);
        }

        public void AppendSilentError(string message)
        {
            Append(null, "ERROR", message);
        }

        public void AppendSilentDebug(string message)
        {
            Append(null, "DEBUG", message);
        }

        /// <summary>
        /// Writes the entry to the file and, unless list is null (silent), adds it to the list.
        /// </summary>
        private void Append(ObservableCollection<LogEntry> list, string kind, string message)
        {
            DateTime now = DateTime.Now;
            WriteToFile(now, kind, message);

            if (list != null)
            {
                AddToList(list, now, message);
            }
        }

        /// <summary>
        /// Adds on the UI thread when a WPF application runs (queued, in order), else directly.
        /// </summary>
        private static void AddToList(ObservableCollection<LogEntry> list, DateTime now, string message)
        {
            Action add = () => list.Add(new LogEntry { DateTime = now, Index = list.Count, Message = message });
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                add();
            }
            else
            {
                dispatcher.BeginInvoke(add);
            }
        }

        /// <summary>
        /// One file per day for all channels, e.g. Log\2020-01-31.dslog; each line starts with the
        /// time, the channel and the kind. A failed write is dropped so logging never throws.
        /// </summary>
        private void WriteToFile(DateTime now, string kind, string message)
        {
            try
            {
                lock (fileLock)
                {
                    Directory.CreateDirectory(Constants.Paths.LogDir);
                    Constants.Paths.LogFile = Path.Combine(Constants.Paths.LogDir, now.ToString(Constants.Formats.LogFileDateFormat) + Constants.Paths.LogExtension);
                    File.AppendAllText(Constants.Paths.LogFile,
                        $"{now.ToString(Constants.Formats.DefaultDateTimeFormatDBMilisecs)} [{Name}] {kind}: {message}{Environment.NewLine}");
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
