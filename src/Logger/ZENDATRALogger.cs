using System;
using System.IO;

namespace MelveVo.Plugin.Shipping.DHL.Logger
{
    /// <summary>
    /// Debug log of the DHL calls, kept in a file
    /// </summary>
    public class ZENDATRALogger
    {
        private readonly string _logFilePath;
        private readonly object _lock = new object();

        /// <summary>
        /// Ctor
        /// </summary>
        public ZENDATRALogger()
        {
            _logFilePath = Path.Combine(AppContext.BaseDirectory, "MelveVo.Plugin.Shipping.DHL.log");
        }

        /// <summary>
        /// Append a timestamped line to the log file
        /// </summary>
        /// <param name="message">Message</param>
        public void LogMessage(string message)
        {
            lock (_lock)
            {
                File.AppendAllText(_logFilePath, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, message, Environment.NewLine));
            }
        }

        /// <summary>
        /// Gets the path of the log file
        /// </summary>
        /// <returns>Path of the log file</returns>
        public string GetLogFilePath()
        {
            return _logFilePath;
        }

        /// <summary>
        /// Empty the log file
        /// </summary>
        public void ClearLogFile()
        {
            lock (_lock)
            {
                if (File.Exists(_logFilePath))
                    File.WriteAllText(_logFilePath, "");
            }
        }
    }
}
