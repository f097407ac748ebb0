using System;

using PrivaVia.Utility;

namespace PrivaVia.Rebus
{
    /// <summary>
    /// Every setting has whitespace trimmed before parsing; defaults apply when a key is missing.
    /// </summary>
    public static class RebusAppSettings
    {
        public static readonly AppSetting<bool> EnableRebus = new AppSetting<bool>("EnableRebus", true, trimSetting: AppSetting.TrimSetting.TrimWhiteSpaces);
        /// <summary>
        /// Checked on each send by CBus and CSyncBus.
        /// </summary>
        public static readonly AppSetting<bool> DisableSending = new AppSetting<bool>("Rebus.DisableSending", false, trimSetting: AppSetting.TrimSetting.TrimWhiteSpaces);
        public static readonly AppSetting<bool> EnableContextLogging = new AppSetting<bool>("Rebus.EnableContextLogging", false, trimSetting: AppSetting.TrimSetting.TrimWhiteSpaces);
        /// <summary>
        /// Defaults to null when the key is not set.
        /// </summary>
        public static readonly AppSetting<TimeSpan[]> RebusBackOffTimes = new AppSetting<TimeSpan[]>("Rebus.BackOffTimes", null, trimSetting: AppSetting.TrimSetting.TrimWhiteSpaces);
    }
}
