using PrivaVia.DBAppSettings;
using PrivaVia.Product.F2.Common.SuggestionService;
using System;

namespace PrivaVia.Cabinet.Server.Server.SuggestionService
{
    /// <summary>
    /// Holding class for app setting constants
    /// </summary>
    public class SuggestionServiceAppSettings
    {
        /// <summary>
        /// Suggestion mode for receiver autocompleter data.
        /// *No caching
        /// *Disabled
        /// *Cached refreshed on each client start up
        /// *Cached refresh only after app startup. Only using previously fetched suggestions
        /// </summary>
        public static readonly DBAppSetting<SuggestionMode> ReceiverSuggestionsMode = 
            new DBAppSetting<SuggestionMode>("ReceiverSuggestionsMode", (SuggestionMode) Enum.Parse(typeof(SuggestionMode), "Global"),
                "Determines the suggestion mode that suggestion service will suggest receivers on dossiers as well as suggestions on To- and From- search criteria. \n" +
                " - 'Disable' indicates no suggestions, \n" +
                " - 'Global' indicates suggestions directly from server, \n" +
                " - 'LocalCacheUpdateOnEveryClientStartup' indicates suggestions from local cache (local cache is updated from global suggestions on each client startup), \n" +
                " - 'LocalCacheOnlyUpdatedOnFirstClientStartup' indicates suggestions from local cache (local cache is populated only on first client startup - hereafter only updated by local selections in receiver autocompleter on the dossier window)",
                DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.SuggestionService, DBAppSettingFlagEnum.ClientSetting);
        /// <summary>
        /// Suggestion mode for party data in autocompleters.
        /// *No caching
        /// *Disabled
        /// *Cached refreshed on each client start up
        /// *Cached refresh only after app startup. Only using previously fetched suggestions
        /// </summary>
        public static readonly DBAppSetting<SuggestionMode> PartySuggestionsMode = new DBAppSetting<SuggestionMode>
            ("PartySuggestionsMode", (SuggestionMode) Enum.Parse(typeof(SuggestionMode),"Global"),
                "Determines the suggestion mode that suggestion service will suggest parties in party autocompleters. \n" +
                " - 'Disable' indicates no suggestions, \n" +
                " - 'Global' indicates suggestions directly from server, \n" +
                " - 'LocalCacheUpdateOnEveryClientStartup' indicates suggestions from local cache (local cache is updated from global suggestions on each client startup), \n" +
                " - 'LocalCacheOnlyUpdatedOnFirstClientStartup' indicates suggestions from local cache (local cache is populated only on first client startup - hereafter only updated by local selections in autocompleters)",
                 DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.SuggestionService, DBAppSettingFlagEnum.ClientSetting);
        /// <summary>
        /// Suggestion mode for case data in autocompleters.
        /// *No caching
        /// *Disabled
        /// *Cached refreshed on each client start up
        /// *Cached not refreshed on client start up. Only using previously fetched suggestions
        /// </summary>
        public static readonly DBAppSetting<SuggestionMode> CaseSuggestionsMode = new DBAppSetting<SuggestionMode>
            ("CaseSuggestionsMode", (SuggestionMode) Enum.Parse(typeof(SuggestionMode), "Global"),
                "Determines the suggestion mode that suggestion service will suggest cases on dossiers. \n" +
                " - 'Disable' indicates no suggestions, \n" +
                " - 'Global' indicates suggestions directly from server, \n" +
                " - 'LocalCacheUpdateOnEveryClientStartup' indicates suggestions from local cache (local cache is updated from global suggestions on each client startup), \n" +
                " - 'LocalCacheOnlyUpdatedOnFirstClientStartup' indicates suggestions from local cache (local cache is populated only on first client startup - hereafter only updated by local selections in autocompleters)",
                 DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.SuggestionService, DBAppSettingFlagEnum.ClientSetting);
        /// <summary>
        /// Suggestion mode for chat participant data in autocompleters.
        /// *No caching
        /// *Disabled
        /// *Cached refreshed on each client start up
        /// *Cached refresh only after app startup. Only using previously fetched suggestions
        /// </summary>
        public static readonly DBAppSetting<SuggestionMode> ChatParticipantSuggestionsMode = new DBAppSetting<SuggestionMode>
            ("ChatParticipantSuggestionsMode", (SuggestionMode)Enum.Parse(typeof(SuggestionMode), "Global"),
                "Determines the suggestion mode that suggestion service will suggest participants for chats. \n" +
                " - 'Disable' indicates no suggestions, \n" +
                " - 'Global' indicates suggestions directly from server, \n" +
                " - 'LocalCacheUpdateOnEveryClientStartup' indicates suggestions from local cache (local cache is updated from global suggestions on each client startup), \n" +
                " - 'LocalCacheOnlyUpdatedOnFirstClientStartup' indicates suggestions from local cache (local cache is populated only on first client startup - hereafter only updated by local selections in autocompleters)",
                 DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.SuggestionService, DBAppSettingFlagEnum.ClientSetting);
        /// <summary>
        /// Global suggestions only use the latest n log rows to determine what has been used most.
        /// </summary>
        public static readonly DBAppSetting<int> SuggestionDataSetSizeToUseFromDB = new DBAppSetting<int>
            ("SuggestionDataSetSizeToUseFromDB", 1000,
                "Determines how many rows the suggestion service will base it's 'most used' results on.",
                 DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.SuggestionService, DBAppSettingFlagEnum.ClientSetting);
        /// <summary>
        /// Delay in seconds after client startup before the party and case caches are first filled;
        /// 0 fills them at once.
        /// </summary>
        public static readonly DBAppSetting<int> DelayForInitialCachePopulatingInSec = new DBAppSetting<int>
            ("DelayForInitialCachePopulatingInSec", 0,
                "Determines how long after client startup the initial caches for parties and cases should be populated",
                 DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.SuggestionService, DBAppSettingFlagEnum.ClientSetting);
        /// <summary>
        /// Determines the 'widening factor' in which there is a balance between weights of longer and shorter log entries 
        /// </summary>
        public static readonly DBAppSetting<int> RankingAlgorithmFactor = new DBAppSetting<int>
            ("RankingAlgorithmFactor", 14, "Factor to be used in ranking algorithm for autocompleter suggestions",
                 DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.SuggestionService, DBAppSettingFlagEnum.ClientSetting);
        /// <summary>
        /// Determines the start date which logs should be taken into account
        /// </summary>
        public static readonly DBAppSetting<DateTime> RankingAlgorithmStartDate = new DBAppSetting<DateTime>
            ("RankingAlgorithmStartDate", new DateTime(2018, 1, 1),
                "Start date to be used in ranking algorithm for autocompleter suggestions",
                 DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.SuggestionService, DBAppSettingFlagEnum.ClientSetting);
        /// <summary>
        /// Setting to describe how cases should be used for determining suggested cases
        /// cases can either be determined by cases that have been used personally, cases that have been corresponded and a mix of these two
        /// </summary>
        public static readonly DBAppSetting<CaseSuggestionRankingMode> CaseSuggestionsRankingMode = new DBAppSetting<CaseSuggestionRankingMode>
             ("CaseSuggestionRankingMode", (CaseSuggestionRankingMode)Enum.Parse(typeof(CaseSuggestionRankingMode), nameof(CaseSuggestionRankingMode.Mixed)),
                "Determines the mode with which suggestion service will suggest cases. \n" +
                " - 'Mixed' indicates that both cases used and cases corresponded on will be taken into account, \n" +
                " - 'Usage' indicates that only cases 'used' (i.e. cases created and cases where dossiers have been put on) , \n" +
                " - 'Correspondance' indicates that only cases on used in correspondances (e-mail or chat) will be taken into account",
                 DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.SuggestionService, DBAppSettingFlagEnum.ClientSetting);
                 
    }
}
