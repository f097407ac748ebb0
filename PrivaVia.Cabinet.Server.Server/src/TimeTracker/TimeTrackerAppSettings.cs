/*
 * Declares the time tracker's configurable integers. Each is an AppSetting with a named key and a
 * default value passed as the second argument.
 */
using PrivaVia.Database;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.TimeTracker
{
    public static class TimeTrackerAppSettings
    {
        /// <summary>
        /// Only ActiveWindowSamplingMilliseconds states its unit in its name; the units of the
        /// other settings are not stated here.
        /// </summary>
        public static readonly AppSetting<int> SamplingPeriod = new AppSetting<int>("TimeTracker.SamplingPeriod", 60);
        public static readonly AppSetting<int> UploadPeriod = new AppSetting<int>("TimeTracker.UploadPeriod", 300);
        public static readonly AppSetting<int> AllowedRegistrationSpacing = new AppSetting<int>("TimeTracker.AllowedRegistrationSpacing", 5);
        public static readonly AppSetting<int> MinimalAllowedRegistrationPeriod = new AppSetting<int>("TimeTracker.MinimalAllowedRegistrationPeriod", 5);
        public static readonly AppSetting<int> MaxHitsForTimeRegistrationQuery = new AppSetting<int>("TimeTracker.MaxHitsForTimeRegistrationQuery", 1000);
        /// <summary>
        /// The default of 1000 milliseconds is one second.
        /// </summary>
        public static readonly AppSetting<int> ActiveWindowSamplingMilliseconds = new AppSetting<int>("TimeTracker.ActiveWindowSamplingMilliseconds", 1000);
    }
}
