using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace PrivaVia.Base
{
    /// <summary>
    /// An example of a default text logger.
    /// To be used in instances without deeper knowledge of the context, thus, the structure of the log lines is virtually undefined.
    /// <para>
    /// On the other hand, if deeper knowledge of both the respective contexts, and this project, PrivaVia.Base, 
    /// the one described goal can be overrided given the flexibility of the summarized implementation.
    /// </para><para>
    /// This logger is thread safe, with locked read/write from/to log line buffer, given write intervals '<see cref="WriteTimeIntervalInMilliSec"/>',
    /// configurable by consumer code.
    /// </para>
    /// </summary>
    public class TextLoggerBase
    {
        /// <summary>
        /// The default separator char.
        /// </summary>
        public const string LineItemSeparatorDefault = ";";
        /// <summary>
        /// The default write time interval in milli sec.
        /// </summary>
        public const int WriteTimeIntervalInMilliSecDefault = 1000;

        /// <summary>
        /// The singleton!
        /// </summary>
        private static TextLoggerBase _theLogger = null;

        /// <summary>
        /// Buffer of entries bound for one file path; the key in _logFiles and LogFileName are the
        /// same string.
        /// </summary>
        private class LogFile
        {
            public string LogFileName { get; set; }
            public List<LogEntry> LogEntries { get; set; }

            public LogFile(string logFileName)
            {
                LogFileName = logFileName;
                LogEntries = new List<LogEntry>();
            }
        }

        /// <summary>
        /// One formatted line. PendingWrite marks it as taken by a flush in progress, and
        /// WrittenToFile marks it as persisted. Both start false.
        /// </summary>
        private class LogEntry
        {
            public string LogFileName { get; set; }
            public DateTime Timestamp { get; set; }
            public LogLevel Level { get; set; }
            public string LogLine { get; set; }
            public bool PendingWrite { get; set; }
            public bool WrittenToFile { get; set; }

            public LogEntry(string logFileName, DateTime timestamp, LogLevel level, string logLine)
            {
                LogFileName = logFileName;
                Timestamp = timestamp;
                Level = level;
                LogLine = logLine;
                PendingWrite = false;
                WrittenToFile = false;
            }
        }

        /// <summary>
        /// An int enum value; log lines with a level below the logger's level are not written.
        /// <para>
        /// Supports 5 discrete log levels - not as simple as in the LogType, or EventType, enum - both which otherwise inspired therein.
        /// </para>
        /// </summary>
        public enum LogLevel
        {
            ///<summary>
            ///No level set.
            ///</summary>
            NotSet = 0,

            ///<summary>
            ///An event containing information of low-level information.
            ///</summary>
            Debug = 10,

            ///<summary>
            ///An event containing information useful when troubleshooting.
            ///</summary>
            Info = 20,

            ///<summary>
            ///An event that is anomalous and may be worthy of additional investigation.
            ///</summary>
            Warning = 30,

            ///<summary>
            ///An event of greater importance.
            ///</summary>
            Error = 40
        }

        #region TextLoggerBase data

        /// <summary>
        /// A Mutex rather than a lock statement. The timer thread and direct-write callers both run
        /// HandleLogWriteTimerCallback, and each must see a consistent _logFiles and timer state.
        /// </summary>
        private Mutex _loggerLock;							// Lock avoid compete between manual persist call and timer persist call.
        private LogLevel _logLevel;
        private System.Threading.Timer _logWriteTimer = null;

        private bool _useLogWriteTimer;
        private bool _logWriteTimerActive;
        private int _writeTimeIntervalInMilliSec;

        /// <summary>
        /// Keyed by the resolved file name, after the date mask is applied, so one mask yields a
        /// new key whenever its date text changes.
        /// </summary>
        private Dictionary<string, LogFile> _logFiles;

        #endregion

        #region Properties

        /// <summary>
        /// A singleton instance of the text logger class (effectively held as a static read/write object).
        /// </summary>
        public static TextLoggerBase Current { get { return _theLogger; } }

        /// <summary>
        /// Treat like a normal C# property.
        /// </summary>
        /// <value>Read/write LogLevel enum'ed item.</value>
        public LogLevel Level
        {
            // Read under the mutex so a concurrent setter cannot interleave. WriteLine compares
            // against _logLevel while holding the same mutex.
            get
            {
                _loggerLock.WaitOne();

                try
                {
                    return (_logLevel);
                }
                finally
                {
                    _loggerLock.ReleaseMutex();
                }
            }
            set
            {
                _loggerLock.WaitOne();

                try
                {
                    _logLevel = value;
                }
                finally
                {
                    _loggerLock.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Treat like a normal C# property.
        /// </summary>
        /// <value>Read/write interval in milliseconds at which the log lines held in buffer are flushed/written to file.</value>
        public int WriteTimeIntervalInMilliSec
        {
            get
            {
                int retVal = 0;

                _loggerLock.WaitOne();

                try
                {
                    retVal = _writeTimeIntervalInMilliSec;
                }
                finally
                {
                    _loggerLock.ReleaseMutex();
                }

                return (retVal);
            }
            // Reschedules a running timer at once with the new period. When the timer is idle, the
            // value is only stored and is used on the next start.
            set
            {
                _loggerLock.WaitOne();

                try
                {
                   _writeTimeIntervalInMilliSec = value;

                    // Calling Change only while active keeps an idle timer stopped. Otherwise a
                    // write-free period would cause empty callbacks.
                    if (_logWriteTimerActive)
                        _logWriteTimer.Change(_writeTimeIntervalInMilliSec, _writeTimeIntervalInMilliSec);
                }
                finally
                {
                    _loggerLock.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Read only! Treat like a normal C# property.
        /// </summary>
        /// <value>Read only bool value flag, false by default.</value>
        public bool DirectWriteMode
        {
            get
            {
                bool retVal = false;

                _loggerLock.WaitOne();

                try
                {
                    // Direct mode is simply the absence of the timer flag. No separate state is
                    // kept.
                    retVal = !_useLogWriteTimer;
                }
                finally
                {
                    _loggerLock.ReleaseMutex();
                }

                return (retVal);
            }
        }

        #endregion

        #region internals

        /// <summary>
        /// The singleton logger's constructor!
        /// </summary>
        static TextLoggerBase()
        {
            // The static constructor builds the single instance before Current is first read, so
            // Current is never null.
            _theLogger = new TextLoggerBase();
        }

        /// <summary>
        /// Init member data.
        /// </summary>
        private void InitData()
        {
            _logFiles = new Dictionary<string, LogFile>();
            // Created with Infinite due time and period, so it never fires until WriteLine or
            // ActivateIndirectWriteMode starts it.
            _logWriteTimer = new Timer(new TimerCallback(HandleLogWriteTimerCallback), null, Timeout.Infinite, Timeout.Infinite);
            _logWriteTimerActive = false;

            _useLogWriteTimer = true;
            _writeTimeIntervalInMilliSec = WriteTimeIntervalInMilliSecDefault;
            // Default threshold is Info. Debug and NotSet lines are dropped until Level is
            // lowered.
            _logLevel = LogLevel.Info;
        }

        /// <summary>
        /// The singleton logger's private constructor!
        /// </summary>
        private TextLoggerBase()
        {
            // Created unowned (false) so the first WaitOne by any thread succeeds.
            _loggerLock = new Mutex(false);
            InitData();
        }

        /// <summary>
        /// Appends only entries flagged PendingWrite. Returns true for an empty list and also when
        /// the writer was opened, even if writing then threw, because the catch swallows errors and
        /// the flag is set in finally.
        /// </summary>
        private bool PersistLogLines(LogFile logToWrite)
        {
            bool wroteLogFile = false;

            // Nothing to write counts as success, so the caller's marking loop is a no-op.
            if (logToWrite.LogEntries.Count == 0)
                return (true);

            StringBuilder sbAllLogLines = new StringBuilder();
            StreamWriter sw = null;

            try
            {
                // An empty directory part means a bare file name relative to the current
                // directory, and no folder is created for it.
                if (string.IsNullOrEmpty(Path.GetDirectoryName(logToWrite.LogFileName)) == false && Directory.Exists(Path.GetDirectoryName(logToWrite.LogFileName)) == false)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(logToWrite.LogFileName));
                }
                // Append mode, so every flush adds to the file rather than replacing it.
                sw = new StreamWriter(logToWrite.LogFileName, true);

                foreach (LogEntry log in logToWrite.LogEntries)
                {
                    if (log.PendingWrite)
                    {
                        // All lines are joined first and written with one Write call, which keeps
                        // a batch together in the file.
                        sbAllLogLines.Append(log.LogLine + sw.NewLine);
                    }
                }

                sw.Write(sbAllLogLines.ToString());
                sw.Flush();
            }
            catch
            {
            }
            finally
            {
                try
                {
                    if (sw != null)
                    {
                        sw.Close();
                        // Success is reported only once Close has returned. If opening the file
                        // threw, sw stays null and this stays false.
                        wroteLogFile = true;
                        Debug.WriteLine(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff 'GMT' ") + "ManagedThreadId=" + Thread.CurrentThread.ManagedThreadId.ToString() + " Noof log lines written: " + logToWrite.LogEntries.Count.ToString());
                    }
                }
                catch { }
            }

            return (wroteLogFile);
        }

        /// <summary>
        /// Always returns true. Per-file results only decide which entries get marked
        /// WrittenToFile.
        /// </summary>
        private bool PersistLogLines(List<LogFile> logsToWrite)
        {
            bool wroteLogFile = false;


            foreach (LogFile log in logsToWrite)
            {
                // A failed file leaves its entries unmarked, and UpdateWriteQueue later clears
                // their PendingWrite so the next flush retries them.
                wroteLogFile = PersistLogLines(log);

                if (wroteLogFile)
                {
                    foreach (LogEntry logLine in log.LogEntries)
                    {
                        if (logLine.PendingWrite)
                        {
                            logLine.PendingWrite = false;
                            logLine.WrittenToFile = true;
                        }
                    }
                }
                Debug.WriteLine(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff 'GMT' ") + "ManagedThreadId=" + Thread.CurrentThread.ManagedThreadId.ToString() + " PersistLogLines() returned " + wroteLogFile.ToString());
            }

            return (true);
        }

        /// <summary>
        /// The system binds the timer to the internal log writer function in the constructor.
        /// </summary>
        /// <param name="data">auto generated, ignored</param>
        private void HandleLogWriteTimerCallback(object data)
        {
            List<LogFile> logsToWrite;

            _loggerLock.WaitOne();

            try
            {
                // Marks the snapshot entries PendingWrite, so a concurrent flush will not pick
                // them up a second time.
                logsToWrite = GetLogEntriesToWrite();

                // In direct mode the timer is stopped on every pass. This also covers a timer tick
                // that was already queued when direct mode was switched on.
                if (_useLogWriteTimer == false)
                {
                    _logWriteTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    _logWriteTimerActive = false;

                    // Returns early only in direct mode. In timer mode an empty snapshot still
                    // falls through to the stop-timer check below.
                    if (logsToWrite.Count == 0)
                        return;
                }
            }
            finally
            {
                _loggerLock.ReleaseMutex();
            }

            DateTime startWrite = DateTime.UtcNow;

            // Runs without the mutex. New WriteLine calls may add entries meanwhile, and those
            // stay unflagged for the next cycle.
            bool wroteLogFile = PersistLogLines(logsToWrite);

            if (wroteLogFile)
            {
                TimeSpan writeTime = (DateTime.UtcNow.Subtract(startWrite));
                Debug.WriteLine(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff 'GMT' ") + "ManagedThreadId=" + Thread.CurrentThread.ManagedThreadId.ToString() + " Write time (ms): " + writeTime.TotalMilliseconds.ToString());
            }

            _loggerLock.WaitOne();

            try
            {
                // Must run under the mutex because it mutates the shared _logFiles lists that
                // WriteLine appends to.
                UpdateWriteQueue (logsToWrite) ;

                // When the buffer is empty in timer mode, the timer is stopped and WriteLine
                // restarts it on the next line. This avoids idle ticks.
                if (_useLogWriteTimer && _logFiles.Count == 0)
                {
                    _logWriteTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    _logWriteTimerActive = false;
                }
            }
            finally
            {
                _loggerLock.ReleaseMutex();
            }
        }

        /// <summary>
        /// The snapshot holds the same LogEntry objects as the live lists, so the flags set during
        /// the write can be seen here.
        /// </summary>
        private void UpdateWriteQueue(List<LogFile> logsToWrite)
        {
            foreach (LogFile logWritten in logsToWrite)
            {
                if (_logFiles.ContainsKey(logWritten.LogFileName))
                {
                    foreach (LogEntry logLine in logWritten.LogEntries)
                    {
                        if (logLine.WrittenToFile)
                        {
                            // The removal targets the live list while the loop walks the snapshot
                            // list, which is a separate list object.
                            _logFiles[logWritten.LogFileName].LogEntries.Remove(logLine);
                        }
                        else
                        {
                            if (logLine.PendingWrite)
                            {
                                // Unwritten entries go back to unflagged so the next
                                // GetLogEntriesToWrite selects them again.
                                logLine.PendingWrite = false;
                            }
                        }
                    }

                    if (_logFiles[logWritten.LogFileName].LogEntries.Count == 0)
                    {
                        // Empty files are dropped so that _logFiles.Count == 0 can signal that the
                        // timer may stop.
                        _logFiles.Remove(logWritten.LogFileName);
                    }
                }
            }
        }
        
        /// <summary>
        /// Must be called under the mutex. If no file has new entries, the result is empty, even
        /// though the loop added one LogFile per key.
        /// </summary>
        private List<LogFile> GetLogEntriesToWrite()
        {
            List<LogFile> logsToWrite = new List<LogFile>();
            bool noLogEntriesToWrite = true;

            foreach (LogFile log in _logFiles.Values)
            {
                LogFile logToWrite = new LogFile(log.LogFileName);
                logsToWrite.Add(logToWrite);

                foreach (LogEntry logLine in log.LogEntries)
                {
                    // Skips entries already written or already claimed by a flush still in
                    // progress.
                    if ((logLine.WrittenToFile == false) && (logLine.PendingWrite == false))
                    {
                        logLine.PendingWrite = true;
                        logToWrite.LogEntries.Add(logLine);
                        noLogEntriesToWrite = false;
                    }
                }
            }

            if (noLogEntriesToWrite)
            {
                logsToWrite.Clear();
            }
            return (logsToWrite);
        }

        /// <summary>
        /// Make sure the format is acceptable for the call to DateTime.ToString()!
        /// </summary>
        private string ReplaceFileNameMask(DateTime timestamp, string fileNameMask)
        {
            // \w+ matches letters, digits and underscore only, so formats with '-' or ':' inside
            // the percent signs do not match and are left literal.
            Regex regex = new Regex(@"%(?<DATE>\w+)%");
            Match match = regex.Match(fileNameMask);

            if (match.Success)
            {
                if (match.Groups["DATE"].Success)
                {
                    string retVal = regex.Replace(fileNameMask, m => timestamp.ToString(m.Groups["DATE"].Value));
                    return (retVal);
                }
            }

            return (fileNameMask);
        }
        #endregion

        /// <summary>
        /// Use when you want control over when to log.
        /// </summary>
        public void ActivateDirectWriteMode()
        {
            _loggerLock.WaitOne();

            try
            {
                // The flag is set first, so the call below sees direct mode, stops the timer and
                // flushes whatever is buffered.
                _useLogWriteTimer = false;
            }
            finally
            {
                _loggerLock.ReleaseMutex();
            }

            HandleLogWriteTimerCallback(null);
        }

        /// <summary>
        /// Use when you want to defer logging. The timer interval is determined by WriteTimeIntervalInMilliSec.
        /// </summary>
        public void ActivateIndirectWriteMode()
        {
            _loggerLock.WaitOne();

            try
            {
                _useLogWriteTimer = true;
                // Calls the property getter, which takes the mutex again. This works because a
                // Mutex may be reacquired by the thread that owns it.
                _logWriteTimer.Change(WriteTimeIntervalInMilliSec, WriteTimeIntervalInMilliSec);
                _logWriteTimerActive = true;
            }
            finally
            {
                _loggerLock.ReleaseMutex();
            }
        }

        /// <summary>
        /// Writes a log line of 'salted' log lines, with a body of its own
        /// If '<see cref="TextLoggerBase.DirectWriteMode"/>' is ON, then, all log lines are written to their respective log files. If it's OFF, however, the log lines are held in memory till either the
        /// '<see cref="WriteTimeIntervalInMilliSec"/>' is met, or '<see cref="ActivateDirectWriteMode()"/>' has been called.
        /// </summary>
        /// <param name="logLevel">LogLevel enum member.</param>
        /// <param name="logFileNameMask">string - can be a filename alone, or a full path.</param>
        /// <param name="lineItems">IEnumerable&lt;string&gt; of the line items, typically from the individual lines in the string.Split(char), but could be from anything really!</param>
        /// <param name="itemSeparator">string - use the LineItemSeparatorDefault consts value as default, or as a guess.</param>
        public void WriteLine(LogLevel logLevel, string logFileNameMask, IEnumerable<string> lineItems, string itemSeparator)
        {
            // UTC is used both for the line prefix and for resolving the file name mask, so the
            // date in a file name follows UTC, not local time.
            DateTime timestamp = DateTime.UtcNow;

            string threadId = "{" + Thread.CurrentThread.ManagedThreadId.ToString() + "}";
            string logLevelStr = "[" + logLevel.ToString() + "]";

            // Example prefix with ";": "2024-03-05 10:15:00.123 GMT;[Info];{7};" followed by the
            // joined items.
            string logFrontEnd = timestamp.ToString("yyyy-MM-dd HH:mm:ss.fff 'GMT'") + itemSeparator
                                    + logLevelStr + itemSeparator + threadId + itemSeparator;

            // -- Build the message body, more 'salt'!
            LogEntry log = new LogEntry(null, timestamp, logLevel, logFrontEnd + string.Join(itemSeparator, lineItems.ToArray()));

            // The mask is resolved before locking, since the regex and formatting need no shared
            // state.
            log.LogFileName = ReplaceFileNameMask(log.Timestamp, logFileNameMask);

            _loggerLock.WaitOne();

            try
            {
                // The level filter runs after formatting, so dropped lines still pay the
                // formatting cost.
                if (log.Level < _logLevel)
                {
                    return;
                }

                if (_logFiles.ContainsKey(log.LogFileName) == false)
                    _logFiles.Add(log.LogFileName, new LogFile(log.LogFileName));

                _logFiles[log.LogFileName].LogEntries.Add(log);

                // In timer mode the method returns after buffering. The flush below runs only in
                // direct mode, after the mutex is released.
                if (_useLogWriteTimer == true)
                {
                    if (_logWriteTimerActive == false)
                    {
                        _logWriteTimer.Change(WriteTimeIntervalInMilliSec, WriteTimeIntervalInMilliSec);
                        _logWriteTimerActive = true;
                    }
                    return;
                }
            }
            finally
            {
                _loggerLock.ReleaseMutex();
            }

            // In direct write mode the timer is not used, hence we call the write method ourselves!
            HandleLogWriteTimerCallback(null);
        }

        /// <summary>
        /// Writes a log line of 'salted' log lines, with a body of its own - using the default, global LineItemSeparatorDefault member in this class!
        /// If '<see cref="TextLoggerBase.DirectWriteMode"/>' is ON, then, all log lines are written to their respective log files. If it's OFF, however, the log lines are held in memory till either the
        /// '<see cref="WriteTimeIntervalInMilliSec"/>' is met, or '<see cref="ActivateDirectWriteMode()"/>' has been called.
        /// </summary>
        /// <remarks>Just a convenience overload of the real method signature!</remarks>
        /// <param name="logLevel">LogLevel enum member.</param>
        /// <param name="logFileNameMask">string - can be a filename alone, or a full path.</param>
        /// <param name="lineItems">IEnumerable&lt;string&gt; of the line items, typically from the individual lines in the string.Split(char), but could be from anything really!</param>
        public void WriteLine(LogLevel logLevel, string logFileNameMask, IEnumerable<string> lineItems)
        {
            WriteLine(logLevel, logFileNameMask, lineItems, LineItemSeparatorDefault);
        }

        /// <summary>
        /// Same things as above, but for just a single string - using the default, global LineItemSeparatorDefault member in this class!
        /// If '<see cref="TextLoggerBase.DirectWriteMode"/>' is ON, then, all log lines are written to their respective log files. If it's OFF, however, the log lines are held in memory till either the
        /// '<see cref="WriteTimeIntervalInMilliSec"/>' is met, or '<see cref="ActivateDirectWriteMode()"/>' has been called.
        /// </summary>
        /// <remarks>Just a convenience overload of the real method signature!</remarks>
        /// <param name="logLevel">LogLevel enum member.</param>
        /// <param name="logFileNameMask">string - can be a filename alone, or a full path.</param>
        /// <param name="line">string - the line to log with a blank front-matter that will provide for the correct item separation from front to tail.</param>
        public void WriteLine(LogLevel logLevel, string logFileNameMask, string line)
        {
            WriteLine(logLevel, logFileNameMask, new string[] { line });
        }

        /// <summary>
        /// Same things as above, but for just a single string!
        /// If '<see cref="TextLoggerBase.DirectWriteMode"/>' is ON, then, all log lines are written to their respective log files. If it's OFF, however, the log lines are held in memory till either the
        /// '<see cref="WriteTimeIntervalInMilliSec"/>' is met, or '<see cref="ActivateDirectWriteMode()"/>' has been called.
        /// <para>
        /// It's kind of expected that this method would be using a static member, and is thus thread safe, too.
        /// </para>
        /// </summary>
        /// <remarks>Just a convenience overload of the real method signature - uses the default LogLevel.NotSet - you probably should have written your own, and only used the kind of this that uses the '
        /// default LineItemSeparatorDefault member in this class!</remarks>
        /// <param name="logFileNameMask">string - can be a filename alone, or a full path.</param>
        /// <param name="line">string - the line to log with a blank front-matter that will provide for the correct item separation from front to tail.</param>
        public void WriteLine(string logFileNameMask, string line)
        {
            // NotSet is 0, below every other level, so this overload writes only when Level is
            // NotSet. With the default Info threshold it writes nothing.
            WriteLine(LogLevel.NotSet, logFileNameMask, new string[] { line });
        }
    }
}
