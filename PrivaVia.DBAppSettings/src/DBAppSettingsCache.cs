/*
 * A process-wide cache of raw setting strings, keyed by setting name and target. Each key maps a
 * transaction start tick, or 0 when no transaction is open, to the value read at that point.
 * Change notifications and EnsureCacheIsUpdated re-read values from the wrapper through
 * AddValueToCache, which overwrites the entry for the current time and raises DBAppSettingUpdated.
 * DBAppSetting instances read this dictionary directly and subscribe to the event.
 * EnsureCacheIsUpdated empties the queued UpdatedDBAppSettings under a lock before refreshing, so
 * settings queued during the refresh wait for the next call.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Utility;
using log4net;

#endregion

namespace PrivaVia.DBAppSettings
{
  public class DBAppSettingsCache : IDBAppSettingCache
  {
    #region Fields & Properties

    private ConcurrentDictionary<string, Dictionary<long, string>> _cache;
    private List<DBAppSettingLight> _updatedDBAppSettings;

    private IDBAppSettingsWrapper DBAppSettings => ObjectContainer.PrivaViaInstance.Resolve<IDBAppSettingsWrapper>();

    /// <summary>
    /// Created lazily. The outer dictionary is thread-safe, but each inner Dictionary must be
    /// locked by whoever touches it.
    /// </summary>
    public ConcurrentDictionary<string, Dictionary<long, string>> Cache => _cache ??= new ConcurrentDictionary<string, Dictionary<long, string>>();

    public event EventHandler<DBAppSettingUpdatedEventArgs> DBAppSettingUpdated;
    private ILog Logger = LogManager.GetLogger(typeof(DBAppSettingsCache));
    public List<DBAppSettingLight> UpdatedDBAppSettings => _updatedDBAppSettings ??= new List<DBAppSettingLight>();

    #endregion

    public DBAppSettingsCache()
    {
      Cache.Clear();
    }

    #region Public Methods

    /// <summary>
    /// Example: ("Mail.Host", "SiteA") gives "Mail.Host[&amp;]SiteA". A null or empty target gives
    /// "Mail.Host".
    /// </summary>
    public string GetCacheKey(string appsettingKey, string targetKey)
    {
      string cacheKey = appsettingKey;
      if (!string.IsNullOrEmpty(targetKey)) cacheKey += "[&]" + targetKey;
      return cacheKey;
    }

    public void DBAppSettingChanged(DBAppSettingLight dbAppSetting)
    {
      // Single changes are refreshed under the configured default target key, not the item's own
      // TargetKey.
      AddValueToCache(dbAppSetting, DBAppSettingsAppSettings.TargetKey);
    }

    public virtual void DBAppSettingsChanged(List<DBAppSettingLight> dbAppSettings)
    {
      foreach (var dbAppSetting in dbAppSettings)
      {
        Logger.Debug($"DbAppSetting '{dbAppSetting.Name}@{dbAppSetting.TargetKey}' changed to '{dbAppSetting.Value}'");
        DBAppSettingChanged(dbAppSetting);
      }
    }

    /// <summary>
    /// Copies and clears the list under one lock, so an item queued at the same time is either in
    /// the copy or left for the next call.
    /// </summary>
    private List<DBAppSettingLight> RemoveAndGetUpdatedDBAppSettings()
    {
      lock (UpdatedDBAppSettingsLock)
      {
        List<DBAppSettingLight> updated = new List<DBAppSettingLight>(UpdatedDBAppSettings);
        UpdatedDBAppSettings.Clear();
        return updated;
      }
    }

    protected void AddValueToCache(DBAppSettingLight item, string targetKey)
    {
      // The value is re-read from the wrapper, and the item's own Value is not used for the cache.
      string value = DBAppSettings.GetDBAppSettingValue(item.Name, targetKey);
      string cacheKey = GetCacheKey(item.Name, targetKey);
      long? transactionStartTicks = DBHandler.GetTransactionStartTicks();
      if (Cache.TryGetValue(cacheKey, out Dictionary<long, string> dbValueForDifferentTimes))
      {
        lock (dbValueForDifferentTimes)
          dbValueForDifferentTimes[transactionStartTicks ?? 0] = value;
        Logger.Debug($"Value '{value}' replaced in cache for Key '{cacheKey}' and transactionStartTicks: {transactionStartTicks}");
      }
      else
      {
        var addValue = new Dictionary<long, string>
        {
          { transactionStartTicks ?? 0, value }
        };
        if (Cache.TryAdd(cacheKey, addValue))
          Logger.Debug($"Value '{value}' added to cache for Key '{cacheKey}' and transactionStartTicks: {transactionStartTicks}");
        else
          Logger.Debug($"Failed to add Value '{value}' to cache for Key '{cacheKey}' and transactionStartTicks: {transactionStartTicks}");
      }
      // The event carries the item's Name, TargetKey and Value as passed in, which may differ from
      // the value just read and the targetKey used.
      OnDBAppSettingUpdated(item, targetKey);
    }

    /// <summary>
    /// This lock is static, so it is shared by every cache instance even though each instance has
    /// its own list.
    /// </summary>
    private static object UpdatedDBAppSettingsLock = new object();

    public void EnsureCacheIsUpdated(string targetKey)
    {
      // Checking the count first avoids taking the lock when nothing is queued.
      if (UpdatedDBAppSettings.Count == 0)
        return;

      // Make a copy and remove the current updated db app settings to avoid recursion due db app settings is changed again.
      List<DBAppSettingLight> updatedDbAppSettings = RemoveAndGetUpdatedDBAppSettings();
      if (updatedDbAppSettings.Count > 0)
      {
        foreach (var dbAppSetting in updatedDbAppSettings)
        {
          AddValueToCache(dbAppSetting, targetKey);
        }
      }
    }
    private void OnDBAppSettingUpdated(DBAppSettingLight item, string targetKey)
    {
      DBAppSettingUpdated?.Invoke(this, new DBAppSettingUpdatedEventArgs(item.Name, item.TargetKey, item.Value));
    }
    #endregion
  }
}
