using PrivaVia.DBAppSettings;
using PrivaVia.Utility;
using Environment = System.Environment;

namespace PrivaVia.F2.NgDP.Sending;

public static class NgDPAppSettings
{
    #region "Internal helper methods"

    /// <param name="systemId">GUID of sender system</param>
    private static T? GetSystemValue<T>(this DBAppSetting<Dictionary<Guid, T>> config, Guid systemId)
    {
        // An unset setting gives default(T), which is null for the string maps; a system-specific
        // entry always wins over the Guid.Empty fallback entry.
        if (!config.HasValue)
            return default;

        // Look for specific system
        if (config.Value!.TryGetValue(systemId, out var systemValue))
            return systemValue;

        // Otherwise fallback to the empty value
        return config.Value.TryGetValue(Guid.Empty, out var fallBackSystemValue) ? fallBackSystemValue : default;
    }

    /// <summary>
    /// Appended to the descriptions of the maps that resolve through GetSystemValue, so the admin
    /// text explains the Guid.Empty fallback key.
    /// </summary>
    private static string? DefaultSystemValueDescription =>
        $"{Environment.NewLine}{Environment.NewLine}{Guid.Empty} can be used to specify a fallback value, i.e. if we can't find a value for a given system, then we use the value for this instead.";

    #endregion

    #region "Config functions"

    public static string? GetCertificateThumbprint(Guid systemId)
    {
        // Every character outside 0-9 and a-f/A-F is removed, so spaces or hidden characters
        // copied from certificate details vanish; "f6 11 6d" becomes "f6116d". A value that had
        // only such characters becomes an empty string, not null.
        var s = SystemCertificateThumbprints.GetSystemValue(systemId);
        // Remove invalid characters
        return s == null ? null : System.Text.RegularExpressions.Regex.Replace(s, "[^0-9a-fA-F]", string.Empty);
    }

    /// <summary>
    /// This is for when we want to find the sender id, and we have the system id
    /// </summary>
    /// <param name="systemId">The system ID.</param>
    /// <returns>System.String.</returns>
    public static string? GetSenderId(Guid systemId) => SystemSenderIds.GetSystemValue(systemId);

    /// <summary>
    /// This is for when we want to find the sender name, and we only have the system id
    /// </summary>
    /// <param name="systemId">The system ID.</param>
    /// <returns>System.String.</returns>
    public static string? GetSenderLabel(Guid systemId) => SystemSenderLabels.GetSystemValue(systemId);

    /// <summary>
    /// Check if recipient can reply to message with guid, senderSystemId.
    /// </summary>
    /// <param name="senderSystemId">The guid of the SenderSystemId.</param>
    public static bool CanRecipientReply(string senderSystemId) => CanRecipientReply(Guid.Parse(senderSystemId));

    /// <summary>
    /// Check if recipient can reply to message, senderSystemId. Checks if the sender system's Guid
    /// has been added to the appsetting "RecipientsCanReply".
    /// </summary>
    /// <param name="senderSystemId">The Guid of the senderSystemId</param>
    public static bool CanRecipientReply(Guid senderSystemId) =>
        RecipientsCanReply.Value!.Contains(Guid.Empty) || RecipientsCanReply.Value!.Contains(senderSystemId);

    /// <summary>
    /// Unlike the other maps, the admin description of SystemAPIKeys does not mention the
    /// Guid.Empty fallback, though GetSystemValue still applies it.
    /// </summary>
    public static string? GetSystemAPIKey(Guid systemId) => SystemAPIKeys.GetSystemValue(systemId);
    /// <summary>
    /// Written out instead of using GetSystemValue so that a missing entry yields null, not false;
    /// null means the system may not send mandatory at all, while false means it may but it is not
    /// preselected.
    /// </summary>
    public static bool? GetSendDigitalMailAsMandatory(Guid systemId)
    {
        // Same lookup order as GetSystemValue: a system-specific entry first, then the Guid.Empty
        // entry.
        if (!SendDigitalMailAsMandatory.HasValue)
            return null;

        // Look for specific system
        if (SendDigitalMailAsMandatory.Value!.TryGetValue(systemId, out var systemValue))
            return systemValue;

        // Otherwise fallback to the empty value
        return SendDigitalMailAsMandatory.Value.TryGetValue(Guid.Empty, out var fallBackSystemValue) ? fallBackSystemValue : (bool?)null;
    }

    /// <summary>
    /// The sender system of a unit: the unit's own entry in UnitSystemIds, else the entry for 0.
    /// </summary>
    private static Guid? GetUnitSystemId(int? unitDocId)
    {
        if (!UnitSystemIds.HasValue)
            return null;
        if (unitDocId.HasValue && UnitSystemIds.Value!.TryGetValue(unitDocId.Value, out var system))
            return Guid.Parse(system);
        return UnitSystemIds.Value!.TryGetValue(0, out var fallback) ? Guid.Parse(fallback) : null;
    }

