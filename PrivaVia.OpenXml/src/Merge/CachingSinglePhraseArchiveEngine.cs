/*
 * Holds one process-wide SinglePhraseArchiveEngine, built lazily from the PhrasePath app setting
 * and discarded when the phrase file changes so the next access rebuilds it. The first build also
 * starts a file watcher on that path. Change, create, delete and rename events each restart a 500
 * ms one-shot timer, so a burst of events leads to a single callback once they stop. The callback
 * disposes the current engine if one was built and swaps in a new Lazy that builds without
 * starting another watcher.
 */
using System;
using System.IO;
using System.Threading;
using PrivaVia.Log;

namespace PrivaVia.OpenXml.Merge
{
    /// <summary>
    /// Static phrase manager which ensures that the phrase file is only parsed once and reruns the parsing if the phrase-file is changed.
    /// </summary>
    public sealed class CachingSinglePhraseArchiveEngine
    {
        public static readonly Utility.AppSetting<string> PhrasePath = new Utility.AppSetting<string>("PhrasePath", defaultValue: null);

        /// <summary>
        /// Only this first Lazy starts the file watch; replacements built after a change use
        /// BuildPhaseEngine, so the watcher is not duplicated.
        /// </summary>
        private static Lazy<SinglePhraseArchiveEngine> phraseEngine = new Lazy<SinglePhraseArchiveEngine>(BuildPhraseEngineAndStartFileWatch);

        private CachingSinglePhraseArchiveEngine()
        {
        }

        /// <summary>
        /// Can be null when PhrasePath is empty, and callers must handle that.
        /// </summary>
        public static SinglePhraseArchiveEngine Instance
        {
            get
            {
                return phraseEngine.Value;
            }
        }

        private static SinglePhraseArchiveEngine BuildPhaseEngine()
        {
            // With no path there is no engine and no file watch at all.
            if (string.IsNullOrEmpty(PhrasePath)) return null;
            return new SinglePhraseArchiveEngine(PhrasePath);
        }

        private static SinglePhraseArchiveEngine BuildPhraseEngineAndStartFileWatch()
        {
            var engine = BuildPhaseEngine();
            if (engine != null)
            {
                logger.DebugFormat("Watching for changes to {0}", PhrasePath);
                ConfigFileWatch.StartWatching(new FileInfo(PhrasePath), OnPhraseFileChanged);
            }
            return engine;
        }


        class ConfigFileWatch
        {
            public static ConfigFileWatch StartWatching(FileInfo file, Action onFileChanged)
            {
                return new ConfigFileWatch(file, onFileChanged);
            }

            public void StopWatching()
            {
                watcher.EnableRaisingEvents = false;
            }


            private readonly FileInfo file;
            private readonly Action onFileChanged;
            private readonly FileSystemWatcher watcher;
            private readonly Timer timer;
            private const int timeout = 500;

            private ConfigFileWatch(FileInfo file, Action onFileChanged)
            {
                this.file = file;
                this.onFileChanged = onFileChanged;
                watcher = new FileSystemWatcher();
                watcher.Path = file.DirectoryName;
                watcher.Filter = file.Name;
                watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.CreationTime;
                watcher.Changed += watcher_Changed;
                watcher.Created += watcher_Changed;
                watcher.Deleted += watcher_Changed;
                watcher.Renamed += watcher_Renamed;
                watcher.EnableRaisingEvents = true;
                // The timer starts disarmed and fires only after a watcher event arms it.
                timer = new Timer(OnTimerElapsed, null, Timeout.Infinite, Timeout.Infinite);

            }

            void watcher_Renamed(object sender, RenamedEventArgs e)
            {
                logger.DebugFormat("File {0} changed", file.FullName);
                // Each event pushes the due time back to 500 ms from now, with no repeat.
                timer.Change(timeout, Timeout.Infinite);
            }

            void watcher_Changed(object sender, FileSystemEventArgs e)
            {
                logger.DebugFormat("File {0} changed", file.FullName, e.ChangeType);
                timer.Change(timeout, Timeout.Infinite);
            }

            /// <summary>
            /// Runs on a timer thread, not on the thread that raised the file event.
            /// </summary>
            void OnTimerElapsed(object state)
            {
                onFileChanged();
            }

            static readonly ILog logger = LogManager.GetLogger(typeof(ConfigFileWatch));
        }

        private static void OnPhraseFileChanged()
        {
            logger.DebugFormat("Phrase-file {0} changed, reset phrase-repository (the file is parsed on next merge-request)", PhrasePath);
            // IsValueCreated keeps Instance from building a new engine here just to dispose it.
            if (phraseEngine.IsValueCreated) Instance.Dispose();
            phraseEngine = new Lazy<SinglePhraseArchiveEngine>(BuildPhaseEngine);
        }

        static readonly ILog logger = LogManager.GetLogger(typeof(CachingSinglePhraseArchiveEngine));
    }
}
