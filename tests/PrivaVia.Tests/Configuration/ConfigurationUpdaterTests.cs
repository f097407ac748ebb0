/*
 * Checks two things: that ConfigurationUpdater passes the connection string from a home folder's
 * ServerMeta.config on to DBHandler's shared setting, and that connection string comments mask a
 * trailing password.
 */
using System.IO;
using PrivaVia.Configuration;
using PrivaVia.Database;
using Xunit;

namespace PrivaVia.Tests.Configuration
{
    public class ConfigurationUpdaterTests
    {
        [Fact]
        public void The_updater_hands_the_servers_connection_string_to_the_database_code()
        {
            string home = Path.Combine(Path.GetTempPath(), "f2home-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            File.WriteAllText(Path.Combine(home, "ServerMeta.config"),
                "<?xml version=\"1.0\"?><configuration><appSettings><add key=\"ServerName\" value=\"S1\" />" +
                "<add key=\"connectionString\" value=\"Data Source=db1;Initial Catalog=F2\" /></appSettings></configuration>");
            try
            {
                // Constructing the updater is enough to set the connection string. The second
                // argument is null.
                new ConfigurationUpdater(home, null);

                Assert.Equal("Data Source=db1;Initial Catalog=F2", DBHandler.ConnectionStringSetting.Value);
            }
            finally
            {
                // The connection string setting is static and shared with other tests, so its
                // override is cleared here.
                DBHandler.ConnectionStringSetting.OverrideWithValue(null);
                Directory.Delete(home, true);
            }
        }

        [Fact]
        public void A_password_that_ends_the_connection_string_is_masked_in_its_comment()
        {
            // A password at the end of the string has its value replaced by a single asterisk.
            Assert.Equal("Data Source=db1;Initial Catalog=F2;pwd=*", AppSettingReader.GetConnectionStringComment("Data Source=db1;Initial Catalog=F2;pwd=hemmelig"));
        }
    }
}
