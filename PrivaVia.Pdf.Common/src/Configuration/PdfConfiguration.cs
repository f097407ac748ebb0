/*
 * Declares the process-wide settings for PDF worker processes. Each setting has a key, a typed
 * default and trimming enabled. Settings whose key ends in Seconds or Minutes hold a whole number
 * that a lambda turns into a TimeSpan. Debug and health-check settings share the Pdf.Debug and
 * Pdf.HealthChecking key prefixes. The temporary resources path is the one setting with custom
 * logic: it normalizes the configured value to a full path, and it fetches its default from the
 * dependency container only when the default is first needed.
 */
using System;
using PrivaVia.FileHandling;
using PrivaVia.Utility;
using static PrivaVia.Utility.AppSetting;

namespace PrivaVia.Pdf.Common.Configuration
{
	public static class PdfConfiguration
    {
        /// <summary>
        /// Defaults to OnDemand when the key is absent.
        /// </summary>
        public static readonly AppSetting<WorkerProcessStrategyType> WorkerProcessStrategy =
           new AppSetting<WorkerProcessStrategyType>("Pdf.WorkerProcessStrategy", WorkerProcessStrategyType.OnDemand, trim: TrimSetting.EnableTrim);

        public static readonly AppSetting<TimeSpan> StartNewWorkerProcessDelay =
           new AppSetting<TimeSpan>("Pdf.StartNewWorkerProcessDelay", TimeSpan.Zero, trim: TrimSetting.EnableTrim);

        public static readonly AppSetting<TimeSpan> WorkerInactiveTimespan =
          new AppSetting<TimeSpan>("Pdf.WorkerInactiveTimespan", TimeSpan.FromMinutes(30), trim: TrimSetting.EnableTrim);

        /// <summary>
        /// The configured number counts whole seconds, so a value of 45 becomes a 45 second
        /// timeout; the default is 10 seconds.
        /// </summary>
        public static readonly AppSetting<int, TimeSpan> ShutdownTimeout =
            new AppSetting<int, TimeSpan>("Pdf.ShutdownTimeoutSeconds", s => TimeSpan.FromSeconds(s), TimeSpan.FromSeconds(10), trim: TrimSetting.EnableTrim);

        public static readonly AppSetting<int, TimeSpan> TaskCleanupTimeout =
            new AppSetting<int, TimeSpan>("Pdf.TaskCleanupTimeoutSeconds", s => TimeSpan.FromSeconds(s), TimeSpan.FromSeconds(10), trim: TrimSetting.EnableTrim);


        public static readonly AppSetting<bool> SlaveWaitForDebuggerAttach =
            new AppSetting<bool>("Pdf.Debug.SlaveWaitForDebuggerAttach", false, trim: TrimSetting.EnableTrim);

        public static readonly AppSetting<bool> AttachDebuggerToSlaves =
           new AppSetting<bool>("Pdf.Debug.AttachDebuggerToSlaves", true, trim: TrimSetting.EnableTrim);

        public static readonly AppSetting<bool> DisableTimeout =
            new AppSetting<bool>("Pdf.Debug.DisableTimeout", false, trim: TrimSetting.EnableTrim);

        public static readonly AppSetting<bool> DisableCleanup =
            new AppSetting<bool>("Pdf.Debug.DisableCleanup", false, trim: TrimSetting.EnableTrim);

        public static readonly AppSetting<int, TimeSpan> LogInterval =
            new AppSetting<int, TimeSpan>("Pdf.HealthChecking.LogIntervalSeconds", s => TimeSpan.FromSeconds(s), TimeSpan.FromMinutes(15), trim: TrimSetting.EnableTrim);

        /// <summary>
        /// There are two separate handle thresholds, 2000 for a warning and 10000 for critical;
        /// nothing here forces the warning value to stay below the critical one.
        /// </summary>
        public static readonly AppSetting<int> HandleWarningLimit =
            new AppSetting<int>("Pdf.HealthChecking.HandleWarningLimit", 2000, trim: TrimSetting.EnableTrim);

