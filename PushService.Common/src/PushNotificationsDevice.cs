/*
 * Maps a row of the PushNotificationsDevice relation, keyed by an auto-incremented Id, and reports
 * whether the row's app is the Android ID with a client version of at least 1.61.
 */
using System;
using System.Text.RegularExpressions;
using PrivaVia.Database.Generic;

namespace PushService.Common
{
    [Relation("PushNotificationsDevice")]
    public class PushNotificationsDevice
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true, ColumnName = "Id")]
        public long Id { get; set; }

        public string DeviceToken { get; set; }
        public int UserId { get; set; }
        public string AppId { get; set; }
        public string ClientVersion { get; set; }
        public int DeviceType { get; set; }
        public DateTime? ChangedDate { get; set; }

        public bool IsAndroidFirebase()
        {
            if (AppId != PushNotificationAppId.F2TouchAndroid || string.IsNullOrEmpty(ClientVersion))
                return false;

            // Drops every character other than digits and dots, so "v1.62-beta" becomes "1.62".
            var cleanedVersion = Regex.Replace(ClientVersion, @"[^0-9.]+", "", RegexOptions.Compiled);
            // TryParse rejects a bare "2" or an empty result, and "1.7" fails because its minor
            // part 7 is below 61.
            return Version.TryParse(cleanedVersion, out var v) && v >= new Version("1.61");
        }
    }
}
