/*
 * Builds a dictionary setting that loads a plain Dictionary and converts it to a case-insensitive
 * one.
 */
#region

using System.Collections.Generic;
using PrivaVia.Collections.Dictionary;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;

#endregion

namespace PrivaVia.DBAppSettings
{
  public static class DBAppSettingHelper
  {
    /// <summary>
    /// This is the same text that the DBAppSetting TargetKey getter treats as a forced null target
    /// key, but the getter compares against its own literal rather than this constant.
    /// </summary>
    public const string TEMP_NULL = "##TEMP_NULL##";

    /// <summary>
    /// Builds a dictionary setting whose parsed value is rewrapped with case-insensitive ordinal
    /// keys.
    /// </summary>
    public static DBAppSetting<Dictionary<string, T>, OrdinalIgnoreCaseStringDictionary<T>> CreateOrdinalIgnoreCaseStringDictionaryDBAppSetting<T>(string appSettingKey,
      OrdinalIgnoreCaseStringDictionary<T> defaultValue, string description, List<int> privileges, List<DBAppSettingGroupEnum> groups, List<DBAppSettingFlagEnum> flags,
      System.Type dtoType = null, AppSetting.TrimSetting trim = AppSetting.TrimSetting.NoTrim)
    {
      // The lambda converts each loaded Dictionary<string, T>, while defaultValue is already of
      // the converted type.
      return new DBAppSetting<Dictionary<string, T>, OrdinalIgnoreCaseStringDictionary<T>>(appSettingKey, loadedValue => new OrdinalIgnoreCaseStringDictionary<T>(loadedValue), defaultValue, description, privileges, groups, flags,
        dtoType, trim);
    }
  }
}
