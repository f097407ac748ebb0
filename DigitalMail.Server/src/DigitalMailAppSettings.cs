/*
 * Declares the digital mail settings as database-backed app settings, each with a key, a default,
 * help text, a setter privilege and a group. It also adds lookup helpers over the
 * dictionary-valued settings. GetSystemId turns a sender's unit ids into a system id, trying each
 * given id in order and then falling back to key 0. The content type, certificate thumbprint and
 * dispatch prefix helpers then look values up by that system id. GetClientIdForProxy looks up by
 * organization id with the same key-0 fallback. Static fields initialize in textual order, which
 * matters where help text reads another setting's key.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using PrivaVia.DBAppSettings;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;

namespace DigitalMail.Server;

/// <summary>
/// App settings for digital mail.
/// </summary>
public static class DigitalMailAppSettings
  {
    #region localization
    /// <summary>
    /// The localization method
    /// </summary>
    private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

    #endregion

    #region Settings

    /// <summary>
    /// If true, logs the entire payload we send to/receive from digital post provider. WARNING: This can be a lot of data, so use only when debugging.
    /// </summary>
    public static readonly DBAppSetting<bool> LogAllPayloads = new DBAppSetting<bool>(
      "DigitalMail.LogAllPayloads",
      false,
      "If true, logs the entire payload we send to/receive from digital mail provider. WARNING: This can be a lot of data, so use only when debugging.",
      DBAppSettingPrivileges.PrivaViaSetter,
      DBAppSettingGroupEnum.DigitalMail);

    /// <summary>
    /// The default is the production host named in the description, so a test environment has to
    /// override it.
    /// </summary>
    public static readonly DBAppSetting<string> HostUrl = new DBAppSetting<string>(
      "DigitalMail.HostUrl",
      "https://rest.e-boks.dk",
      """
      Base URL to digital mail REST web API, i.e. 
      Danish: 'https://demo-rest.e-boks.dk' for test and 'https://rest.e-boks.dk' for prod.
      English: 'https://demo-api.e-boks.com' for test and 'https://api.e-boks.com' for prod
      """,
      DBAppSettingPrivileges.PrivaViaSetter,
      DBAppSettingGroupEnum.DigitalMail);

    /// <summary>
    /// Read by GetSystemId below, where the key 0 entry is the fallback used when none of the given
    /// unit ids match.
    /// </summary>
    public static readonly DBAppSetting<Dictionary<int, int>> SystemIds = new DBAppSetting<Dictionary<int, int>>(
      "DigitalMail.SystemIds",
      new Dictionary<int, int>
        {
          { 0, 1067 }
        },
      """
      Maps unit searchIds to e-Boks systemIds. e-Boks systemIds are used to identify us as clients to e-Boks. Get from e-Boks Admin Portal (danish: Afsendersystemid).

      When sending, if the senders unit is not found directly, we search up through the organisation tree.

      Example of usage: 0#1067, 3#2345, 27#10587

      Here, if the sender is logged in to the unit with party number 3 when sending a digital mail, then the client id used will be 2345. 0 can be used to set a global client id, i.e. if we can't find the organization party number, then we use this instead.
      """,
      DBAppSettingPrivileges.PrivaViaSetter,
      DBAppSettingGroupEnum.DigitalMail);

    /// <summary>
    /// The default is null, so GetContentTypeId throws until an administrator sets this setting.
    /// </summary>
    public static readonly DBAppSetting<Dictionary<int, string>> ContentTypeIds = new DBAppSetting<Dictionary<int, string>>(
      "DigitalMail.ContentTypeIds",
      null,
      """
      Maps e-Boks systemIds to content type ids (danish: MeddelelseIndholdstype). Get values from e-Boks Admin Portal.

      Example of usage: 1067#153612, 2345#987654, 10587#192837

      Here, when sending with system 1067, content type id 153612 will be used.
      """,
      DBAppSettingPrivileges.PrivaViaSetter,
      DBAppSettingGroupEnum.DigitalMail);

    /// <summary>
    /// Read by GetCertificateThumbprint, which returns null when the system id has no entry here.
    /// </summary>
    public static readonly DBAppSetting<Dictionary<int, string>> CertificateThumbprints = new DBAppSetting<Dictionary<int, string>>(
      "DigitalMail.CertificateThumbprints",
      new Dictionary<int, string>
        {
          { 1067, "7187c6c9648a1b9ee7fc1ef171f5830fb5d52951" },
        },
      """
      Maps e-Boks systemIds to certificate thumbprints (funktionscertifikat). Get certificate thumbprint by running certmgr.msc and double click the installed certificate. The value is under the details tab. Insert here without spaces. Make sure you don't copy the hidden special character at the beginning, e.g. '93687339973E76971ADCD2639FA6F8B130CC1548'

      Example of usage: 1067#7187c6c9648a1b9ee7fc1ef171f5830fb5d52951, 2345#93687339973E76971ADCD2639FA6F8B130CC1548, 10587#1imCpC4IwQ1BFowW09hynBDBez1EBcTZzBU0JIe9

      Here, when sending with system 1067, thumbprint 7187c6c9648a1b9ee7fc1ef171f5830fb5d52951 will be used.
      """,
      DBAppSettingPrivileges.PrivaViaSetter,
      DBAppSettingGroupEnum.DigitalMail);

    /// <summary>
    /// This is the only setting in the class that requires
    /// DBAppSettingPrivileges.PrivaViaSuperSetter rather than PrivaViaSetter.
    /// </summary>
    public static readonly DBAppSetting<bool> AllowSelfSignedCertificate = new DBAppSetting<bool>(
      "DigitalMail.AllowSelfSignedCertificate",
      false,
      "Allows the usage of self signed certificates, by disabling certificate verification. Should only be used for test!",
      DBAppSettingPrivileges.PrivaViaSuperSetter,
      DBAppSettingGroupEnum.DigitalMail);

    /// <summary>
    /// Read by GetDispatchIdPrefix, which returns null both when this setting is unset and when the
    /// system id is missing.
    /// </summary>
    public static readonly DBAppSetting<Dictionary<int, string>> DispatchIdPrefixes = new DBAppSetting<Dictionary<int, string>>(
      "DigitalMail.DispatchIdPrefixes",
      null,
      """
      Maps e-Boks systemIds to dispatch id prefixes. Can be used to prevent id collision, e.g. 't' on test and 'p' on production environment. Null, empty or whitespace means no prefix. Do keep the prefix short!

      Example of usage: 1067#p, 2345#p2, 10587#p

      Here, when sending with system 1067, the prefix 'p' will be used.
      """,
      DBAppSettingPrivileges.PrivaViaSetter,
      DBAppSettingGroupEnum.DigitalMail);

    /// <summary>
    /// The default is null, so no wait periods are configured until this setting is set.
    /// </summary>
    public static readonly DBAppSetting<TimeSpan[]> DispatchWaitPeriodsSeconds = new DBAppSetting<TimeSpan[]>(
      "DigitalMail.DispatchWaitPeriodsSeconds",
      null,
      """      
      Number of retry attempts and waiting period (in seconds) between retry attempts when construction of payload and dispatch to Eboks fails. Specified as comma separated list, e.g. "5,10,60" specifies up to 3 retry attempts, waiting for 5 seconds, 10 seconds, and 1 minute before each retry attempt.
      """,
      DBAppSettingPrivileges.PrivaViaSetter,
      DBAppSettingGroupEnum.DigitalMail);

    public static readonly DBAppSetting<bool> UseEnglishAPI = new DBAppSetting<bool>(
      "DigitalMail.UseEnglishAPI",
      false,
      "Ensures we use the english E-boks API, instead of the danish 'Digital Post' API, the URL and payload will be altered.",
      DBAppSettingPrivileges.PrivaViaSetter,
      DBAppSettingGroupEnum.DigitalMail);

    /// <summary>
    /// Maps units (from their party number) to e-Boks client ids, we use the organization the sender is logged in with
    /// to retrieve the client ids, if any exists.
    /// If set to NULL, no client id will be used.
    /// </summary>
    public static readonly DBAppSetting<Dictionary<int, string>> ClientIdsForProxy = new DBAppSetting<Dictionary<int, string>>(
      "DigitalMail.ClientIdsForProxy",
      null,
      """
      Maps units (from their party number) to e-Boks client ids, we use the organization the sender is logged in with to retrieve the client ids, if any exists.

      Example of usage: 0#F2, 6#M4, 28#GS

      Here, if the sender is logged in to the Organization with party number 6 when sending a digital mail, then the client id will be set to M4. 0 can be used to set a global client id, i.e. if we can't find the organization party number, then we use F2 instead.

      If set to null, no client id will be used.

      The ClientIds are only needed when we go through a proxy.
      """,
      DBAppSettingPrivileges.PrivaViaSetter,
      DBAppSettingGroupEnum.DigitalMail);

    /// <summary>
    /// Uses the constructor overload that takes a PrivilegeList and a group list, here with a
    /// single entry each.
    /// </summary>
    public static readonly DBAppSetting<bool> SkipIsRegisteredCheckWhenSending = new DBAppSetting<bool>(
      "DigitalMail.SkipIsRegisteredCheckWhenSending",
      false,
      "Can be used to ensure we don't check whether the end user actually have a registered e-boks, when sending to the user."
      ,
      new PrivilegeList
      {
        DBAppSettingPrivileges.PrivaViaSetter
      },
      new List<DBAppSettingGroupEnum>
      {
        DBAppSettingGroupEnum.DigitalMail
      });

    /// <summary>
    /// Uses the same list-taking overload as the setting above, with a null default.
    /// </summary>
    public static readonly DBAppSetting<string> URLToFetchDispatchInfoFromProxy = new DBAppSetting<string>(
      "DigitalMail.URLToFetchDispatchInfoFromProxy",
      null,
      "When set, a button will be added to the dossier which can retrieve the dispatch information from the proxy.",
      new PrivilegeList
        {
          DBAppSettingPrivileges.PrivaViaSetter
        },
      new List<DBAppSettingGroupEnum>
        {
          DBAppSettingGroupEnum.DigitalMail
        });

    /// <summary>
    /// When receiving a digital mail the receiver is always this organization unless the mail is a reply to a digital mail.
    /// </summary>
    public static readonly DBAppSetting<int> ReceiverOrganizationId =
      new DBAppSetting<int>(
        nameof(ReceiverOrganizationId),
        0,
        "DocSearchId of the organization to receive a digital mail if the mail is not a reply to a digital mail sent from F2",
        DBAppSettingPrivileges.PrivaViaSetter,
        DBAppSettingGroupEnum.DigitalMail);

    /// <summary>
    /// The key comes from nameof, so it is the bare field name without the "DigitalMail." prefix
    /// used by the string-keyed settings above. Renaming this field changes the stored key.
    /// </summary>
    public static readonly DBAppSetting<string> DefaultSenderName = new DBAppSetting<string>(
      nameof(DefaultSenderName),
      "Digital Post-afsender",
      "The name given to the sender of received digital mails when the party cannot be found in party registry or by CPR lookup.",
      DBAppSettingPrivileges.PrivaViaSetter,
      DBAppSettingGroupEnum.DigitalMail);

    /// <summary>
    /// Maps <see href="https://hjaelp.e-boks.dk/customerhelp/CPDFolderScreenRight.aspx?Artikelnr=1352">digital mail postal boxes</see> to F2 parties.
    /// 
    /// If NULL, all digital mail will be delivered to the unit configured with <see cref="ReceiverOrganizationId">Organization doc search id</see>.
    /// 
    /// If a postal box is not inserted in the dictionary digital mail sent to that postal box will be delivered to the unit configured  with <see cref="ReceiverOrganizationId">Organization doc search id</see>.
    /// </summary>
    public static readonly DBAppSetting<Dictionary<int, int>> PostalBoxesToF2PartiesMapping = new DBAppSetting<Dictionary<int, int>>(
      nameof(PostalBoxesToF2PartiesMapping),
      null,
      "Maps digital mail postal boxes to F2 parties." +
      "\r\n\r\nExample of usage: 1#6, 2#28" +
      "\r\n\r\nHere digital mail sent to postal box 1 will be delivered to party with participant number (da: partsnummer) 6 and likewise with postal box 2 and party with participant number 28." +
      $"\r\n\r\nIf NULL, all digital mail will be delivered to the unit configured with {ReceiverOrganizationId.AppSettingKey}.",
      DBAppSettingPrivileges.PrivaViaSetter,
      DBAppSettingGroupEnum.DigitalMail);

    /// <summary>
    /// The help text reads ReceiverOrganizationId.AppSettingKey, which works only because that
    /// field is declared earlier. Static initializers run in textual order, so moving
    /// ReceiverOrganizationId below this line would leave it null here and throw during type
    /// initialization.
    /// </summary>
    public static readonly DBAppSetting<bool> RepliesAlwaysToDefaultUnit = new DBAppSetting<bool>(
      nameof(RepliesAlwaysToDefaultUnit),
      false,
      "When TRUE, all replies will be delivered to the unit configured with " + ReceiverOrganizationId.AppSettingKey + "." +
      "\r\nIf FALSE, the reply will be delivered to the sender of the digital mail that the reply is a reply to.",
      DBAppSettingPrivileges.PrivaViaSetter,
      DBAppSettingGroupEnum.DigitalMail);

    /// <summary>
    /// Can be used to enable CPR lookups when receiving mail.
    /// </summary>
    public static readonly DBAppSetting<bool> CprIntegration_Enabled = new DBAppSetting<bool>(
      "DigitalMail.CprIntegration.Enabled",
      false,
      "Enables CPR-look ups for sender when receiving digital mail. Enabled if true, disabled if false.",
      (int)DBAppSettingPrivileges.PrivaViaSetter,
      new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.DigitalMail, 0 });

    /// <summary>
    /// Determines whether look up of sender should be perform even if party already exists in our party registry.
    /// </summary>
    public static readonly DBAppSetting<bool> CprIntegration_LookupExistingParties = new DBAppSetting<bool>(
      "DigitalMail.CprIntegration.LookupExistingParties",
      false,
      "If true, look up is performed even if sender already exists in party registry. If false, look up is performed only if sender does not exist in party registry.",
      (int)DBAppSettingPrivileges.PrivaViaSetter,
      new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.DigitalMail, 0 });

    /// <summary>
    /// SearchId of location where parties should be created by CPR-service.
    /// </summary>
    public static readonly DBAppSetting<int?> CprIntegration_NewPartiesLocationId = new DBAppSetting<int?>(
      "DigitalMail.CprIntegration.NewPartiesLocationId",
      null,
      "SearchId of location where parties should be created by CPR-Service.",
      (int)DBAppSettingPrivileges.PrivaViaSetter,
      new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.DigitalMail, 0 });

    #endregion

    /// <summary>
    /// Wraps the single id in an array and delegates to the sequence overload, so the key-0
    /// fallback applies. With the default map {0: 1067}, GetSystemId(3) returns 1067.
    /// </summary>
    public static int? GetSystemId(int docSearchId)
    {
      return GetSystemId(new[] { docSearchId });
    }

    /// <summary>
    /// Returns the system id of the first id in the sequence that has an entry, else the key-0
    /// entry, else null. Example: with {3: 2345, 0: 1067}, ids [27, 3] give 2345, and ids [27] give
    /// 1067. An empty sequence goes straight to the key-0 fallback.
    /// </summary>
    public static int? GetSystemId(IEnumerable<int> docSearchIds)
    {
      // When the setting has no value, the method returns before touching the ids, so a null
      // sequence only throws when the setting is set.
      if (!SystemIds.HasValue)
        return null;

      foreach (int docSearchId in docSearchIds)
      {
        // The method does not walk any organization tree itself. Precedence comes entirely from
        // the order in which the caller lists the ids, so the nearest unit should come first.
        if (SystemIds.Value.TryGetValue(docSearchId, out int systemId))
          return systemId;
      }

      // No values found returning GLOBAL
      if (SystemIds.Value.TryGetValue(0, out int globalSystemId))
        return globalSystemId;

      // Reached only when no given id and no key 0 entry exist, so callers must handle the missing
      // system id.
      return null;
    }

    /// <summary>
    /// Unlike the other lookups, this one treats an unset setting as an error rather than returning
    /// null.
    /// </summary>
    public static string GetContentTypeId(int systemId)
    {
      // Throws a ValidationException with a message localized through the _ delegate. The
      // setting's default is null, so this is the state until configured.
      if (!ContentTypeIds.HasValue)
        throw new ValidationException(_("ContentTypeId has no value, it needs to be set correctly before a connection to e-Boks can be established."));

      // A configured map that lacks the system id yields null rather than an exception. Example:
      // with {1067: "153612"}, system 2345 gives null.
      return ContentTypeIds.Value.TryGetValue(systemId, out string contentTypeId)
        ? contentTypeId
        : null;
    }

    /// <summary>
    /// Returns null both when the setting is unset and when the system id has no entry, so callers
    /// cannot tell the two cases apart.
    /// </summary>
    public static string GetCertificateThumbprint(int systemId)
    {
      if (!CertificateThumbprints.HasValue)
        return null;

      return CertificateThumbprints.Value.TryGetValue(systemId, out string thumbprint)
        ? thumbprint
        : null;
    }

    /// <summary>
    /// Follows the same pattern as the thumbprint lookup. Whatever string is stored is returned as
    /// is, including empty or whitespace values.
    /// </summary>
    public static string GetDispatchIdPrefix(int systemId)
    {
      if (!DispatchIdPrefixes.HasValue)
        return null;

      return DispatchIdPrefixes.Value.TryGetValue(systemId, out string thumbprint)
                ? thumbprint
                : null;
    }

    /// <summary>
    /// Looks up by organization id and falls back to key 0. Example: with {0: "F2", 6: "M4"}, org 6
    /// gives "M4" and org 9 gives "F2".
    /// </summary>
    public static string GetClientIdForProxy(int orgDocSearchId)
    {
      // Tests Value for null rather than using HasValue. The setting defaults to null, meaning no
      // client id is used.
      if (ClientIdsForProxy.Value == null) return null;


      if (ClientIdsForProxy.Value.TryGetValue(orgDocSearchId, out string systemId))
        return systemId;

      // No values found, using GLOBAL
      if (ClientIdsForProxy.Value.TryGetValue(0, out string globalSystemId))
        return globalSystemId;

      // Null when neither the organization nor key 0 has an entry.
      return null;
    }
  }