        public static readonly AppSetting<int> HandleCriticalLimit =
            new AppSetting<int>("Pdf.HealthChecking.HandleCriticalLimit", 10000, trim: TrimSetting.EnableTrim);

        /// <summary>
        /// The limit is in megabytes and stored as a long; the default of 1024 means 1 GB.
        /// </summary>
        public static readonly AppSetting<long> ConsumedMemoryMBLimit =
            new AppSetting<long>("Pdf.HealthChecking.ConsumedMemoryMBLimit", 1024, trim: TrimSetting.EnableTrim);

        /// <summary>
        /// Counted in minutes, so 90 becomes 1.5 hours; the default of one day equals 1440 minutes.
        /// </summary>
        public static readonly AppSetting<int, TimeSpan> MaxSlaveRunningTime =
            new AppSetting<int, TimeSpan>("Pdf.MaxSlaveRunningTimeMinutes", s => TimeSpan.FromMinutes(s), TimeSpan.FromDays(1), trim: TrimSetting.EnableTrim);

        public static readonly AppSetting<int> MaxSlaveJobsProcessedCount =
            new AppSetting<int>("Pdf.MaxSlaveJobsProcessedCount", 1000, trim: TrimSetting.EnableTrim);

        /// <summary>
        /// The timeout is two minutes when progress is reported and 30 seconds when it is not, both
        /// configured in seconds.
        /// </summary>
        public static readonly AppSetting<int, TimeSpan> DefaultWithProgressTimeout =
            new AppSetting<int, TimeSpan>("Pdf.DefaultWithProgressTimeoutSeconds", s => TimeSpan.FromSeconds(s), TimeSpan.FromMinutes(2), trim: TrimSetting.EnableTrim);

        public static readonly AppSetting<int, TimeSpan> DefaultNoProgressTimeout =
           new AppSetting<int, TimeSpan>("Pdf.DefaultNoProgressTimeoutSeconds", s => TimeSpan.FromSeconds(s), TimeSpan.FromSeconds(30), trim: TrimSetting.EnableTrim);

        public static readonly AppSetting<string, string> TempResourcesPath = new TempResourcesPathAppSetting();

        public static readonly AppSetting<bool> MultiprocessingTrace =
            new AppSetting<bool>("Pdf.MultiprocessingTrace", false, trim: TrimSetting.EnableTrim);

        public static readonly AppSetting<bool> CleanupTrace =
            new AppSetting<bool>("Pdf.CleanupTrace", false, trim: TrimSetting.EnableTrim);

        class TempResourcesPathAppSetting : AppSetting<string, string>
        {
            /// <summary>
            /// The base constructor receives an identity transform because an instance method
            /// cannot be referenced in a constructor initializer; the real transform is assigned in
            /// the body.
            /// </summary>
            public TempResourcesPathAppSetting() :
                base("Pdf.TempResourcesPath", x => x, null, trim: TrimSetting.EnableTrim)
            {
                Transform = TransformFunc;
            }

            /// <summary>
            /// Resolves relative input against the current working directory, so "temp" becomes
            /// that directory plus "temp"; Path.GetFullPath throws on empty or invalid paths.
            /// </summary>
            string TransformFunc(string pathIn) { return System.IO.Path.GetFullPath(pathIn); }

            /// <summary>
            /// The first call asks the container for ITempFolderProvider and caches its folder in
            /// DefaultValue. Later calls return the cached value, so the provider must be
            /// registered before the first call.
            /// </summary>
            protected override string GetDefaultValue()
            {
                if (DefaultValue != null)
                    return DefaultValue;

                DefaultValue = DependencyContainer.Resolve<ITempFolderProvider>().TempFolder;

                return DefaultValue;
            }
        }

        public enum WorkerProcessStrategyType
        {
            OnDemand,
            AlwaysRunning
        }
    }
}
