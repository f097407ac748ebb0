/*
 * Defines a cache of setting values: a concurrent map from string keys to long-keyed value
 * dictionaries, plus a change event and a refresh call per target key.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace PrivaVia.DBAppSettings
{
    public interface IDBAppSettingCache
    {
        ConcurrentDictionary<string, Dictionary<long, string?>> Cache { get; }
        string GetCacheKey(string appsettingKey, string? targetKey);
        void DBAppSettingsChanged(List<DBAppSettingLight> dbAppSettings);
        void EnsureCacheIsUpdated(string? targetKey);
        event EventHandler<DBAppSettingUpdatedEventArgs> DBAppSettingUpdated;
    }
}
