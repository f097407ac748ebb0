/*
 * Holds the Rebus switches read from app settings, each with a default and with whitespace trimmed
 * from its value.
 */
using System;

using PrivaVia.Utility;

namespace PrivaVia.Rebus
{
    public static class RebusAppSettings
    {
        public static readonly AppSetting<bool> EnableRebus = new AppSetting<bool>("EnableRebus", true, trim: AppSetting.TrimSetting.EnableTrim);
        /// <summary>
        /// Read by CBus and CSyncBus on every call; true drops all outgoing messages.
        /// </summary>
        public static readonly AppSetting<bool> DisableSending = new AppSetting<bool>("Rebus.DisableSending", false, trim: AppSetting.TrimSetting.EnableTrim);
        public static readonly AppSetting<bool> EnableContextLogging = new AppSetting<bool>("Rebus.EnableContextLogging", false, trim: AppSetting.TrimSetting.EnableTrim);
        public static readonly AppSetting<TimeSpan[]> RebusBackOffTimes = new AppSetting<TimeSpan[]>("Rebus.BackOffTimes", null, trim: AppSetting.TrimSetting.EnableTrim);
    }
}
