/*
 * Turns an exception into readable text, appends it with a timestamp to a log file in the external
 * Download folder, and shows it in a message box on the main thread. Report is the entry point:
 * GetMessage flattens the exception chain, WriteLog builds the path through LogFile and License,
 * and Show is then called directly or posted to the main thread. BaseException is a serializable
 * exception that carries a message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using BraroZo.Dialogs;
using Xamarin.Forms;

namespace BraroZo.Core
{
    /// <summary>
    /// Ошибки приложения: сообщение пользователю и запись в журнал SmErrorLog (Настройки → Журнал).
    /// </summary>
    public static class ErrorHandler
    {
        public const string LogName = "SmErrorLog";

        public static void Report(Exception ex)
        {
            string text = GetMessage(ex);
            WriteLog(text);

            // Report can be called from worker threads, so the message box is posted to the main
            // thread when needed; the log line has already been written on the calling thread.
            if (Device.IsInvokeRequired)
                Device.BeginInvokeOnMainThread(() => Show(text));
            else
                Show(text);
        }

        private static void Show(string text)
        {
            MessageBox.Show(text, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Текст исключения и всех вложенных, по строке на каждое.
        /// </summary>
        private static string GetMessage(Exception ex)
        {
            var lines = new List<string>();
            for (var e = ex; e != null; e = e.InnerException)
            {
                // An AggregateException that wraps exactly one exception only adds a wrapper
                // message, so it is skipped and the loop moves straight to its inner exception.
                if (e is AggregateException ae && ae.InnerExceptions.Count == 1)
                    continue;
                // A message repeated further down the chain appears once; a chain with messages A,
                // B, A yields two lines, A then B.
                if (!lines.Contains(e.Message))
                    lines.Add(e.Message);
            }
            return string.Join(Environment.NewLine, lines);
        }

        private static void WriteLog(string text)
        {
            string logFile = LogFile.FormatLogFileName(License.GetTempPath(), LogName);
            File.AppendAllText(logFile, $"{DateTime.Now:dd.MM.yyyy HH:mm:ss} {text}{Environment.NewLine}");
        }
    }

    public static class LogFile
    {
        public static string FormatLogFileName(string dir, string name)
        {
            return Path.Combine(dir, name + ".log");
        }
    }

    public static class License
    {
        /// <summary>
        /// Папка Download/BraroZo во внешней памяти: журнал ошибок и копия базы данных.
        /// </summary>
        public static string GetTempPath()
        {
            var download = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads);
            string path = Path.Combine(download.AbsolutePath, "BraroZo");
            Directory.CreateDirectory(path);
            return path;
        }
    }

    [Serializable]
    public class BaseException : Exception
    {
        public BaseException(string message) : base(message) { }

        protected BaseException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
