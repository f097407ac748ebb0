/*
 * Loads an in-memory collection into the process-wide AppSettingsProvider and reads settings
 * typed, converted, defaulted and merged. It also covers a value that cannot be parsed. The shared
 * collection name keeps these tests from running in parallel with the other tests that
 * reinitialize the provider.
 */
using System.Collections.Specialized;
using PrivaVia.Utility;
using Xunit;

namespace PrivaVia.Tests.Settings
{
    [Collection("AppSettingsProvider")]
    public class AppSettingTests
    {
        [Fact]
        public void Settings_are_read_typed_from_the_configured_app_settings()
        {
            AppSettingsProvider.Initialize(new NameValueCollection
            {
                ["Test.TimeoutSeconds"] = " 5 ",
                ["Test.Root"] = "/data",
                ["Test.LocalizeDir"] = "$Test.Root$/dict/$$1",
            });

            // " 5 " is read as the int 5 despite the spaces and converted to 5 seconds. The
            // one-minute default is not used.
            AppSetting<int, TimeSpan> timeout = new AppSetting<int, TimeSpan>("Test.TimeoutSeconds", s => TimeSpan.FromSeconds(s), TimeSpan.FromMinutes(1));
            Assert.Equal(TimeSpan.FromSeconds(5), (TimeSpan)timeout);
            Assert.True(timeout.HasValue);
            // A missing key gives the default, 7.
            Assert.Equal(7, new AppSetting<int>("Test.Absent", 7).Value);
            // $Test.Root$ is replaced with "/data", and "$$" stands for a single "$", giving
            // "/data/dict/$1".
            Assert.Equal("/data/dict/$1", new MergeableAppSetting("Test.LocalizeDir").Value);
        }

        [Fact]
        public void A_value_that_cannot_be_parsed_goes_to_the_handler_or_throws()
        {
            AppSettingsProvider.Initialize(new NameValueCollection { ["Test.Count"] = "many" });
            string failedKey = null;

            // With a handler, "many" does not throw. The handler gets the key, and the default 3
            // is used.
            var handled = new AppSetting<int>("Test.Count", 3, onParseFailed: (key, value, ex) => failedKey = key);
            Assert.Equal(3, handled.Value);
            Assert.Equal("Test.Count", failedKey);
            // Without a handler, reading Value throws the parse's FormatException.
            Assert.Throws<FormatException>(() => new AppSetting<int>("Test.Count", 3).Value);
        }
    }
}
