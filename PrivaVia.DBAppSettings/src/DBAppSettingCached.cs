/*
 * Wraps a database setting and keeps the result of applying a transformer to its value until the
 * setting cache reports an update for the same setting name. The value is computed lazily on first
 * read of CachedValue. The DBAppSettingUpdated event handler clears it, so the next read
 * recomputes it from Value.
 */
#region

using System;
using System.Collections.Generic;
using PrivaVia.Utility;

#endregion

namespace PrivaVia.DBAppSettings
{
  public class DBAppSettingCached<T, R> : DBAppSetting<R>
  {
    protected bool HasCachedValue;
    protected T _CachedValue;

    public DBAppSettingCached(
      string appSettingKey,
      Func<R, T> transformer,
      R defaultValue,
      string description,
      int privilege,
      DBAppSettingGroupEnum group,
      DBAppSettingFlagEnum flag = DBAppSettingFlagEnum.Empty,
      bool emptyIsDefault = false,
      AppSettingParseFailedHandler onParseFailed = null,
      AppSetting.TrimSetting trim = AppSetting.TrimSetting.EnableTrim,
      bool hideFromUnderprivilegedUsers = false,
      bool blockMultiValueTypeInClient = false,
      bool logErrorIfNoItemInDataBase = true
      ) : base(appSettingKey, defaultValue, description, new List<int> { privilege }, new List<DBAppSettingGroupEnum> { group }, new List<DBAppSettingFlagEnum> { flag }, emptyIsDefault, onParseFailed, trim, hideFromUnderprivilegedUsers, blockMultiValueTypeInClient, logErrorIfNoItemInDataBase)
    {
      Transformer = transformer;

      // The resolved cache is dereferenced here, so an IDBAppSettingCache must be registered when
      // the object is built. The subscription lasts as long as the cache object.
      DBAppSettingCache.DBAppSettingUpdated += DBAppSettingCache_DBAppSettingUpdated;
    }

    private void DBAppSettingCache_DBAppSettingUpdated(object sender, DBAppSettingUpdatedEventArgs e)
    {
      // Matching is by name only, so an update for any target key clears the cached value.
      if (e.Name == AppSettingKey)
      {
        HasCachedValue = false;
        _CachedValue = default(T);
      }
    }

    #region Public Properties

    protected Func<R, T> Transformer { get; set; }

    /// <summary>
    /// Example: after an update event for this key, HasCachedValue is false, so the next read runs
    /// Transformer(Value) once and reuses the result until the next event.
    /// </summary>
    public T CachedValue
    {
      get
      {
        if (!HasCachedValue)
        {
          _CachedValue = Transformer(Value);
          HasCachedValue = true;
        }
        return _CachedValue;
      }
    }

    #endregion
  }
}
