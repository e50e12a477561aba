/*
 * Appends formatted lines to a per-day file, taking the file name from the current date on every
 * write, so logging moves to a new file at midnight. Write is the one path that all level methods
 * share. It creates missing folders itself, so it works before Initialize too.
 */
using System;
using System.IO;
using System.Linq;
using FennoTor.Halcon.Constant;
using FennoTor.Halcon.Utility.Serializer;

namespace FennoTor.Halcon.Utility.Logging
{
    /// <summary>
    /// Writes timestamped lines to today's log file in Constants.LOG_DIR; warnings and worse are
    /// also kept in Constants.LOG_DIR4_LONG. Safe to call from several threads.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Shared by Initialize and Write, so within this process pruning and appends never
        /// overlap.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// Creates the log folders and removes the oldest daily files beyond LOG_KEEP_OLD_LOGS.
        /// </summary>
        public static void Initialize()
        {
            lock (_lock)
            {
                string dir = SerializerTool.LocalPath(Constants.LOG_DIR);
                Directory.CreateDirectory(dir);
                Directory.CreateDirectory(SerializerTool.LocalPath(Constants.LOG_DIR4_LONG));
                string pattern = Constants.LOG_FILENAME.Replace(Constants.LOG_REPLACE_STR, "*");
                string today = FileName(dir);
                // Today's file is left out. The rest are sorted by name, descending (newest first
                // when the date format sorts as text), and all after the first LOG_KEEP_OLD_LOGS
                // are deleted. For example, with a keep count of 2 and five older files, three are
                // removed.
                foreach (string old in Directory.GetFiles(dir, pattern).Where(f => f != today).OrderByDescending(f => f).Skip(Constants.LOG_KEEP_OLD_LOGS))
                {
                    File.Delete(old);
                }
            }
        }

        public static void Debug(string message, string caller = null)
        {
            Write(LogType.Debug, message, caller);
        }

        public static void Info(string message, string caller = null)
        {
            Write(LogType.Info, message, caller);
        }

        public static void Error(string message, string caller = null)
        {
            Write(LogType.Error, message, caller);
        }

        private static void Write(LogType type, string message, string caller)
        {
            // The line is built before the lock is taken, so the lock covers only file work. Two
            // threads may therefore write their lines out of timestamp order.
            string line = $"{DateTime.Now.ToString(Constants.LOG_UNIVERSAL_TIME_FORMAT_2)} [{type}]" + (caller == null ? "" : $" [{caller}]") + $" {message}{Environment.NewLine}";
            try
            {
                lock (_lock)
                {
                    string dir = SerializerTool.LocalPath(Constants.LOG_DIR);
                    Directory.CreateDirectory(dir);
                    File.AppendAllText(FileName(dir), line);
                    // This compares the enum's underlying values, so which levels also reach the
                    // long log depends on LogType's numeric order.
                    if (type >= LogType.Warning)
                    {
                        dir = SerializerTool.LocalPath(Constants.LOG_DIR4_LONG);
                        Directory.CreateDirectory(dir);
                        File.AppendAllText(FileName(dir), line);
                    }
                }
            }
            catch (IOException)
            {
                // A log line that cannot be written is dropped; logging never stops the caller.
            }
        }

        private static string FileName(string dir)
        {
            return Path.Combine(dir, Constants.LOG_FILENAME.Replace(Constants.LOG_REPLACE_STR, DateTime.Now.ToString(Constants.LOG_UNIVERSAL_TIME_FORMAT)));
        }
    }
}
