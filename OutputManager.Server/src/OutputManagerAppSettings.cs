using PrivaVia.DBAppSettings;
using OutputManager.Server.DataObjects;
using System;

namespace OutputManager.Server
{
    /// <summary>
    /// AppSetting editor for Output Manager
    /// </summary>
    public static class OutputManagerAppSettings
    {
        /// <summary>
        /// Returns true if dispatch delay is configured(dispatch delay is configured and greater than zero seconds).
        /// </summary>
        public static bool DelayConfigured => DispatchDelay.Value > TimeSpan.Zero;

        /// <summary>
        /// Used for unit testing. Should always be true at runtime.
        /// </summary>
        public static readonly PrivaVia.Utility.AppSetting<bool> CacheCertificate = new PrivaVia.Utility.AppSetting<bool>("OutputManager.CacheCertificate", defaultValue: true);

        /// <summary>
        /// If true, logs the entire payload sent to the output manager provider. Use only when debugging.
        /// </summary>
        public static readonly PrivaVia.DBAppSettings.DBAppSetting<bool> LogAllPayloads = new PrivaVia.DBAppSettings.DBAppSetting<bool>("OutputManager.LogAllPayloads", false, "If true, logs the entire payload we send to output manager provider. WARNING: This can be a lot of data, so use only when debugging.", (int)DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.OutputManager);

        /// <summary>
        /// Used to specify base url to output manager REST web API, e.g. 'https://itestprint.sconnect.dk'.
        /// </summary>
        public static readonly PrivaVia.DBAppSettings.DBAppSetting<string> HostUrl = new PrivaVia.DBAppSettings.DBAppSetting<string>("OutputManager.HostUrl", "https://testprint.sconnect.dk",
            "Base URL to output manager REST web API, e.g. 'https://itestprint.sconnect.dk'.", (int)DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.OutputManager);

        /// <summary>
        /// ID used to identify us as clients. Get from Stralfors Connect Admin portal (afsendersystemid)
        /// </summary>
        public static readonly PrivaVia.DBAppSettings.DBAppSetting<string> SystemId = new PrivaVia.DBAppSettings.DBAppSetting<string>("OutputManager.SystemId", "138",
            "ID used to identify us as clients. Get from Stralfors Connect Admin Portal (Afsendersystemid).", (int)DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.OutputManager);

        /// <summary>
        /// [MeddelelseIndholdstype] ID of content type. Citizen can sign up for receiving dispatches digitally. Get value as part of registration at 'digital post'
        /// </summary>
        public static readonly PrivaVia.DBAppSettings.DBAppSetting<string> ContentTypeId = new PrivaVia.DBAppSettings.DBAppSetting<string>("OutputManager.ContentTypeId", null,
            "[MeddelelseIndholdstype] ID of content type. Citizen can sign up for receiving dispatches digitally. Get value as part of registration at 'digital post'.", (int)DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.OutputManager);

        /// <summary>
        /// [ForsendelseType] ID of dispatch type, which is a standard configuration of dispatches. Get value from Stralfors Connect Admin portal (forsendelsestype)
        /// </summary>
        public static readonly PrivaVia.DBAppSettings.DBAppSetting<string> DispatchTypeId = new PrivaVia.DBAppSettings.DBAppSetting<string>("OutputManager.DispatchTypeId", "268",
            "[ForsendelseType] ID of dispatch type, which is a standard configuration of dispatches. Get value from Stralfors Connect Admin Portal (forsendelsestype).", (int)DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.OutputManager);

        /// <summary>
        /// MeddelelseID prefix to be used. Can be used to prevent collision of dispatch id.
        /// </summary>
        public static readonly PrivaVia.DBAppSettings.DBAppSetting<string> DispatchIdPrefix = new PrivaVia.DBAppSettings.DBAppSetting<string>("OutputManager.DispatchIdPrefix", null,
            "Prefix for dispatch id. Can be used to prevent id collision, e.g. 'test' on test and 'prod' on production environment. Null, empty or whitespace means no prefix.", (int)DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.OutputManager);

        /// <summary>
        /// Determines the value of 'KonteringsGruppeTekst', which is an optional part of the payload. Default is null, meaning it will not be included.
        /// </summary>
        public static readonly PrivaVia.DBAppSettings.DBAppSetting<string> Konteringsgruppe = new PrivaVia.DBAppSettings.DBAppSetting<string>("OutputManager.Konteringsgruppe", null,
            "Determines the value of 'KonteringsGruppeTekst', which is an optional part of the payload. Default is null, meaning it will not be included. Can be set to any text, agreed to by the customer and Strålfors, e.g. 'F2'", (int)DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.OutputManager);

