/*
 * Appends messages to one log file per day, but only when logging is switched on in the
 * configuration. Each call opens the file, writes a header if the file is new, adds the entry, and
 * closes the file again. Failures are ignored.
 */
using System;
using System.IO;
using libmpv.Extensions;

namespace belreren.Logging
{
    /// <summary>
    /// 写入日志到本地
    /// </summary>
    public class LogWriter
    {
        /// <summary>
        /// 记录日志目录
        /// </summary>
        private readonly string _baseDirectory;

        public LogWriter(string baseDirectory)
        {
            _baseDirectory = baseDirectory;
        }

        /// <summary>
        /// 写入日志
        /// </summary>
        /// <param name="logMessage">日志信息</param>
        public void Write(string logMessage)
        {
            // This setting is checked on every call, so turning logging on or off takes effect at
            // once.
            if (!MainWindow.ConfigMng.Instance.IsLogging)
                return;

            try
            {
                bool isExists = false;
                var current = DateTime.Now;
                // A backslash joins the directory and the date, for example 2024-05-01.log inside
                // the base directory.
                string fileName = $"{_baseDirectory}{@"\"}{current.ToString(@"yyyy-MM-dd")}.log";

                FileStream fs;
                if (!File.Exists(fileName))
                {
                    fs = FileExtensions.OpenCreate(fileName);
                }
                else
                {
                    isExists = true;
                    fs = FileExtensions.OpenAppend(fileName);
                }

                using StreamWriter sw = new StreamWriter(fs);
                // The header is written only when this call created the file.
                if (!isExists)
                {
                    sw.WriteLine("BELREREN LOG File Created at {0}", current);
                    sw.WriteLine("----------------------------");
                    sw.WriteLine();
                }

                // Each entry has three lines: the timestamp in brackets, the message, and a dashed
                // separator.
                sw.WriteLine("[{0}]", current);
                sw.WriteLine(logMessage);
                sw.WriteLine("----------------------------");
            }
            catch { }
        }
    }
}
