/*
 * Maps one stored change to a setting item: its old and new value, who made the change, when, and
 * an optional comment and typed-in name. Two derived columns fill the users' docTitle by staff id
 * through SQL subqueries on [User]. ToDTO folds these names into a single display string on the
 * transfer object.
 */
using System;
using PrivaVia.Database.Generic;
using PrivaVia.DBAppSettings.DTOs;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server
{
  namespace DBAppSettings
  {
    [Relation("DBAppSettingLogEntry")]
    public class DBAppSettingLogEntry
    {
      private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

      [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
      public int Id { get; set; }
      public int DBAppSettingItemId { get; set; }
      public string OldValue { get; set; }
      public string NewValue { get; set; }
      public int StaffId { get; set; }
      [Mapping(Field.Derived, Sql = "SELECT docTitle FROM [User] WHERE [User].StaffId = DBAppSettingLogEntry.StaffId")]
      public string UserDocTitle { get; set; }
      public int? LoggedOnStaffid { get; set; }
      [Mapping(Field.Derived, Sql = "SELECT docTitle FROM [User] WHERE [User].StaffId = LoggedOnStaffId")]
      public string LoggedOnUserDocTitle { get; set; }
      public DateTime LogTime { get; set; }
      public string Comment { get; set; }
      public string UserInputName { get; set; } //No sql since user should manually enter it

      public DBAppSettingLogEntryDTO ToDTO()
      {
        // Example: with LoggedOnStaffid set this gives the localized "Ann on behalf of Bob" and
        // ignores UserInputName; otherwise a non-empty UserInputName "Carl" gives "Bob (Carl)",
        // else just "Bob".
        var userText = LoggedOnStaffid != null ? _("{0} on behalf of {1}", LoggedOnUserDocTitle, UserDocTitle) :
          !string.IsNullOrEmpty(UserInputName) ? UserDocTitle + string.Format(" ({0})", UserInputName) : UserDocTitle;
        return new DBAppSettingLogEntryDTO
        {
          Id = Id,
          UserName = userText,
          OldValue = OldValue,
          NewValue = NewValue,
          LogTime = LogTime,
          Comment = Comment
        };
      }
    }
  }
}
