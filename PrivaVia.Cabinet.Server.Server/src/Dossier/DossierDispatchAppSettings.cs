/*
 * Declares the dispatch settings for sending dossiers as static setting objects. They cover a
 * recipient allow-list for digital mail and output manager, the wait between send retries, and two
 * backoff schedules for polling until a PDF version or a metadata-cleaned version of a document
 * exists. The schedules share one doubling default, so any change to it should be made in both.
 */
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.Dossier;

/// <summary>
/// Has only static fields, so every setting is one shared object for the whole process.
/// </summary>
public class DossierDispatchAppSettings
{
  /// <summary>
  /// Null and an empty list mean opposite things. Null, the default, allows every party, while an
  /// empty list allows none, so code that checks this setting must not treat the two alike. The
  /// example in the description mixes CPR and CVR formats in one comma-separated value.
  /// </summary>
  public static readonly DBAppSetting<string[]?> AllowedCxrRecipients = new DBAppSetting<string[]?>("AllowedCxrRecipients",
    null,
    """
    Only parties with CPR or CVR numbers on this list are allowed as recipients for digital mail and output manager (da: digital post og fjernprint).

    Intended to be used on test and preprod systems that are connected to the live version of e-Boks and Strålfors Connect, to prevent test dispatches from reaching non-test user's inboxes.

    When set to the default value NULL, all parties are allowed as recipients, regardless of CPR/CVR. When set to the empty, no parties are allowed as recipients.

    Example of usage: 12345678,123456-7890,0987654321
    """,
    DBAppSettingPrivileges.PrivaViaInstaller,
    new GroupList { DBAppSettingGroupEnum.DigitalMail, DBAppSettingGroupEnum.OutputManager },
    flags: DBAppSettingFlagEnum.EnvironmentSetting,
    trim: AppSetting.TrimSetting.EnableTrim);

  /// <summary>
  /// Defines how long we wait between retries when sending a dossier. The input format is: hh:mm[:ss[.fffffff]],
  /// where '[]' is optional.
  /// </summary>
  public static readonly DBAppSetting<TimeSpan> SendDossierRetryWaitPeriod = new DBAppSetting<TimeSpan>(
    "SendDossierRetryWaitPeriod",
    TimeSpan.Zero,
    "Defines how long we wait between retries when sending a dossier. The input format is: hh:mm[:ss[.fffffff]], where '[]' is optional.",
    DBAppSettingPrivileges.PrivaViaSuperSetter,
    DBAppSettingGroupEnum.OutputManager,
    trim: AppSetting.TrimSetting.EnableTrim
  );

  /// <summary>
  /// The default has 12 waits that double from 1 to 2048 seconds, adding up to 4095 seconds, or
  /// about 68 minutes. Read as the description explains, that means up to 13 checks, because the
  /// first one needs no wait. The description speaks of seconds, but the stored type is TimeSpan.
  /// </summary>
  public static readonly DBAppSetting<TimeSpan[]> CheckForPdfVersionsSchedule =
    new(appSettingKey: "CheckForPdfVersionsSchedule",
      defaultValue: new[]
      {
        TimeSpan.FromSeconds(1),
        TimeSpan.FromSeconds(2),
        TimeSpan.FromSeconds(4),
        TimeSpan.FromSeconds(8),
        TimeSpan.FromSeconds(16),
        TimeSpan.FromSeconds(32),
        TimeSpan.FromSeconds(64),
        TimeSpan.FromSeconds(128),
        TimeSpan.FromSeconds(256),
        TimeSpan.FromSeconds(512),
        TimeSpan.FromSeconds(1024),
        TimeSpan.FromSeconds(2048)
      },
      description:
      "Number of and waiting period (in seconds) between checks for whether PDF version of documents exists. Specified as comma separated list, "
      + "e.g. \"5,10,60\" specifies up to 4 checks (first is automatic), "
      + "waiting for 5 seconds, 10 seconds, and 1 minute before each additional check.",
      privileges: DBAppSettingPrivileges.PrivaViaInstaller,
      groups: DBAppSettingGroupEnum.OutputManager,
      flags: DBAppSettingFlagEnum.EnvironmentSetting);

  /// <summary>
  /// Has the same 12-step doubling default as CheckForPdfVersionsSchedule, but is kept as a
  /// separate copy, so the two can be tuned independently.
  /// </summary>
  public static readonly DBAppSetting<TimeSpan[]> CheckForMetaDataRemoverSchedule =
    new(appSettingKey: "CheckForMetaDataRemoverSchedule",
      defaultValue: new[]
      {
        TimeSpan.FromSeconds(1),
        TimeSpan.FromSeconds(2),
        TimeSpan.FromSeconds(4),
        TimeSpan.FromSeconds(8),
        TimeSpan.FromSeconds(16),
        TimeSpan.FromSeconds(32),
        TimeSpan.FromSeconds(64),
        TimeSpan.FromSeconds(128),
        TimeSpan.FromSeconds(256),
        TimeSpan.FromSeconds(512),
        TimeSpan.FromSeconds(1024),
        TimeSpan.FromSeconds(2048)
      },
      description:
      "Number of and waiting period (in seconds) between checks for whether cleaned version of documents exists. Specified as comma separated list, "
      + "e.g. \"5,10,60\" specifies up to 4 checks (first is automatic), "
      + "waiting for 5 seconds, 10 seconds, and 1 minute before each additional check.",
      privileges: DBAppSettingPrivileges.PrivaViaInstaller,
      groups: DBAppSettingGroupEnum.OutputManager,
      flags: DBAppSettingFlagEnum.EnvironmentSetting);
}
