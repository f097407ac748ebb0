/*
 * Declares static configuration for running Ruby scripts. It covers the Ruby and IronRuby library
 * folders, the local script folder, a list of paths to search, the execution timeout and custom
 * logging. A separate database-backed setting chooses whether scripts run in an AppDomain or on a
 * thread. Every file-based setting passes EnableTrim, and each carries a default value.
 */
using System;
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Scripting.IronRuby
{
    public static class RubyAppSettings
    {
        /// <summary>
        /// The two execution modes that the RubyExecutionMethod setting can select.
        /// </summary>
        public enum RubyExecutionMethodEnum
        {
            AppDomain,
            Thread,
        }

        public static readonly AppSetting<string> RubyScripts = new AppSetting<string>("Ruby.RubyScripts", @"C:/Program Files (x86)/IronRuby 1.1/Lib/ruby/1.9.1", trim: AppSetting.TrimSetting.EnableTrim);
        public static readonly AppSetting<string> IronRubyScripts = new AppSetting<string>("Ruby.IronRubyScripts", @"C:/Program Files (x86)/IronRuby 1.1/Lib/ironruby", trim: AppSetting.TrimSetting.EnableTrim);
        public static readonly AppSetting<string> LocalScripts = new AppSetting<string>("Ruby.LocalScripts", @"~/TaskGuides", trim: AppSetting.TrimSetting.EnableTrim);
        /// <summary>
        /// The default is a semicolon-separated list of drive roots.
        /// </summary>
        public static readonly AppSetting<string> PathDiscoveryList = new AppSetting<string>("Ruby.PathDiscoveryList", @"C:/;D:/;E:/", trim: AppSetting.TrimSetting.EnableTrim);
        /// <summary>
        /// Script execution time limit; it defaults to 5 seconds.
        /// </summary>
        public static readonly AppSetting<TimeSpan> Timeout=new AppSetting<TimeSpan>("Ruby.ExecutionTimeout", TimeSpan.FromSeconds(5), trim: AppSetting.TrimSetting.EnableTrim);
        public static readonly AppSetting<bool> EnableRubyScriptLog = new AppSetting<bool>("Ruby.EnableScriptLog", true, trim: AppSetting.TrimSetting.EnableTrim);
        /// <summary>
        /// Custom log buffer size, defaulting to 10000.
        /// </summary>
        public static readonly AppSetting<int> CustomLogBufferSize = new AppSetting<int>("Ruby.CustomLogBufferSize", 10000, trim: AppSetting.TrimSetting.EnableTrim);
        
        /// <summary>
        /// Unlike the settings above, this one is a DBAppSetting. It defaults to AppDomain, carries
        /// a help text, and is grouped under TaskManagement with no flags.
        /// </summary>
        public static readonly DBAppSetting<RubyExecutionMethodEnum> RubyExecutionMethod = new DBAppSetting<RubyExecutionMethodEnum>(
            "RubyExecutionMethod",
            RubyExecutionMethodEnum.AppDomain,
            "Determines how ruby scripts are executed. If Ruby performs incorrect calculations, either install IronRuby, or change this setting to 'Thread'.",
            34,
            DBAppSettingGroupEnum.TaskManagement,
            DBAppSettingFlagEnum.Empty);
    }
}