        /// <summary>
        /// Thumbprint value of installed Stralfors Connect certificate. Get by running cermgr.msc and double click installed certificate. Value is under 'details'-tab. Insert here i upper case and without spaces.
        /// Example '7187C6C9648A1B9EE7FC1EF171F5830FB5D52951'
        /// <para>
        /// The certificate is expected to be installed in the local machine store named: "My"
        /// </para>
        /// </summary>
        public static readonly PrivaVia.DBAppSettings.DBAppSetting<string> CertificateThumbprint = new PrivaVia.DBAppSettings.DBAppSetting<string>("OutputManager.CertificateThumbprint", "7187c6c9648a1b9ee7fc1ef171f5830fb5d52951",
            "Thumbprint value of installed Stralfors Connect certificate. Get by running certmgr.msc and double click the installed certificate. The value is under the details tab. Insert here in upper case and without spaces. Make sure you don't copy the hidden special character at the beginning. E.g. '4CEE56606ADF90CF0DE6E6994C47B04063846CC5'.", (int)DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.OutputManager);
        /// <summary>
        /// Path to OutputManager.Requester.exe
        /// </summary>
        public static readonly PrivaVia.DBAppSettings.DBAppSetting<string> F2ServiceRequesterPath = new PrivaVia.DBAppSettings.DBAppSetting<string>("OutputManager.F2ServiceRequesterPath", null,
            "Absolute path to OutputManager.Requester.exe", (int)DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.OutputManager);

        /// <summary>
        /// Number of waiting period in seconds between dispatch attempts. Separated by commas, e.g. 5, 10, 60 will give up to 3 retries, waiting 5, 10, 60 seconds between each.
        /// </summary>
        public static readonly PrivaVia.DBAppSettings.DBAppSetting<string[]> DispatchWaitPeriodsSeconds = new PrivaVia.DBAppSettings.DBAppSetting<string[]>("OutputManager.DispatchWaitPeriodsSeconds", null,
            "Number of retry attempts and waiting period (in seconds) between retry attempts when construction of payload and dispatch to Stralfors fails. " +
            "Specified as comma separated list, e.g. \"5, 10, 60\" specifies up to 3 retry attempts, waiting for 5 seconds, 10 seconds, and 1 minute before each retry attempt.", (int)DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.OutputManager);


        /// <summary>
        /// Default Postal Type
        /// </summary>
        public static readonly PrivaVia.DBAppSettings.DBAppSetting<PostalType> DefaultPostalType =
            new PrivaVia.DBAppSettings.DBAppSetting<PostalType>("OutputManager.DefaultPostalType", PostalType.Prioritaire, "Defines which postal type should be selected by default in the client. Choose one of the values from OutputManager.DefaultPostalType.", (int)DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.OutputManager);

        /// <summary>
        /// Allowed Postal Types
        /// </summary>
        public static readonly PrivaVia.DBAppSettings.DBAppSetting<PostalType[]> AllowedPostalTypes =
            new PrivaVia.DBAppSettings.DBAppSetting<PostalType[]>("OutputManager.AllowedPostalTypes", PrivaVia.Utility.Enum<PostalType>.GetValues(), "Comma seperated list of the postal types the users are allowed to select. Choose between 'Prioritaire', 'Economique' and 'Registered'.", (int)DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.OutputManager);

        /// <summary>
        /// Default Channel
        /// </summary>
        public static readonly PrivaVia.DBAppSettings.DBAppSetting<ChannelSelectionType> DefaultChannel =
            new PrivaVia.DBAppSettings.DBAppSetting<ChannelSelectionType>("OutputManager.DefaultChannel", ChannelSelectionType.Automatic, "Defines which channel should be selected by default in the client. Choose one of the values from OutputManager.AllowedChannels.", (int)DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.OutputManager);

        /// <summary>
        /// Allowed Channels
        /// </summary>
        public static readonly PrivaVia.DBAppSettings.DBAppSetting<ChannelSelectionType[]> AllowedChannels =
            new PrivaVia.DBAppSettings.DBAppSetting<ChannelSelectionType[]>("OutputManager.AllowedChannels", PrivaVia.Utility.Enum<ChannelSelectionType>.GetValues(), "Comma seperated list of the channels the users are allowed to select. Choose between 'Automatic', 'PostalMail' and 'DigitalMail'.", (int)DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.OutputManager);

        /// <summary>
        /// Delay from the user pressing Send until the dossier is sent to output manager.
        /// </summary>
        public static readonly PrivaVia.DBAppSettings.DBAppSetting<TimeSpan> DispatchDelay = new DBAppSetting<TimeSpan>("DispatchDelay", TimeSpan.Zero, "Defines the delay from the user presses Send, to the dossier is sent to output manager/remote print." +
                "\n\nPlease input in the following format: [days].[hours]:[minutes]:[seconds], where days is optional." +
                "\n\nE.g.\n\n1.12:00:00 for 1 day and 12 hours or 00:01:00 for 1 minute.", 35, DBAppSettingGroupEnum.OutputManager);
    }
}
