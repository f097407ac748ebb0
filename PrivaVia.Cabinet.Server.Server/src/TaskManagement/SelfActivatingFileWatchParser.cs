/*
 * Debounces file-change notifications for a parser and then re-parses it on a timer thread inside
 * a database transaction. Every change restarts a two-second single-shot timer, so a parse begins
 * only after changes have stopped for two seconds. The static constructor wires the timer and the
 * base class change event, and a subclass must set GenericInstance before changes are acted on.
 */
using PrivaVia.Database;
using PrivaVia.Log;
using System;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    /// <summary>
    /// When the parser files are modified, a 2 second timer starts (reset on new file changes). When the timer ends, the file is set to be refreshed and parsed again. 
    /// Subscribes to onFilesChanged
    /// </summary>
    public abstract class SelfActivatingFileWatchParser<K, V> : FileWatchParser<K, V>
    {
        static ILog Logger = LogManager.GetLogger(typeof(SelfActivatingFileWatchParser<K, V>));


        /// <summary>
        /// Statics in a generic class exist once per closed type, so each K, V pair has its own
        /// instance, timer and subscription.
        /// </summary>
        protected static SelfActivatingFileWatchParser<K, V> GenericInstance { get; set; }

        static System.Timers.Timer FileWatcherTimer { get; set; }

        static SelfActivatingFileWatchParser()
        {
            SetupFileWatchTimer();
            OnFilesChanged += SelfActivatingFileWatchParser_OnFilesChanged;
        }

        static void SetupFileWatchTimer()
        {
            FileWatcherTimer = new System.Timers.Timer();
            FileWatcherTimer.Interval = new TimeSpan(
                hours: 0,
                minutes: 0,
                seconds: 2).TotalMilliseconds;
            // Fires once per Start, so one burst of changes yields one parse.
            FileWatcherTimer.AutoReset = false;
            FileWatcherTimer.Elapsed += FileWatcherTimer_Callback;
        }

        static void SelfActivatingFileWatchParser_OnFilesChanged(object sender, OnFilesChangedArgs e)
        {
            // Changes arriving before a subclass assigns GenericInstance are ignored.
            if (GenericInstance == null) return;

            Logger.Debug($"File change for {typeof(V).Name} ({e.FileName}) detected, parsing when stable");
            ParseWhenStable();
        }

        static void ParseWhenStable()
        {
            // Stop then Start restarts the countdown: with changes at 0 s and 1.5 s, parsing
            // starts at 3.5 s.
            FileWatcherTimer.Stop();
            FileWatcherTimer.Start();
        }

        static void FileWatcherTimer_Callback(object sender, EventArgs args)
        {

            DateTime start = DateTime.Now;
            Logger.Debug("Parsing started for " + typeof(V).Name + ".");

            try
            {
                // Elapsed runs on a thread-pool thread, which needs its own connection; the
                // finally block closes it even if parsing throws.
                DBHandler.StartThreadConnection();

                new TransactionHelper().RunInTransactionHelper(() =>
                    GenericInstance.ParseIfNotCached()
                );
            }
            finally
            {
                DBHandler.CloseThreadConnection();
            }

            var finish = DateTime.Now;
            Logger.Debug($"Done parsing {typeof(V).Name}, time elapsed: {(long)(finish - start).TotalMilliseconds}");
        }
    }
}
