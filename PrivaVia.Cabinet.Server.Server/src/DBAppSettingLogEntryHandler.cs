/*
 * Writes, reads and deletes log entries for setting items through a generic handler bound to
 * DBAppSettingLogEntry. Each new entry is stamped with the staff ids of the user info given at
 * construction and with the current local time passed through TruncateMilliseconds. Old and new
 * values pass through GetValueWithCustomType before storage, so the log may hold display text
 * rather than the raw values.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.DBAppSettings;
using PrivaVia.DBAppSettings.Utility;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using log4net;

namespace PrivaVia.Cabinet.Server.Server
{
  namespace DBAppSettings
  {
    public class DBAppSettingLogEntryHandler
    {
      private GenericHandler<DBAppSettingLogEntry> Handler { get; set; }

      private readonly EsdhUserInfo CurrentUser;
      private readonly ILog Logger;
      private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
      public DBAppSettingLogEntryHandler(EsdhUserInfo currentUser)
      {
        Handler = new GenericHandler<DBAppSettingLogEntry>();
        CurrentUser = currentUser;
        Logger = LogManager.GetLogger(typeof(DBAppSettingLogEntryHandler));        
      }

      /// <summary>
      /// The item must be non-null, or Conditions throws; item.Value is taken as the new value, so
      /// the item should already hold it. Returns the id created by the handler, cast to int.
      /// </summary>
      public int CreateLogEntry(DBAppSettingItem item, DBAppSettingsRuntimeInfo runtimeInfo, string oldValue, string comment, string userInputName)
      {
        Condition.Requires(item).IsNotNull();

        var entry = new DBAppSettingLogEntry
        {
          DBAppSettingItemId = item.Id,
          OldValue = GetValueWithCustomType(runtimeInfo, oldValue),
          NewValue = GetValueWithCustomType(runtimeInfo, item.Value),
          StaffId = CurrentUser.StaffId,
          LoggedOnStaffid = CurrentUser.LogOnUserStaffId,
          LogTime = DateTime.Now.TruncateMilliseconds(),
          Comment = comment,
          UserInputName = userInputName
        };

        return (int)Handler.Create(entry);
      }

      /// <summary>
      /// Without runtime info the value is kept as given. A null value becomes localized text such
      /// as "Default value (5)" from the runtime default. A non-null custom-type value is replaced
      /// by CustomTypeString, so its content is not logged.
      /// </summary>
      private string GetValueWithCustomType(DBAppSettingsRuntimeInfo runtimeInfo, string value)
      {
        if (runtimeInfo == null)
          return value;
        if (value == null)
          value = _("Default value ({0})", runtimeInfo.DefaultValue);
        else if (runtimeInfo.IsCustomType)
          value = DBAppSettingsUtility.CustomTypeString;

        return value;
      }

      public List<DBAppSettingLogEntry> GetLog(int dbAppSettingItemId)
      {
        // The anonymous object supplies the @dbAppSettingItemId parameter; entries come back with
        // their derived user titles filled by the mapping.
        return Handler.Read("DBAppSettingItemId = @dbAppSettingItemId", new { dbAppSettingItemId });
      }

      public void DeleteLogEntries(int dbAppSettingItemId)
      {
        Handler.Delete("DBAppSettingItemId = @param1", dbAppSettingItemId);
      }
    }
  }
}