    /// <summary>
    /// Mail sent by the unit is replyable when its sender system is one of RecipientsCanReply.
    /// </summary>
    public static Product.F2.Common.NgDP.Replyability DefaultReplyability(int? unitDocId) =>
        GetUnitSystemId(unitDocId) is Guid system && CanRecipientReply(system)
            ? Product.F2.Common.NgDP.Replyability.IsReplyable
            : Product.F2.Common.NgDP.Replyability.IsNotReplyable;

    /// <summary>
    /// Whether the unit's sender system may send mandatory mail, and whether that is preselected.
    /// </summary>
    public static (bool canSendAs, bool forceSendAs) DefaultSendAsMandatory(int? unitDocId)
    {
        var mandatory = GetUnitSystemId(unitDocId) is Guid system ? GetSendDigitalMailAsMandatory(system) : null;
        return (mandatory.HasValue, mandatory == true);
    }

    /// <summary>
    /// A receiver with a CVR number gets company mail.
    /// </summary>
    public static Product.F2.Common.NgDP.PostType GetDefaultPostTypeForCVRReceiver() => Product.F2.Common.NgDP.PostType.CompanyMail;

    #endregion

    #region "Config manager settings"

    /// <summary>
    /// The default points at the test endpoint, so production needs this set explicitly.
    /// </summary>
    public static readonly DBAppSetting<string> HostUrl =
        new("HostUrl", "https://api.test.digitalpost.dk", "Base URL to digital mail REST web API, i.e. 'https://api.test.digitalpost.dk' for test and 'https://api.digitalpost.dk' for prod.", 35, DBAppSettingGroupEnum.NgDP);

    /// <summary>
    /// When true, payloads and responses are logged, and personal information may end up in the
    /// log.
    /// </summary>
    public static readonly DBAppSetting<bool> LogAllPayLoadsWhenSending = new("LogAllPayLoadsWhenSending", false,
        "If true, logs the payloads we send to and the responses we receive from the digital mail provider. Document content is not logged and receiver/sender ids are censored if they contain CPR numbers. WARNING: This can be a lot of data, so use only when debugging. Personal information may be logged.", 34, DBAppSettingGroupEnum.NgDP);

    public enum MainDocumentType
    {
        /// <summary>Use the first dossier attachment as the main document</summary>
        FirstAttachment,
        /// <summary>Use the dossier document as the main document</summary>
        DossierDocument
    }

    /// <summary>
    /// FirstAttachment is the default value when nothing is stored.
    /// </summary>
    public static readonly DBAppSetting<MainDocumentType> MainDocument = new("MainDocument", MainDocumentType.FirstAttachment,
        "Determines whether the first dossier attachment (default) or the dossier document should be used as the main document.", 35, DBAppSettingGroupEnum.NgDP);

    public static readonly DBAppSetting<Guid?> ContactPointForReplies = new("NgDPContactPointForReplies", null,
        "GUID of contact point that is set on dispatch. Used to direct replies back to F2, when the recipient system associated with F2 is not the default system. The contact point should be associated to the recipient system that is associated to F2.", 35, DBAppSettingGroupEnum.NgDP);

    /// <summary>
    /// The example pairs "systemId#thumbprint" entries with commas. Mixed case is accepted, and
    /// GetCertificateThumbprint strips the characters that are not hex.
    /// </summary>
    public static readonly DBAppSetting<Dictionary<Guid, string>> SystemCertificateThumbprints = new("SystemCertificateThumbprints", new(),
        $"Maps system ids to certificate thumbprints. The thumbprint can be copied from the certificate details. Don't forget to install the certificate in the 'Personal' certificate store on the NgDPService server.{DefaultSystemValueDescription}{Environment.NewLine}{Environment.NewLine}Example of usage:{Environment.NewLine}619a684f-668d-4c7a-9d2d-486051282483#f6116d698633dfe06cf83a088957b03d3c2d206b,3ab90bad-adc8-4de8-aee3-694fa8fba35c#93687339973E76971ADCD2639FA6F8B130CC1548,c8955e24-526c-4429-80af-28cc32296002#1imCpC4IwQ1BFowW09hynBDBez1EBcTZzBU0JIe9", 35, DBAppSettingGroupEnum.NgDP);

    /// <summary>
    /// These values are CVR numbers. A Guid.Empty key acts as the fallback for systems that have no
    /// entry.
    /// </summary>
    /// <summary>
    /// Maps unit doc ids to the sender system that sends their mail; unit 0 stands for every unit
    /// without an entry.
    /// </summary>
    public static readonly DBAppSetting<Dictionary<int, string>> UnitSystemIds = new("UnitSystemIds", new(),
        $"Maps units (doc ids) to the sender system that sends their digital mail. Unit 0 applies to all units without an entry.{Environment.NewLine}{Environment.NewLine}Example of usage:{Environment.NewLine}0#619a684f-668d-4c7a-9d2d-486051282483,1234#3ab90bad-adc8-4de8-aee3-694fa8fba35c", 35, DBAppSettingGroupEnum.NgDP);

