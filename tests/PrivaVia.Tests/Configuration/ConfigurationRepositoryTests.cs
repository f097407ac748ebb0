/*
 * Exercises ConfigurationRepository without a database. Configurations are written to XML files
 * and loaded back, the merged filter is applied to an in-memory list, and the update command built
 * by ConfigurationDatabaseHelper is inspected without being executed.
 */
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using PrivaVia.Configuration.Domain;
using PrivaVia.Configuration.Repository;
using PrivaVia.Configuration.Tools;
using Xunit;

namespace PrivaVia.Tests.Configuration
{
    public class ConfigurationRepositoryTests
    {
        [Fact]
        public void Exported_configurations_load_back_from_files()
        {
            string dir = Path.Combine(Path.GetTempPath(), "config-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var section = new ConfigurationSection { Name = "log4net", DeclarationTypeName = "log4net.Config.Log4NetConfigurationSectionHandler", Xml = "<log4net />" };
                // File a is built from separate setting and section arrays and file b from one
                // mixed array, so both constructor forms go through the round trip.
                ConfigurationRepository.SaveToFile(new ConfigurationCollection(new[] { new ConfigurationAppSetting("Url", "http://a", "Service address") }, new[] { section }), Path.Combine(dir, "a.xml"));
                ConfigurationRepository.SaveToFile(new ConfigurationCollection(new ConfigurationBase[] { section, new ConfigurationAppSetting("Url", "http://b", "Service address") }), Path.Combine(dir, "b.xml"));
                // The root element is never closed, so loading this file fails as malformed XML.
                File.WriteAllText(Path.Combine(dir, "broken.xml"), "<ArrayOfConfigurationBase>");

                var a = ConfigurationRepository.LoadFromFile(Path.Combine(dir, "a.xml"));
                var b = ConfigurationRepository.LoadFromFile(Path.Combine(dir, "b.xml"));
                var broken = ConfigurationRepository.LoadFromFile(Path.Combine(dir, "broken.xml"));

                Assert.True(a.Success && b.Success);
                // The section was saved with a DeclarationTypeName and comes back with
                // IncludeDeclaration set.
                Assert.True(a.Configuration.Sections.Single().IncludeDeclaration);
                Assert.Equal("http://b", b.Configuration.AppSettings.Single().Value);
                Assert.False(broken.Success);
                // A failed load returns a result instead of throwing. Its message starts with the
                // file path and leaves out the serializer's generic wrapper sentence.
                Assert.StartsWith("Error loading file '" + Path.Combine(dir, "broken.xml") + "':", broken.ErrorMessage);
                Assert.DoesNotContain("There is an error in XML document", broken.ErrorMessage);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Merged_filter_keeps_the_most_specific_item_of_the_project_and_server()
        {
            var items = new[]
            {
                new ConfigurationAppSetting("Url", "common"),
                new ConfigurationAppSetting("Url", "server") { ServerName = "S1" },
                new ConfigurationAppSetting("Url", "project", projectName: "P1"),
                new ConfigurationAppSetting("Url", "other project", projectName: "P2"),
                new ConfigurationAppSetting("Timeout", "10") { ServerName = "S2" },
            };

            // Worked example for P1 on S1: the Url items tagged P1, tagged S1 and untagged all
            // apply, and the P1 item wins as the most specific. P2's item and the Timeout on S2
            // are excluded.
            var forP1 = ConfigurationRepository.ApplyFilter(items, new ConfigurationFilter { ProjectName = "P1", ServerName = "S1", MergeType = ConfigurationFilter.MergeTypes.Merged });
            // P3 has no item of its own, so the S1 item is the most specific Url left and beats
            // the common one.
            var forP3 = ConfigurationRepository.ApplyFilter(items, new ConfigurationFilter { ProjectName = "P3", ServerName = "S1", MergeType = ConfigurationFilter.MergeTypes.Merged });

            Assert.Equal(new[] { "project" }, forP1.Select(s => s.Value));
            Assert.Equal(new[] { "server" }, forP3.Select(s => s.Value));
        }

        [Fact]
        public void Update_command_updates_both_tables_with_parameters()
        {
            var setting = new ConfigurationAppSetting("Url", "http://a", projectName: "P1") { Id = 7 };
            var cmd = new SqlCommand();

            // The helper only fills the command and nothing is executed, so an unconnected
            // SqlCommand is enough.
            new ConfigurationDatabaseHelper<ConfigurationAppSetting>().PopulateUpdateCommand(cmd, setting);

            // One command text updates both the base table and the app-setting table, keyed on
            // ConfigurationId. The values travel as parameters, not inside the text.
            Assert.Contains("update ConfigurationBase set", cmd.CommandText);
            Assert.Contains("update ConfigurationAppSetting set", cmd.CommandText);
            Assert.Contains("where ConfigurationId = @Id", cmd.CommandText);
            Assert.Equal(7, cmd.Parameters["@Id"].Value);
            Assert.Equal("http://a", cmd.Parameters["@Value"].Value);
            Assert.Equal("P1", cmd.Parameters["@ProjectName"].Value);
        }
    }
}
