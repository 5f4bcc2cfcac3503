/*
 * Every instance writes through Write into the same file under AppContext.BaseDirectory, each line
 * tagged with the owner type's full name. One static lock serializes appends from all instances in
 * the process.
 */
using System;
using System.IO;

namespace obdera.tools
{
    /// <summary>
    /// Журнал сообщений: каждое сообщение со временем, уровнем и типом владельца пишется в один файл рядом с программой
    /// </summary>
    public class LogMessagesManager
    {
        private static readonly object _lock = new object();
        private static readonly string _logFilePath = Path.Combine(AppContext.BaseDirectory, "obdera.log");
        private readonly string _owner;

        public LogMessagesManager(Type owner)
        {
            // A null owner leaves the tag empty.
            _owner = owner?.FullName ?? string.Empty;
        }

        public void Trace(string message) { Write("TRACE", message); }
        public void Info(string message) { Write("INFO", message); }
        public void Warn(string message) { Write("WARN", message); }
        public void Warn(Exception ex, string message) { Write("WARN", message + Environment.NewLine + ex); }
        public void Error(string message) { Write("ERROR", message); }
        public void Error(Exception ex, string message) { Write("ERROR", message + Environment.NewLine + ex); }

        private void Write(string level, string message)
        {
            // Line layout: local time as yyyy-MM-dd HH:mm:ss.fff, level, owner, a colon and the
            // message.
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {_owner}: {message}{Environment.NewLine}";
            lock (_lock)
            {
                // Only IOException is swallowed; any other exception from AppendAllText reaches
                // the caller.
                try
                {
                    // Opens, appends and closes on each call, creating the file when absent.
                    File.AppendAllText(_logFilePath, line);
                }
                catch (IOException)
                {
                    // журнал занят или недоступен: работа программы продолжается без записи
                }
            }
        }
    }
}