    public static readonly DBAppSetting<Dictionary<Guid, string>> SystemSenderIds = new("SystemSenderIds", new(),
        $"Maps sender system ids to sender ids (CVR numbers).{DefaultSystemValueDescription}{Environment.NewLine}{Environment.NewLine}Example of usage:{Environment.NewLine}619a684f-668d-4c7a-9d2d-486051282483#12345678, 3ab90bad-adc8-4de8-aee3-694fa8fba35c#87654321", 35, DBAppSettingGroupEnum.NgDP, DBAppSettingFlagEnum.ValueMappedBySystem);

    public static readonly DBAppSetting<Dictionary<Guid, string>> SystemSenderLabels = new("SystemSenderLabels", new(),
        $"Maps sender system ids to sender labels (sender names){DefaultSystemValueDescription}{Environment.NewLine}{Environment.NewLine}Example of usage:{Environment.NewLine}619a684f-668d-4c7a-9d2d-486051282483#privaVia A/S,3ab90bad-adc8-4de8-aee3-694fa8fba35c#Sample Authority", 35, DBAppSettingGroupEnum.NgDP, DBAppSettingFlagEnum.ValueMappedBySystem);

    /// <summary>
    /// Listing Guid.Empty enables replies for every sender system. An empty array, which is the
    /// default, allows replies from no system.
    /// </summary>
    public static readonly DBAppSetting<Guid[]> RecipientsCanReply = new(
        "RecipientsCanReply",
        Array.Empty<Guid>(),
        $"Recipients can only reply to digital mail sent from the sender systems listed here. Write {Guid.Empty} to enable for all sender systems.\r\n\r\nExample of usage: 936DA01F-9ABD-4d9d-80C7-02AF85C822A8,8c2ea15d-61fb-4ba9-9366-42f8b194c114\r\nHere, when sending with system 8c2ea15d-61fb-4ba9-9366-42f8b194c114, recipients can reply. With system 1968c9f7-a6fa-4584-b28360e79e316892 recipients cannot reply, since it is not in the list.", 35, DBAppSettingGroupEnum.NgDP);

    /// <summary>
    /// When true, the RecipientsCanReply result applies to every mail and cannot be set per mail.
    /// </summary>
    public static readonly DBAppSetting<bool> NgDPSystemReplyabilityIsObligatory = new("NgDPSystemReplyabilityIsObligatory", true,
        "Determines whether the ability of receivers to reply to digital mail can be set per mail or the system-level setting applies to all mails. The system-level setting is 'RecipientsCanReply'. If TRUE, the system-level setting applies to all mails. If FALSE, the replyability can be individually set.", 35, DBAppSettingGroupEnum.NgDP);

    /// <summary>
    /// Only takes effect when NgDPSystemReplyabilityIsObligatory is false. It is marked
    /// DoNotExport, so it is left out of exported settings.
    /// </summary>
    public static readonly DBAppSetting<bool> NgDPReplyabilityIsClientAdjustable = new("NgDPReplyabilityIsClientAdjustable", false,
        "Determines whether replyability for a digital mail can be set by a client. If TRUE, clients will be able to set whether a new digital mail is replyable or not, provided the system default replyability isn't mandatory to use. If FALSE, the replyability selector is hidden and the system default replyability is used.", 35, DBAppSettingGroupEnum.NgDP, DBAppSettingFlagEnum.DoNotExport);

    public static readonly DBAppSetting<Dictionary<Guid, string>> SystemAPIKeys = new("SystemAPIKeys", new(),
        $"Maps a system id to its api key. Find the api key for the system in Administrative Access.{Environment.NewLine}{Environment.NewLine}Example of usage:{Environment.NewLine}fdfebf1e-7a96-44f5-9493-22bdb4a0a7ce#Basic <API_KEY_PLACEHOLDER_1>,619a684f-668d-4c7a-9d2d-486051282483#Basic <API_KEY_PLACEHOLDER_2>", 35, DBAppSettingGroupEnum.NgDP);

    /// <summary>
    /// A system that has no entry, and no Guid.Empty entry, gets null from
    /// GetSendDigitalMailAsMandatory and may not send mandatory.
    /// </summary>
    public static readonly DBAppSetting<Dictionary<Guid, bool>> SendDigitalMailAsMandatory = new("SendDigitalMailAsMandatory", [],
        $"Determines which sender systems (if any) may send mandatory digital mail and whether sending mandatory is selected per default or not. Sending mandatory means the messages can be sent to the recipient even if they are exempted from digital mail.{Environment.NewLine}{Environment.NewLine}Example of usage: 2745ADA7-3291-40CD-B20C-A5A78970D697#false, 70F20D69-C001-4478-9FDC-A5524E2C0A9A#true. Here sender system 2745ADA7-3291-40CD-B20C-A5A78970D697 can send mandatory, but it is not preselected for the users. Sender system 70F20D69-C001-4478-9FDC-A5524E2C0A9A can also send mandatory and it is preselected for the users. No other sender systems may send mandatory.{Environment.NewLine}{Environment.NewLine}WARNING: By law, only certain authorities are allowed to sent certain mail types as mandatory, i.e. pay slips from the state and SU messages.", 34, DBAppSettingGroupEnum.NgDP);

    #endregion "Config manager settings"
}
