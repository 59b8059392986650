/*
 * Appends timestamped, level-tagged lines to a daily file. The three public methods only format
 * their text and pass it to Write, which serializes appends under one lock and swallows any
 * failure.
 */
using System;
using System.IO;

namespace CommonService
{
    /// <summary>
    /// 日志：按天写入程序目录下Log\yyyyMMdd.log，写入失败不影响调用方
    /// </summary>
    public class LogHelper
    {
        /// <summary>
        /// Shared by every level, so lines written from several threads of this process do not
        /// interleave.
        /// </summary>
        private static readonly object locker = new object();

        /// <summary>
        /// 接口日志
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="content">内容</param>
        public static void InfoInterface(string title, string content)
        {
            Write("INTERFACE", title + " " + content);
        }

        /// <summary>
        /// 信息日志
        /// </summary>
        /// <param name="module">模块</param>
        /// <param name="title">标题</param>
        /// <param name="content">内容</param>
        public static void Info(string module, string title, string content)
        {
            Write("INFO", module + " " + title + " " + content);
        }

        /// <summary>
        /// 异常日志
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="ex">异常</param>
        public static void Error(string title, Exception ex)
        {
            // Concatenating the exception uses its ToString, so the type, message and stack trace
            // are logged; a null ex leaves only the title.
            Write("ERROR", title + " " + ex);
        }

        private static void Write(string level, string text)
        {
            try
            {
                string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                lock (locker)
                {
                    Directory.CreateDirectory(dir);
                    // The file name and the line's time are read from the clock separately, so a
                    // line written at midnight can carry the next day's time in the previous day's
                    // file.
                    File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".log"),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + text + Environment.NewLine);
                }
            }
            catch
            {
                //日志写入失败不影响业务
            }
        }
    }
}
