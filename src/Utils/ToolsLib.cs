using System;
using System.Globalization;
using System.IO;

namespace mcePhone.Utils
{
    /// <summary>
    /// Logging and date helpers of the library.
    /// </summary>
    public static class ToolsLib
    {
        private const string DateFormat = "yyyyMMdd";

        /// <summary>
        /// The library's log file, in the temp folder.
        /// </summary>
        public static readonly string LogFile = Path.Combine(Path.GetTempPath(), "mcePhone.log");

        /// <summary>
        /// This function will be used to append a time-stamped line to the log file.
        /// </summary>
        /// <param name="message">The text to log.</param>
        public static void LogStr(string message)
        {
            File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + message + Environment.NewLine);
        }

        /// <summary>
        /// This function will be used to store a date as text (yyyyMMdd).
        /// </summary>
        public static string PackDate(DateTime date)
        {
            return date.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// This function will be used to read a date stored by PackDate.
        /// </summary>
        public static DateTime UnpackDate(string date)
        {
            return DateTime.ParseExact(date, DateFormat, CultureInfo.InvariantCulture);
        }
    }
}
