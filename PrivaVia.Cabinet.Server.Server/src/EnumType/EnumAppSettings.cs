/*
 * Declares static read-only settings, each given a key name, a default and trimming: two boolean
 * flags and a cache lifetime.
 */
using System;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.EnumType
{
    public static class EnumAppSettings
    {
        public static readonly AppSetting<bool> AutoInsertDotsInJournalPlanNumberSearch = new AppSetting<bool>("AutoInsertDotsInJournalPlanNumberSearch", true, trim: AppSetting.TrimSetting.EnableTrim);
        public static readonly AppSetting<bool> PrefixSearchIfJournalPlanStartsWithDigit = new AppSetting<bool>("PrefixSearchIfJournalPlanStartsWithDigit", true, trim: AppSetting.TrimSetting.EnableTrim);
        /// <summary>
        /// Defaults to 8 hours when the setting is absent. Values are trimmed before parsing.
        /// </summary>
        public static readonly AppSetting<TimeSpan> EnumItemsCacheTime = new AppSetting<TimeSpan>("EnumItemsCacheTime", TimeSpan.FromHours(8), trim: AppSetting.TrimSetting.EnableTrim);
    }
}
