/*
 * Gives tests direct access to settings and to the settings cache. Each call creates a new
 * DBAppSettingHandler for database work. Calls that change values then clear the cache resolved
 * from the container, so later reads go back to the database. When no cache component is
 * registered, the cache steps are skipped and the lookups return null.
 */
using System;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Utility;
using log4net;
using System.Collections.Concurrent;
using System.Collections.Generic;
using PrivaVia.DBAppSettings;

namespace PrivaVia.Cabinet.Server.Server
{
  namespace DBAppSettings
  {
    public class DBAppSettingsAccessService
    {
      /// <summary>
      /// Resolved again on every access. It is null when the container has no IDBAppSettingCache
      /// component, which is why callers use ?. or check for null.
      /// </summary>
      IDBAppSettingCache DBAppSettingCache => ObjectContainer.Instance.Kernel.HasComponent(typeof(IDBAppSettingCache)) ? ObjectContainer.PrivaViaInstance.Resolve<IDBAppSettingCache>() : null;
      static ILog _logger = LogManager.GetLogger(typeof(DBAppSettingsAccessService));
      static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

      public DBAppSettingsAccessService()
      {

      }

      public string GetDBAppSettingValue(string name, string targetKey)
      {
        return new DBAppSettingHandler().GetDBAppSettingValue(name, targetKey);
      }

      public void CreateDBAppSettingForTests(string name, string value, bool clearCache = true)
      {
        var item = new DBAppSettingItem { Name = name, Value = value };
        new DBAppSettingHandler().CreateDBAppSetting(item);
        // Pass false to keep stale cached values, for example to test that a read is served from
        // the cache.
        if(clearCache)
          DBAppSettingCache?.Cache?.Clear();
      }

      public DBAppSettingItem GetNullableDBAppSettingItem(string name, string targetKey = null)
      {
        return new DBAppSettingHandler().GetNullableDBAppSettingItem(name, targetKey);
      }

      public void ChangeDBAppSettingValueForTests(string name, string value, string targetKey = null, bool clearCache = true)
      {
        var handler = new DBAppSettingHandler();
        var item = handler.GetDBAppSettingItem(name, targetKey);
        handler.UpdateDBAppSetting(item, value);
        if (clearCache)
          DBAppSettingCache?.Cache?.Clear();
      }

      /// <summary>
      /// If the item found has no target key, the value is reset to null whatever oldValue is. If
      /// its key matches targetKey, ignoring case, oldValue is written back. With any other key
      /// nothing is updated, but the cache is still cleared.
      /// </summary>
      public void RestoreDBAppSettingValueForTests(string name, string oldValue, string targetKey = null)
      {
        var handler = new DBAppSettingHandler();
        var item = handler.GetDBAppSettingItem(name, targetKey);
        if (string.IsNullOrEmpty(item.TargetKey))
          handler.UpdateDBAppSetting(item, null);
        else if (string.Equals(item.TargetKey, targetKey, StringComparison.OrdinalIgnoreCase))
          handler.UpdateDBAppSetting(item, oldValue);
        DBAppSettingCache?.Cache?.Clear();
      }

      public void NullAllDBAppSettingsWithoutTargetKey()
      {
        new DBAppSettingHandler().NullAllDBAppSettingsWithoutTargetKey();
        DBAppSettingCache?.Cache?.Clear();
      }

      /// <summary>
      /// Each cache key maps to values keyed by ticks; key 0 holds the value read outside a
      /// transaction. fromCache is true only when a value is found.
      /// </summary>
      public string GetCachedValueForTests(string name, string targetKey, out bool fromCache)
      {
        fromCache = false;
        if (DBAppSettingCache == null || DBAppSettingCache.Cache == null)
          return null;

        var key = DBAppSettingCache.GetCacheKey(name, targetKey);
        if (!DBAppSettingCache.Cache.ContainsKey(key))
          return null;

        var transactionStartTicks = DBHandler.GetTransactionStartTicks();
        if (transactionStartTicks.HasValue)
        {
          // Get the cached value made for the current transaction, if any.
          var currentTransactionKey = DBAppSettingCache.Cache[key]?.Keys?.Where(k => k <= transactionStartTicks).Select(k => (long?)k).Max();
          if (!currentTransactionKey.HasValue)
          {
            return null;
          }
          fromCache = true;
          return DBAppSettingCache.Cache[key][currentTransactionKey.Value];
        }

        // Outside a transaction only the entry under key 0 counts.
        if (!DBAppSettingCache.Cache[key].ContainsKey(0))
          return null;
        fromCache = true;
        return DBAppSettingCache.Cache[key][0];
      }

      public void AddDBAppSettingToCacheForTests(List<DBAppSettingLight> dbAppSettings)
      {
        // Feeds the list through the cache's own change handling; without a registered cache
        // nothing happens.
        DBAppSettingCache?.DBAppSettingsChanged(dbAppSettings);
      }

      public void EnsureCacheIsUpdatedForTests(string targetKey)
      {
        // Skips the update when the cache or its store is missing.
        if (DBAppSettingCache == null || DBAppSettingCache.Cache == null)
          return;
        DBAppSettingCache.EnsureCacheIsUpdated(targetKey);
      }
    }
  }

}
