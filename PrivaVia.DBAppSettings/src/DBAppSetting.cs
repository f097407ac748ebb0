/*
 * Defines a typed application setting whose raw string comes from the IDBAppSettingsWrapper
 * registered in the container rather than from configuration. Raw strings are kept in a shared
 * cache that is keyed by setting name and target key, and each cache entry maps a transaction
 * start time to a value so that a reader inside a transaction sees the value recorded at or before
 * its start. After the raw string is read, ResolveDBValue expands merge keys through
 * DBAppSettingsUtility. It uses GetValueOrDefaultValue to look up each referenced setting, with
 * the same time-sliced caching, and falls back to that setting's registered default. The base
 * class turns the resolved string into R.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Collections.Dictionary;
using PrivaVia.Database;
using PrivaVia.DBAppSettings.Utility;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;
using Castle.MicroKernel;
using CuttingEdge.Conditions;
using log4net;

#endregion

namespace PrivaVia.DBAppSettings
{
  public class DBAppSetting<T, R> : AppSetting<T, R>
  {
    private static readonly ILog Logger = LogManager.GetLogger(typeof(DBAppSetting<T, R>));
    /// <summary>
    /// Shorthand used to localize the ValidationException message in GetDefaultValue.
    /// </summary>
    private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

    #region Fields & Properties

    private string _targetKey;
    /// <summary>
    /// Both services are resolved from the container on every access rather than held in a field.
    /// </summary>
    private static IDBAppSettingsWrapper DBAppSettings => ObjectContainer.PrivaViaInstance.Resolve<IDBAppSettingsWrapper>();
    private static IDBAppSettingsInfo DBAppSettingsInfo => ObjectContainer.PrivaViaInstance.Resolve<IDBAppSettingsInfo>();

    private string CacheKey => GetCacheKey(AppSettingKey, TargetKey);

    /// <summary>
    /// This is static, so it is shared by all instances of one closed DBAppSetting&lt;T, R&gt;
    /// type. Once a resolve fails, caching stays off for that type for the rest of the process.
    /// </summary>
    private static bool ResolveFailed { get; set; }

    /// <summary>
    /// Returns null when no IDBAppSettingCache is registered. Every caching path checks this and
    /// reads straight from the wrapper when it is null.
    /// </summary>
    protected IDBAppSettingCache DBAppSettingCache
    {
      get
      {
        if (ResolveFailed)
          return null;

        IDBAppSettingCache cache = null;
        try
        {
          cache = ObjectContainer.PrivaViaInstance.Resolve<IDBAppSettingCache>();
        }
        catch (ComponentNotFoundException ex)
        {
          ResolveFailed = true;
          Logger.DebugFormat("No DBAppSetting cache was found, DBAppSettings will not be cached. Error: {0}", ex.Message);
        }
        return cache;
      }
    }

    private ConcurrentDictionary<string, Dictionary<long, string>> Cache => DBAppSettingCache?.Cache;

    /// <summary>
    /// A non-empty _targetKey is a temporary override set by ValueWithTempTargetKeyWithoutCache.
    /// The sentinel value stands for an explicit null target, because a plain null would fall
    /// through to the configured default.
    /// </summary>
    private string TargetKey
    {
      get
      {
        lock (_lockObject)
        {
          if (!_targetKey.IsNullOrEmpty())
            return _targetKey == "##TEMP_NULL##" ? null : _targetKey;
        }
        // With no override, the target comes from the DBAppSettings.TargetKey configuration
        // setting.
        return DBAppSettingsAppSettings.TargetKey;
      }
      set => _targetKey = value;
    }

    private bool DoNotUseCache { get; set; }
    public string Description { get; set; }
    public List<int> Privileges { get; set; }
    public List<DBAppSettingGroupEnum> Groups { get; set; }
    public List<DBAppSettingFlagEnum> Flags { get; set; }
    public bool HideFromUnderprivilegedUsers { get; }
    public bool BlockMultiValueTypeInClient { get; set; }
    public bool LogErrorIfNoItemInDataBase { get; }
    public Type DTOType { get; set; }

    #endregion

    /// <summary>
    /// Public entry point: the setting is not required, an empty value is not treated as the
    /// default, and no missing or parse-failed handlers are set.
    /// </summary>
    public DBAppSetting(string appSettingKey, Func<T, R> transform, R defaultValue, string description, List<int> privileges, List<DBAppSettingGroupEnum> groups,
      List<DBAppSettingFlagEnum> flags, System.Type dtoType = null, AppSetting.TrimSetting trim = AppSetting.TrimSetting.NoTrim)
      : this(appSettingKey, transform, defaultValue, description, privileges, groups, flags, false, false, null, null, trim)
    {
      DTOType = dtoType;
    }

    #region Constructors&Validation

    /// <summary>
    /// Guards TargetKey, DoNotUseCache and the cache lookups. Monitor locks are re-entrant, so
    /// GetAppSettingValue can lock again while ValueWithTempTargetKeyWithoutCache already holds it.
    /// </summary>
    private readonly object _lockObject = new object();

    protected DBAppSetting(string appSettingKey, Func<T, R> transform, R defaultValue, string description, List<int> privileges, List<DBAppSettingGroupEnum> groups,
      List<DBAppSettingFlagEnum> flags, bool isRequired, bool emptyIsDefault, AppSettingMissingHandler onMissing, AppSettingParseFailedHandler onParseFailed,
      AppSetting.TrimSetting trim = AppSetting.TrimSetting.NoTrim, bool hideFromUnderprivilegedUsers = false, bool blockMultiValueTypeInClient = false, bool logErrorIfNoItemInDataBase = true) :
      base(appSettingKey, transform, defaultValue, isRequired, emptyIsDefault, onMissing, onParseFailed, trim)
    {
      // At least one privilege and one group are required. Flags may be null and become an empty
      // list.
      Condition.Requires(privileges, "privileges").IsNotEmpty();
      Condition.Requires(groups, "groups").IsNotEmpty();

      Description = description;
      Privileges = privileges;
      Groups = groups;
      Flags = flags ?? new List<DBAppSettingFlagEnum>();
      HideFromUnderprivilegedUsers = hideFromUnderprivilegedUsers;
      BlockMultiValueTypeInClient = blockMultiValueTypeInClient;
      LogErrorIfNoItemInDataBase = logErrorIfNoItemInDataBase;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Reads straight from the wrapper, bypassing the cache, and expands merge keys. It then
    /// transforms the result so that a value which cannot be converted fails here. A missing value
    /// skips the transform.
    /// </summary>
    public void ValidateValue()
    {
      string value = ResolveDBValue(GetAppSettingValueHelper());
      if (value != null)
        TransformValue(value);
    }

    /// <summary>
    /// The whole read runs under _lockObject, so other threads never see the temporary target key
    /// or the disabled cache. The finally block restores both even if Value throws.
    /// </summary>
    public R ValueWithTempTargetKeyWithoutCache(string tempTargetKey)
    {
      lock (_lockObject)
      {
        try
        {
          DoNotUseCache = true;
          TargetKey = tempTargetKey ?? "##TEMP_NULL##";
          return Value;
        }
        finally
        {
          DoNotUseCache = false;
          TargetKey = null;
        }
      }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Resolver callback for merge keys. Example: the entries are {0:"a", 100:"b"}. A transaction
    /// started at tick 150 gets "b", the value with the greatest tick at or before 150. One started
    /// at tick 50 gets "a". With no transaction, the value under tick 0 is used.
    /// </summary>
    private string GetValueOrDefaultValue(string mergeKey, string targetKey)
    {
      string dbAppSettingValue;
      if (Cache == null)
        dbAppSettingValue = DBAppSettings.GetDBAppSettingValue(mergeKey, targetKey);
      else
      {
        string cacheKey = GetCacheKey(mergeKey, targetKey);
        // A null value means there is no open transaction. Values read outside transactions are
        // stored under key 0.
        long? transactionStartTicks = DBHandler.GetTransactionStartTicks();
        if (Cache.TryGetValue(cacheKey, out Dictionary<long, string> dbValueForDifferentTimes))
        {
          // Each inner dictionary is a plain Dictionary shared through the cache, so it is locked
          // for the whole read-or-add.
          lock (dbValueForDifferentTimes)
          if (!transactionStartTicks.HasValue)
          {
            if (dbValueForDifferentTimes.ContainsKey(0))
              dbAppSettingValue = dbValueForDifferentTimes[0];
            else
            {
              string value = DBAppSettings.GetDBAppSettingValue(mergeKey, targetKey);
              dbValueForDifferentTimes.Add(0, value);
              dbAppSettingValue = value;
            }
          }
          else
          {
            IEnumerable<long> keysFromPast = dbValueForDifferentTimes.Keys?.Where(k => k <= transactionStartTicks.Value);
            if (!keysFromPast.IsNullOrEmpty())
              dbAppSettingValue = dbValueForDifferentTimes[keysFromPast.Max()];
            else
            {
              // No recorded time is at or before this transaction's start, so the store is read
              // and the result is recorded at that start time.
              string value = DBAppSettings.GetDBAppSettingValue(mergeKey, targetKey);
              dbValueForDifferentTimes.Add(transactionStartTicks.Value, value);
              dbAppSettingValue = value;
            }
          }
        }
        else
        {
          string value = DBAppSettings.GetDBAppSettingValue(mergeKey, targetKey);
          var dbValues = new Dictionary<long, string>
          {
            { transactionStartTicks ?? 0, value }
          };
          // If another thread added the key first, TryAdd fails and this value is only returned,
          // not stored.
          Cache.TryAdd(cacheKey, dbValues);
          dbAppSettingValue = value;
        }
      }
      // A null from the store falls back to the referenced setting's registered default.
      if (dbAppSettingValue == null)
        dbAppSettingValue = GetDefaultValue(mergeKey);
      return dbAppSettingValue;
    }

    /// <summary>
    /// An unknown merge key throws a ValidationException instead of resolving to null.
    /// </summary>
    private static string GetDefaultValue(string mergeKey)
    {
      if (!DBAppSettingsInfo.DBAppSettingsRuntimeInfo.ContainsKey(mergeKey))
        throw new ValidationException(_("Invalid merge key: {0}", mergeKey));
      return ((DBAppSettingsRuntimeInfo)DBAppSettingsInfo.DBAppSettingsRuntimeInfo[mergeKey]).DefaultValue;
    }

    /// <summary>
    /// Keys are built only by the cache implementation. Without a cache the key is unused, because
    /// Cache is null too.
    /// </summary>
    private string GetCacheKey(string appSettingKey, string targetKey) => DBAppSettingCache == null ? "" : DBAppSettingCache.GetCacheKey(appSettingKey, targetKey);

    /// <summary>
    /// A missing row is logged at Error or Debug level, depending on LogErrorIfNoItemInDataBase,
    /// and returns null.
    /// </summary>
    private string GetAppSettingValueHelper()
    {
      DBAppSettingLight dbAppSetting = DBAppSettings.GetDBAppSetting(AppSettingKey, TargetKey);
      if (dbAppSetting == null)
      {
        string msg = $"Could not read AppSettingKey: '{AppSettingKey}', with TargetKey: '{TargetKey}' from database.";
        if (LogErrorIfNoItemInDataBase)
          Logger.Error(msg);
        else
          Logger.Debug(msg);
        return null;
      }
      return dbAppSetting.Value;
    }

    /// <summary>
    /// Uses the same time-sliced lookup as GetValueOrDefaultValue, but keyed by this setting's own
    /// key and target. Merge keys are resolved outside the lock.
    /// </summary>
    protected override String GetAppSettingValue()
    {
      string dbAppSettingValue = null;
      string targetKey = null;
      try
      {
        targetKey = TargetKey;
        lock (_lockObject)
        {
          // The cache is skipped while ValueWithTempTargetKeyWithoutCache runs, so a temporary
          // target neither reads nor stores cached entries.
          if (Cache == null || DoNotUseCache)
            dbAppSettingValue = GetAppSettingValueHelper();
          else
          {
            var transactionStartTicks = DBHandler.GetTransactionStartTicks();
            if (Cache.TryGetValue(CacheKey, out Dictionary<long, string> dbValueForDifferentTimes))
            {
              lock (dbValueForDifferentTimes)
              if (!transactionStartTicks.HasValue)
              {
                if (dbValueForDifferentTimes.ContainsKey(0))
                  dbAppSettingValue = dbValueForDifferentTimes[0];
                else
                {
                  var value = GetAppSettingValueHelper();
                  dbValueForDifferentTimes.Add(0, value);
                  dbAppSettingValue = value;
                }
              }
              else
              {
                IEnumerable<long> keysFromPast = dbValueForDifferentTimes.Keys?.Where(k => k <= transactionStartTicks.Value);
                if (!keysFromPast.IsNullOrEmpty())
                  dbAppSettingValue = dbValueForDifferentTimes[keysFromPast.Max()];
                else
                {
                  var value = GetAppSettingValueHelper();
                  dbValueForDifferentTimes.Add(transactionStartTicks.Value, value);
                  dbAppSettingValue = value;
                }
              }
            }
            else
            {
              var value = GetAppSettingValueHelper();
              var dbValues = new Dictionary<long, string>
              {
                { transactionStartTicks ?? 0, value }
              };
              Cache.TryAdd(CacheKey, dbValues);
              dbAppSettingValue = value;
            }
          }
        }
        dbAppSettingValue = ResolveDBValue(dbAppSettingValue);
      }
      catch (ArgumentException e)
      {
        Logger.WarnFormat("Could not read AppSettingKey: '{0}', with TargetKey: '{1}', message: {2}", AppSettingKey, targetKey, e.Message);
      }
      return dbAppSettingValue;
    }

    /// <summary>
    /// Each resolution starts a new HashSet, which DBAppSettingsUtility receives for tracking
    /// (setting, target) pairs during expansion.
    /// </summary>
    private string ResolveDBValue(string dbValue)
    {
      if (dbValue == null)
        return null;

      return DBAppSettingsUtility.ResolveMergeKeys(AppSettingKey, TargetKey, dbValue, true, new HashSet<Tuple<string, string>>(), GetValueOrDefaultValue);
    }

    /// <summary>
    /// Only string defaults go through merge-key expansion. A null string default stays null, and
    /// other types return the default unchanged.
    /// </summary>
    protected override R GetDefaultValue()
    {
      if (typeof(R) == typeof(string))
      {
        string value = DefaultValue as string;
        return (R)Convert.ChangeType(ResolveDBValue(value), typeof(R));
      }
      return DefaultValue;
    }

    #endregion
  }
}
