/*
 * Reads database-backed settings from the config file, including the per-id fallback, a null
 * default and a default built from a merge key. It checks that DBAppSettingCached transforms a
 * value once and keeps the cached raw value until a DBAppSettingsUpdated message replaces it. It
 * also covers merge-key resolution with loop detection and the choice of a row by target key.
 */
using System.Collections.Generic;
using Castle.MicroKernel.Registration;
using PrivaVia.Cabinet.Server.Server.DBAppSettings;
using PrivaVia.Castle;
using PrivaVia.DBAppSettings;
using PrivaVia.DBAppSettings.Messages;
using PrivaVia.DBAppSettings.Services;
using PrivaVia.DBAppSettings.Utility;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.NgDP.Sending;
using PrivaVia.PublicF2Service.DBAppSettings;
using Xunit;

namespace PrivaVia.Tests.Settings
{
    // Settings stored in the database, read here as a program without a server reads them: from the
    // config file (App.config) through AppSettingToDBAppSettingWrapper, cached by DBAppSettingsCache
    // (TestSetup registers it).
    public class DBAppSettingTests
    {
        [Fact]
        public void A_setting_is_read_typed_from_the_config_file_or_falls_back_to_its_default()
        {
            // The config holds a sender id for this one id, and any other id falls back to the
            // general value.
            Assert.Equal("12345678", NgDPAppSettings.GetSenderId(new Guid("619a684f-668d-4c7a-9d2d-486051282483")));
            Assert.Equal("87654321", NgDPAppSettings.GetSenderId(Guid.NewGuid()));
            Assert.Null(PublicF2ServiceAppSettings.PublicF2ServiceURL.Value);
            // The default names another setting as a merge key, which is read from the config file.
            Assert.Equal("Public", PublicF2ServiceAppSettings.ExternalDossierLinkDocumentAccessCodeValue.Value);
        }

        [Fact]
        public void A_cached_value_is_kept_until_the_settings_updated_message_arrives()
        {
            int transforms = 0;
            // transforms counts the runs of the split, which shows when the cached transformed
            // value is rebuilt.
            var queues = new DBAppSettingCached<string[], string>("Test.DBAppSettings.Queues", v => { transforms++; return v.Split(';'); }, "", "Queues", 35, DBAppSettingGroupEnum.QueueSupervision);
            Assert.Equal(new[] { "a", "b" }, queues.CachedValue);
            Assert.Equal(new[] { "a", "b" }, queues.CachedValue);
            // The second read comes from the cache, so the split ran only once.
            Assert.Equal(1, transforms);

            // The value cached before the stored setting changed (to the config file's "a;b") is
            // read until the message comes.
            var cache = ObjectContainer.PrivaViaInstance.Resolve<IDBAppSettingCache>();
            // The raw value in the shared cache entry is overwritten directly, as if it had been
            // read before the stored value changed.
            cache.Cache[cache.GetCacheKey("Test.DBAppSettings.Queues", null)][0] = "old";
            // Value returns the cached raw text and does not read the config file again.
            Assert.Equal("old", queues.Value);

            // The handler writes the new raw value into the cache; Wait lets it finish before the
            // asserts.
            new DBAppSettingsUpdatedHandler().Handle(new DBAppSettingsUpdated(new List<DBAppSettingLight>
            {
                new DBAppSettingLight { Name = "Test.DBAppSettings.Queues", Value = "a;b" }
            })).Wait();

            Assert.Equal("a;b", queues.Value);
            Assert.Equal(new[] { "a", "b" }, queues.CachedValue);
            // The new raw value makes the next CachedValue run the split again, so the count rises
            // to 2.
            Assert.Equal(2, transforms);
        }

        [Fact]
        public void Two_references_that_lead_to_one_shared_setting_are_no_loop()
        {
            // B and C both lead to D and then E, which is a shared branch. X and Y refer to each
            // other, which is a loop.
            var values = new Dictionary<string, string> { { "B", "b:$D$" }, { "C", "c:$D$" }, { "D", "d:$E$" }, { "E", "e" }, { "X", "$Y$" }, { "Y", "$X$" } };
            string Get(string name, string targetKey) => values[name];

            // D is resolved once along each branch, so visiting it twice is not treated as a loop.
            // The result is "b:d:e and c:d:e".
            Assert.Equal("b:d:e and c:d:e", DBAppSettingsUtility.ResolveMergeKeys("A", null, "$B$ and $C$", true, new HashSet<Tuple<string, string>>(), Get));
            // X leads to Y and back to X, so resolution throws ValidationException instead of
            // recursing without end.
            Assert.Throws<ValidationException>(() => DBAppSettingsUtility.ResolveMergeKeys("A", null, "$X$", true, new HashSet<Tuple<string, string>>(), Get));
        }

        [Fact]
        public void The_most_specific_target_key_wins_from_server_and_database_down_to_the_universal_row()
        {
            SimpleDBAppSettingItem Row(string targetKey) => new SimpleDBAppSettingItem { Name = "Url", TargetKey = targetKey };
            var rows = new List<SimpleDBAppSettingItem> { Row(null), Row("db1"), Row("@DB1"), Row("srv"), Row("SRV@"), Row("srv@db1") };

            // An exact server@database match wins, regardless of letter case.
            Assert.Equal("srv@db1", DBAppSettingsHandlerUtility.SelectSetting(rows, "SRV@DB1").TargetKey);
            // With no srv@db2 row, the server-only "SRV@" row beats the bare "srv" row.
            Assert.Equal("SRV@", DBAppSettingsHandlerUtility.SelectSetting(rows, "srv@db2").TargetKey);
            // Another server on db1 gets the "@DB1" row, ahead of the bare "db1".
            Assert.Equal("@DB1", DBAppSettingsHandlerUtility.SelectSetting(rows, "other@db1").TargetKey);
            // With only the universal row and "db1" left, a bare key is matched against the
            // database part.
            Assert.Equal("db1", DBAppSettingsHandlerUtility.SelectSetting(rows.GetRange(0, 2), "other@db1").TargetKey);
            // "srv2" matches no row, not even "srv" as a prefix, so the universal row with a null
            // key is chosen.
            Assert.Null(DBAppSettingsHandlerUtility.SelectSetting(rows, "srv2").TargetKey);
            // With no universal row and no match, no row is returned.
            Assert.Null(DBAppSettingsHandlerUtility.SelectSetting(rows.GetRange(1, 5), "other"));
        }
    }
}
