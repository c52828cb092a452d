using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Obnevio.Connector.Utils
{
    using log4net;
    using log4net.Appender;
    using log4net.Layout;
    using log4net.Repository.Hierarchy;
    using log4net.Util;
    using System.Windows.Threading;

    /// <summary>
    /// A static wrapper class for a log4net ILog interface.
    /// </summary>
    internal class LogWrapper
    {
        /// <summary>
        /// Null whenever logging was off at construction, so every use below is guarded by
        /// EnableLog.
        /// </summary>
        private readonly ILog log;
        /// <summary>
        /// True only when the configured level was All; it gates OutputFile.
        /// </summary>
        private readonly bool _all;

        /// <summary>
        /// Daily timer that prunes old log files; held statically so Dispose can stop it.
        /// </summary>
        private static DispatcherTimer timer;
        /// <summary>
        /// Written by Initialize from the registry; every logging method checks it, so while false
        /// all calls are no-ops.
        /// </summary>
        public static bool EnableLog =false;
        /// <summary>
        /// Folder for log files and OutputFile subfolders, filled from the registry by Initialize.
        /// </summary>
        public static string LogPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="LogWrapper"/> class.
        /// Private constructor for creating LogWrapper instances from other static methods.
        /// </summary>
        /// <param name="name">The name of the Logger passed to the constructor of the LogWrapper object.</param>
        /// <param name="all">A boolean indicating whether logging at the All level is enabled.</param>
        private LogWrapper(string name, bool all)
        {
            // Without logging no log4net logger is fetched, so log stays null.
            if (EnableLog)
            {
                log = LogManager.GetLogger(name);
            }

            _all = all;
        }

        /// <summary>
        /// Static initializer runs Initialize once, before the first GetLogger call, so the
        /// registry is read and appenders are attached a single time per process.
        /// </summary>
        private static readonly LogWrapper logwrapper = Initialize();

        public static LogWrapper GetLogger(string name)
        {
            // Instances take the All flag from the shared wrapper; when logging is off that
            // wrapper is null and the flag is false.
            return new LogWrapper(name, logwrapper != null && logwrapper._all);
        }

        /// <summary>
        /// Used only by Initialize, which cannot go through the public overload because the static
        /// field is not yet assigned.
        /// </summary>
        private static LogWrapper? GetLogger(string name, bool all)
        {
            return new LogWrapper(name, all);
        }

        /// <summary>
        /// Initializes all settings needed by the Log Wrapper class.
        /// </summary>
        public static LogWrapper? Initialize()
        {
            // All settings come from the per-user options key; defaults apply for missing values
            // (see RegistryUtil.GetLog).
            RegistryUtil.GetLog(out EnableLog, out LogLevel loglevel, out LogPath, out long logMaxSize, out int logMaxRollBackups, out int logMaxDay);

            // Nothing is configured when logging is off, so no timer starts and no file is
            // created.
            if (EnableLog)
            {
                // A DispatcherTimer ticks on the thread that created it, so pruning runs only
                // while that thread pumps a dispatcher.
                timer = new DispatcherTimer();
                // The lambda captures LogPath and logMaxDay, so later changes to LogPath reach the
                // next tick but a new day limit does not.
                timer.Tick += (object? sender, EventArgs args) => { DeleteOldLogs(LogPath, logMaxDay); };
                // One day: days=1, hours=0, minutes=0, seconds=0.
                timer.Interval = new TimeSpan(1, 0, 0, 0);
                timer.Start();
                // Prunes once at start-up because the first tick comes only after a full day.
                DeleteOldLogs(LogPath, logMaxDay);

                // Stamps a start time in the global context; the file name below formats its own
                // date.
                GlobalContext.Properties["date"] = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");

                // log format;
                var layoutPattern = new PatternLayout();
                // Sample line: "03/14/2024 09:05:07 042 [1] INFO  CALDADOR - message".
                layoutPattern.ConversionPattern = "%date{MM/dd/yyyy HH:mm:ss fff} [%thread] %-5level %logger - %message%newline";
                layoutPattern.ActivateOptions();

                var patternString = new PatternString();
                // One new file per start, e.g. "caldador-log-2024-03-14_09-05-07.txt"; the
                // "caldador-log" prefix must match the pattern DeleteOldLogs looks for.
                patternString.ConversionPattern = Path.Combine(LogPath, "caldador-log-%date{yyyy-MM-dd_HH-mm-ss}.txt");
                // ActivateOptions must run before Format, or the pattern is not parsed.
                patternString.ActivateOptions();

                // output to file if log size is greater than 0;
                var rollingFileAppender = new RollingFileAppender();
                var rollingFileAppenderD2 = new FileAppender();

                // A positive size selects rolling by size; zero or less writes one file that never
                // rolls.
                if (logMaxSize > 0)
                {
                    rollingFileAppender.File = patternString.Format();
                    rollingFileAppender.Layout = layoutPattern;
                    // logMaxSize is in bytes; GetLog converts the registry value from megabytes.
                    rollingFileAppender.MaxFileSize = logMaxSize;
                    // A fixed current file name; with CountDirection 1 backups get rising numbers
                    // and PreserveLogFileNameExtension puts the number before ".txt".
                    rollingFileAppender.StaticLogFileName = true;
                    // Each start already writes to a new time-stamped file, so nothing would be
                    // appended to.
                    rollingFileAppender.AppendToFile = false;
                    // The default of -1 from GetLog keeps every backup.
                    rollingFileAppender.MaxSizeRollBackups = logMaxRollBackups;
                    rollingFileAppender.CountDirection = 1;
                    rollingFileAppender.RollingStyle = RollingFileAppender.RollingMode.Size;
                    rollingFileAppender.PreserveLogFileNameExtension = true;
                    // Settings take effect only after ActivateOptions.
                    rollingFileAppender.ActivateOptions();
                }
                else
                {
                    rollingFileAppenderD2.File = patternString.Format();
                    rollingFileAppenderD2.Layout = layoutPattern;
                    rollingFileAppenderD2.AppendToFile = false;
                    rollingFileAppenderD2.ActivateOptions();
                }

                // Appenders are attached to the root in code, so every logger gets them without a
                // config file.
                var hierarchy = (Hierarchy)LogManager.GetRepository();
                // Must use the same size test as above so the appender that was activated is the
                // one added.
                if (logMaxSize > 0)
                {
                    hierarchy.Root.AddAppender(rollingFileAppender);
                }
                else
                {
                    hierarchy.Root.AddAppender(rollingFileAppenderD2);
                }

                // Unknown or unparsed levels fall back to Debug, which matches GetLog's default.
                switch (loglevel)
                {
                    case LogLevel.All:
                        hierarchy.Root.Level = log4net.Core.Level.All;
                        break;
                    case LogLevel.Error:
                        hierarchy.Root.Level = log4net.Core.Level.Error;
                        break;
                    case LogLevel.Info:
                        hierarchy.Root.Level = log4net.Core.Level.Info;
                        break;
                    case LogLevel.Warn:
                        hierarchy.Root.Level = log4net.Core.Level.Warn;
                        break;
                    default:
                        hierarchy.Root.Level = log4net.Core.Level.Debug;
                        break;
                }

                // Without this log4net treats the repository as unconfigured and writes nothing.
                hierarchy.Configured = true;
            }

            LogWrapper? log = null;

            if (EnableLog)
            {
                Process myProcess = Process.GetCurrentProcess();
                // OutputFile is enabled only for this wrapper when the level is All.
                log = GetLogger("CALDADOR", loglevel == LogLevel.All);
                // First entry of each file is the executable's file version; MainModule may be
                // null, and then a null message is logged.
                log.Info(myProcess.MainModule?.FileVersionInfo.FileVersion);
            }

            return log;
        }

        /// <summary>
        /// Stop the timer.
        /// </summary>
        public static void Dispose()
        {
            // Safe to call more than once; later calls find the timer null.
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }
        }

        /// <summary>
        /// Log a message at DEBUG level with the given message.
        /// </summary>
        /// <param name="message">The message to log.</param>
        public void Debug(object message)
        {
            if (EnableLog)
            {
                log.Debug(message);
            }
        }

        /// <summary>
        /// Log a message and exception at DEBUG level with the given message.
        /// and exception.
        /// </summary>
        /// <param name="message">The message to log.</param>
        /// <param name="exception">The exception to include with the <paramref name="message" />.</param>
        public void Debug(object message, Exception exception)
        {
            if (EnableLog)
            {
                log.Debug(message, exception);
            }
        }

        /// <summary>
        /// Log a formatted message string with the DEBUG level.
        /// </summary>
        /// <param name="format">The format string (<see cref="M:string.Format(System.IFormatProvider,string,object[])" />).</param>
        /// <param name="arg0">An <c>Object</c> to format.</param>
        public void DebugFormat(string format, object arg0)
        {
            if (EnableLog)
            {
                log.DebugFormat(format, arg0);
            }
        }

        /// <summary>
        /// Log a formatted message string with the DEBUG level.
        /// </summary>
        /// <param name="format">The format string (<see cref="M:string.Format(System.IFormatProvider,string,object[])" />).</param>
        /// <param name="args">An array of objects to format.</param>
        public void DebugFormat(string format, params object[] args)
        {
            if (EnableLog)
            {
                log.DebugFormat(format, args);
            }
        }

        /// <summary>
        /// Log a formatted message string with the DEBUG level.
        /// </summary>
        /// <param name="provider">An <see cref="T:System.IFormatProvider" />
        /// that supplies culture-specific formatting information.</param>
        /// <param name="format">The format string (<see cref="M:string.Format(System.IFormatProvider,string,object[])" />).</param>
        /// <param name="args">An array of objects to format.</param>
        public void DebugFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (EnableLog)
            {
                log.DebugFormat(provider, format, args);
            }
        }

        /// <summary>
        /// Log a formatted message string with the DEBUG level.
        /// </summary>
        /// <param name="format">The format string (<see cref="M:string.Format(System.IFormatProvider,string,object[])" />).</param>
        /// <param name="arg0">An <c>Object</c> to format.</param>
        /// <param name="arg1">An <c>Object</c> to format.</param>
        public void DebugFormat(string format, object arg0, object arg1)
        {
            if (EnableLog)
            {
                log.DebugFormat(format, arg0, arg1);
            }
        }

        /// <summary>
        /// Log a formatted message string with the DEBUG level.
        /// </summary>
        /// <param name="format">The format string (<see cref="M:string.Format(System.IFormatProvider,string,object[])" />).</param>
        /// <param name="arg0">An <c>Object</c> to format.</param>
        /// <param name="arg1">An <c>Object</c> to format.</param>
        /// <param name="arg2">An <c>Object</c> to format.</param>
        public void DebugFormat(string format, object arg0, object arg1, object arg2)
        {
            if (EnableLog)
            {
                log.DebugFormat(format, arg0, arg1, arg2);
            }
        }

        /// <summary>
        /// Log a message at ERROR level with the given message.
        /// </summary>
        /// <param name="message">The message to log.</param>
        public void Error(object message)
        {
            if (EnableLog)
            {
                log.Error(message);
            }
        }

        /// <summary>
        /// Log a message and exception at ERROR level with the given message.
        /// and exception.
        /// </summary>
        /// <param name="message">The message to log.</param>
        /// <param name="exception">The exception to include with the <paramref name="message" />.</param>
        public void Error(object message, Exception exception)
        {
            if (EnableLog)
            {
                log.Error(message, exception);
            }
        }

        /// <summary>
        /// Log a formatted message string with the ERROR level.
        /// </summary>
        /// <param name="format">The format string (<see cref="M:string.Format(System.IFormatProvider,string,object[])" />).</param>
        /// <param name="arg0">An <c>Object</c> to format.</param>
        public void ErrorFormat(string format, object arg0)
        {
            if (EnableLog)
            {
                log.ErrorFormat(format, arg0);
            }
        }

        /// <summary>
        /// Log a formatted message string with the ERROR level.
        /// </summary>
        /// <param name="format">The format string (<see cref="M:string.Format(System.IFormatProvider,string,object[])" />).</param>
        /// <param name="args">An array of objects to format.</param>
        public void ErrorFormat(string format, params object[] args)
        {
            if (EnableLog)
            {
                log.ErrorFormat(format, args);
            }
        }

        /// <summary>
        /// Log a formatted message string with the ERROR level.
        /// </summary>
        /// <param name="provider">An <see cref="T:System.IFormatProvider" />
        /// that supplies culture-specific formatting information.</param>
        /// <param name="format">The format string (<see cref="M:string.Format(System.IFormatProvider,string,object[])" />).</param>
        /// <param name="args">An array of objects to format.</param>
        public void ErrorFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (EnableLog)
            {
                log.ErrorFormat(provider, format, args);
            }
        }

        /// <summary>
        /// Log a formatted message string with the ERROR level.
        /// </summary>
        /// <param name="format">The format string (<see cref="M:string.Format(System.IFormatProvider,string,object[])" />).</param>
        /// <param name="arg0">An <c>Object</c> to format.</param>
        /// <param name="arg1">An <c>Object</c> to format.</param>
        public void ErrorFormat(string format, object arg0, object arg1)
        {
            if (EnableLog)
            {
                log.ErrorFormat(format, arg0, arg1);
            }
        }

        /// <summary>
        /// Log a formatted message string with the ERROR level.
        /// </summary>
        /// <param name="format">The format string (<see cref="M:string.Format(System.IFormatProvider,string,object[])" />).</param>
        /// <param name="arg0">An <c>Object</c> to format.</param>
        /// <param name="arg1">An <c>Object</c> to format.</param>
        /// <param name="arg2">An <c>Object</c> to format.</param>
        public void ErrorFormat(string format, object arg0, object arg1, object arg2)
        {
            if (EnableLog)
            {
                log.ErrorFormat(format, arg0, arg1, arg2);
            }
        }

        /// <summary>
        /// Log a message at FATAL level with the given message.
        /// </summary>
        /// <param name="message">The message to log.</param>
        public void Fatal(object message)
        {
            if (EnableLog)
            {
                log.Fatal(message);
            }
        }

        /// <summary>
        /// Log a message and exception at FATAL level with the given message.
        /// and exception.
        /// </summary>
        /// <param name="message">The message to log.</param>
        /// <param name="exception">The exception to include with the <paramref name="message" />.</param>
        public void Fatal(object message, Exception exception)
        {
            if (EnableLog)
            {
                log.Fatal(message, exception);
            }
        }

        /// <summary>
        /// Log a formatted message string with the FATAL level.
        /// </summary>
        /// <param name="format">The format string (<see cref="M:string.Format(System.IFormatProvider,string,object[])" />).</param>
        /// <param name="arg0">An <c>Object</c> to format.</param>
        public void FatalFormat(string format, object arg0)
        {
            if (EnableLog)
            {
                log.FatalFormat(format, arg0);
            }
        }

        /// <summary>
        /// Log a formatted message string with the FATAL level.
        /// </summary>
        /// <param name="format">The format string (<see cref="M:string.Format(System.IFormatProvider,string,object[])" />).</param>
        /// <param name="args">An array of objects to format.</param>
        public void FatalFormat(string format, params object[] args)
        {
            if (EnableLog)
            {
                log.FatalFormat(format, args);
            }
        }

        /// <summary>
        /// Log a formatted message string with the FATAL level.
        /// </summary>
        /// <param name="provider">An <see cref="T:System.IFormatProvider" />
        /// that supplies culture-specific formatting information.</param>
        /// <param name="format">The format string (<see cref="M:string.Format(System.IFormatProvider,string,object[])" />).</param>
        /// <param name="args">An array of objects to format.</param>
        public void FatalFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (EnableLog)
            {
                log.FatalFormat(provider, format, args);
            }
        }

        /// <summary>
        /// Log a formatted message string with the FATAL level.
        /// </summary>
        /// <param name="format">The format string (<see cref="M:string.Format(System.IFormatProvider,string,object[])" />).</param>
        /// <param name="arg0">An <c>Object</c> to format.</param>
        /// <param name="arg1">An <c>Object</c> to format.</param>
        public void FatalFormat(string format, object arg0, object arg1)
        {
            if (EnableLog)
            {
                log.FatalFormat(format, arg0, arg1);
            }
        }

        /// <summary>
        /// Log a formatted message string with the FATAL level.
        /// </summary>
        /// <param name="format">The format string (<see cref="M:string.Format(System.IFormatProvider,string,object[])" />).</param>
        /// <param name="arg0">An <c>Object</c> to format.</param>
        /// <param name="arg1">An <c>Object</c> to format.</param>
        /// <param name="arg2">An <c>Object</c> to format.</param>
        public void FatalFormat(string format, object arg0, object arg1, object arg2)
        {
            if (EnableLog)
            {
                log.FatalFormat(format, arg0, arg1, arg2);
            }
        }

        /// <summary>
        /// Log a message at INFO level with the given message.
        /// </summary>
        /// <param name="message">The message to log.</param>
        public void Info(object message)
        {
            if (EnableLog)
            {
                log.Info(message);
            }
        }

        /// <summary>
        /// Log a message and exception at INFO level with the given message.
        /// and exception.
        /// </summary>
        /// <param name="message">The message to log.</param>
        /// <param name="exception">The exception to include with the <paramref name="message" />.</param>
        public void Info(object message, Exception exception)
        {
            if (EnableLog)
            {
                log.Info(message, exception);
            }
        }

        /// <summary>
        /// Log a formatted message string with the INFO level.
        /// </summary>
        /// <param name="format">The format string (<see cref="M:string.Format(System.IFormatProvider,string,object[])" />).</param>
        /// <param name="arg0">An <c>Object</c> to format.</param>
        public void InfoFormat(string format, object arg0)
        {
            if (EnableLog)
            {
                log.InfoFormat(format, arg0);
            }
        }

        /// <summary>
        /// Log a formatted message string with the INFO level.
        /// </summary>
        /// <param name="format">The format string (<see cref="M:string.Format(System.IFormatProvider,string,object[])" />).</param>
        /// <param name="args">An array of objects to format.</param>
        public void InfoFormat(string format, params object[] args)
        {
            if (EnableLog)
            {
                log.InfoFormat(format, args);
            }
        }

        /// <summary>
        /// Log a formatted message string with the INFO level.
        /// </summary>
        /// <param name="provider">An <see cref="T:System.IFormatProvider" />
        /// that supplies culture-specific formatting information.</param>
        /// <param name="format">The format string (<see cref="M:string.Format(System.IFormatProvider,string,object[])" />).</param>
        /// <param name="args">An array of objects to format.</param>
        public void InfoFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (EnableLog)
            {
                log.InfoFormat(provider, format, args);
            }
        }

        /// <summary>
        /// Log a formatted message string with the INFO level.
        /// </summary>
        /// <param name="format">The format string (<see cref="M:string.Format(System.IFormatProvider,string,object[])" />).</param>
        /// <param name="arg0">An <c>Object</c> to format.</param>
        /// <param name="arg1">An <c>Object</c> to format.</param>
        public void InfoFormat(string format, object arg0, object arg1)
        {
            if (EnableLog)
            {
                log.InfoFormat(format, arg0, arg1);
            }
        }

        /// <summary>
        /// Log a formatted message string with the INFO level.
        /// </summary>
        /// <param name="format">The format string (<see cref="M:string.Format(System.IFormatProvider,string,object[])" />).</param>
        /// <param name="arg0">An <c>Object</c> to format.</param>
        /// <param name="arg1">An <c>Object</c> to format.</param>
        /// <param name="arg2">An <c>Object</c> to format.</param>
        public void InfoFormat(string format, object arg0, object arg1, object arg2)
        {
            if (EnableLog)
            {
                log.InfoFormat(format, arg0, arg1, arg2);
            }
        }

        /// <summary>
        /// Log a message at WARN level with the given message.
        /// </summary>
        /// <param name="message">The message to log.</param>
        public void Warn(object message)
        {
            if (EnableLog)
            {
                log.Warn(message);
            }
        }

        /// <summary>
        /// Log a message and exception at WARN level with the given message.
        /// and exception.
        /// </summary>
        /// <param name="message">The message to log.</param>
        /// <param name="exception">The exception to include with the <paramref name="message" />.</param>
        public void Warn(object message, Exception exception)
        {
            if (EnableLog)
            {
                log.Warn(message, exception);
            }
        }

        /// <summary>
        /// Log a formatted message string with the WARN level.
        /// </summary>
        /// <param name="format">The format string (<see cref="M:string.Format(System.IFormatProvider,string,object[])" />).</param>
        /// <param name="arg0">An <c>Object</c> to format.</param>
        public void WarnFormat(string format, object arg0)
        {
            if (EnableLog)
            {
                log.WarnFormat(format, arg0);
            }
        }

        /// <summary>
        /// Log a formatted message string with the WARN level.
        /// </summary>
        /// <param name="format">The format string (<see cref="M:string.Format(System.IFormatProvider,string,object[])" />).</param>
        /// <param name="args">An array of objects to format.</param>
        public void WarnFormat(string format, params object[] args)
        {
            if (EnableLog)
            {
                log.WarnFormat(format, args);
            }
        }

        /// <summary>
        /// Log a formatted message string with the WARN level.
        /// </summary>
        /// <param name="provider">An <see cref="T:System.IFormatProvider" />
        /// that supplies culture-specific formatting information.</param>
        /// <param name="format">The format string (<see cref="M:string.Format(System.IFormatProvider,string,object[])" />).</param>
        /// <param name="args">An array of objects to format.</param>
        public void WarnFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (EnableLog)
            {
                log.WarnFormat(provider, format, args);
            }
        }

        /// <summary>
        /// Log a formatted message string with the WARN level.
        /// </summary>
        /// <param name="format">The format string (<see cref="M:string.Format(System.IFormatProvider,string,object[])" />).</param>
        /// <param name="arg0">An <c>Object</c> to format.</param>
        /// <param name="arg1">An <c>Object</c> to format.</param>
        public void WarnFormat(string format, object arg0, object arg1)
        {
            if (EnableLog)
            {
                log.WarnFormat(format, arg0, arg1);
            }
        }

        /// <summary>
        /// Log a formatted message string with the WARN level.
        /// </summary>
        /// <param name="format">The format string (<see cref="M:string.Format(System.IFormatProvider,string,object[])" />).</param>
        /// <param name="arg0">An <c>Object</c> to format.</param>
        /// <param name="arg1">An <c>Object</c> to format.</param>
        /// <param name="arg2">An <c>Object</c> to format.</param>
        public void WarnFormat(string format, object arg0, object arg1, object arg2)
        {
            if (EnableLog)
            {
                log.WarnFormat(format, arg0, arg1, arg2);
            }
        }

        /// <summary>
        /// Create a new stream attached to a file within the Logger's logPath.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>A new output stream that writes to fileName.</returns>
        public Stream OutputFile(string fileName)
        {
            // Both flags are needed: log is non-null only with logging on, and dumps are wanted
            // only at All.
            if (EnableLog && _all)
            {
                // Each logger gets its own subfolder under LogPath, named by the logger.
                string outputFolderPath = Path.Combine(LogPath, log.Logger.Name);
                if (!Directory.Exists(outputFolderPath))
                {
                    Directory.CreateDirectory(outputFolderPath);
                }

                string filePath = Path.Combine(outputFolderPath, fileName);
                // File.Create overwrites an existing file of the same name; the caller owns and
                // must close the stream.
                return File.Create(filePath);
            }

            // Stream.Null lets callers write the same way whether or not output is enabled.
            return Stream.Null;
        }

        /// <summary>
        /// Deletes old log file in the log folder.
        /// </summary>
        /// <param name="logPath">The log path.</param>
        /// <param name="dayLimit">The day limit.</param>
        public static void DeleteOldLogs(string logPath, int dayLimit)
        {
            try
            {
                // Zero or a negative limit turns pruning off.
                if (dayLimit <= 0)
                {
                    return;
                }

                var moreFiles = Directory.EnumerateFiles(logPath, "caldador-log*");
                // Also removes files starting "LFControlInformation", not only this tool's own
                // logs.
                var oldFiles = Directory.EnumerateFiles(logPath, "LFControlInformation*");

                // Union removes any path both patterns return, so no file is deleted twice.
                var files = moreFiles.Union(oldFiles);

                if (files != null)
                {
                    foreach (var f in files)
                    {
                        FileInfo fileInfo = new FileInfo(f);
                        // Compares last write time, so a file still being written stays, e.g.
                        // limit 7 deletes files untouched for over seven days.
                        if (fileInfo.LastWriteTime < DateTime.Now.AddDays(-dayLimit))
                        {
                            fileInfo.Delete();
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}
