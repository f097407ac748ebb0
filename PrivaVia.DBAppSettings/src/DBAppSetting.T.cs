/*
 * Defines settings whose stored and parsed types are the same, by handing DBAppSetting<T, T> an
 * identity transform. Each overload takes privileges, groups and flags in one of several forms:
 * lists, single values, a mix of the two, or the PrivilegeList, GroupList and FlagList types. The
 * overloads that take single values wrap each one in a one-element list and chain to the first
 * list overload. Every overload passes false for isRequired and null for the missing handler.
 * Every overload also defaults trimming to EnableTrim, while the two-type base constructors
 * default to NoTrim.
 */
#region

using System.Collections.Generic;
using PrivaVia.Utility;

#endregion

namespace PrivaVia.DBAppSettings
{
  /// <summary>
  /// Setting whose stored and parsed types match, using an identity transform and trimming enabled
  /// by default.
  /// </summary>
  public class DBAppSetting<T> : DBAppSetting<T, T>
  {
    /// <summary>
    /// Settings built through these constructors are never required, and have no missing handler.
    /// </summary>
    public DBAppSetting(string appSettingKey, T defaultValue, string description, List<int> privileges, List<DBAppSettingGroupEnum> groups, List<DBAppSettingFlagEnum> flags = null,
    bool emptyIsDefault = false, AppSettingParseFailedHandler onParseFailed = null, AppSetting.TrimSetting trim = AppSetting.TrimSetting.EnableTrim, bool hideFromUnderprivilegedUsers = false,
    bool blockMultiValueTypeInClient = false, bool logErrorIfNoItemInDataBase = true)
      : base(appSettingKey, x => x, defaultValue, description, privileges, groups, flags, false, emptyIsDefault, null, onParseFailed, trim, hideFromUnderprivilegedUsers, blockMultiValueTypeInClient, logErrorIfNoItemInDataBase)
    {
    }

    /// <summary>
    /// Single privilege, group and flag are wrapped in one-element lists; Empty is still stored as
    /// a flag.
    /// </summary>
    public DBAppSetting(string appSettingKey, T defaultValue, string description, int privilege, DBAppSettingGroupEnum group, DBAppSettingFlagEnum flag = DBAppSettingFlagEnum.Empty,
      bool emptyIsDefault = false, AppSettingParseFailedHandler onParseFailed = null, AppSetting.TrimSetting trim = AppSetting.TrimSetting.EnableTrim, bool hideFromUnderprivilegedUsers = false,
      bool blockMultiValueTypeInClient = false, bool logErrorIfNoItemInDataBase = true)
      : this(appSettingKey, defaultValue, description, new List<int> { privilege }, new List<DBAppSettingGroupEnum> { group }, new List<DBAppSettingFlagEnum> { flag },
      emptyIsDefault, onParseFailed, trim, hideFromUnderprivilegedUsers, blockMultiValueTypeInClient, logErrorIfNoItemInDataBase)
    {
    }

    /// <summary>
    /// This overload wraps the single privilege and flag but passes the groups list through as
    /// given, so an empty groups list still throws in the base constructor's non-empty check. The
    /// flag defaults to Empty, which means a one-element list holding Empty is stored rather than
    /// an empty list.
    /// </summary>
    public DBAppSetting(string appSettingKey, T defaultValue, string description, int privilege, List<DBAppSettingGroupEnum> groups, DBAppSettingFlagEnum flag = DBAppSettingFlagEnum.Empty,
      bool emptyIsDefault = false, AppSettingParseFailedHandler onParseFailed = null, AppSetting.TrimSetting trim = AppSetting.TrimSetting.EnableTrim, bool hideFromUnderprivilegedUsers = false,
      bool blockMultiValueTypeInClient = false, bool logErrorIfNoItemInDataBase = true)
      : this(appSettingKey, defaultValue, description, new List<int> { privilege }, groups, new List<DBAppSettingFlagEnum> { flag },
      emptyIsDefault, onParseFailed, trim, hideFromUnderprivilegedUsers, blockMultiValueTypeInClient, logErrorIfNoItemInDataBase)
    {
    }

    /// <summary>
    /// This overload wraps the privilege and group but passes flags through unchanged. A null flags
    /// list is replaced with an empty list by the base constructor, while a list holding only Empty
    /// is kept as it is.
    /// </summary>
    public DBAppSetting(string appSettingKey, T defaultValue, string description, int privilege, DBAppSettingGroupEnum group, List<DBAppSettingFlagEnum> flags,
      bool emptyIsDefault = false, AppSettingParseFailedHandler onParseFailed = null, AppSetting.TrimSetting trim = AppSetting.TrimSetting.EnableTrim, bool hideFromUnderprivilegedUsers = false,
      bool blockMultiValueTypeInClient = false, bool logErrorIfNoItemInDataBase = true)
      : this(appSettingKey, defaultValue, description, new List<int> { privilege }, new List<DBAppSettingGroupEnum> { group }, flags,
      emptyIsDefault, onParseFailed, trim, hideFromUnderprivilegedUsers, blockMultiValueTypeInClient, logErrorIfNoItemInDataBase)
    {
    }

    /// <summary>
    /// The list types convert implicitly from single enum values, so one enum can be passed where a
    /// list is expected.
    /// </summary>
    public DBAppSetting(string appSettingKey, T defaultValue, string description, PrivilegeList privileges, GroupList groups, FlagList flags = null,
      bool emptyIsDefault = false, AppSettingParseFailedHandler onParseFailed = null, AppSetting.TrimSetting trim = AppSetting.TrimSetting.EnableTrim, bool hideFromUnderprivilegedUsers = false,
      bool blockMultiValueTypeInClient = false, bool logErrorIfNoItemInDataBase = true)
      : base(appSettingKey, x => x, defaultValue, description, privileges, groups, flags, false, emptyIsDefault, null, onParseFailed, trim, hideFromUnderprivilegedUsers, blockMultiValueTypeInClient, logErrorIfNoItemInDataBase)
    {
    }
  }
}
