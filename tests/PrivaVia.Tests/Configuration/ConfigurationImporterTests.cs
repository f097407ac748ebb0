/*
 * Lays out a home folder of config files in a temporary directory, reads it with
 * ConfigurationImporter against existing settings, and saves the chosen values back.
 * ServerMeta.config sits at the root. Each project folder has a ProjectMeta.config that names the
 * project and gives the path of its target config file, relative to that folder.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using PrivaVia.Configuration.Domain;
using PrivaVia.Configuration.Tools;
using Xunit;

namespace PrivaVia.Tests.Configuration
{
    public class ConfigurationImporterTests
    {
        private static void WriteAppSettings(string path, params string[] keysAndValues)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Arguments pair up as key then value. Integer division drops a trailing unpaired key,
            // so four arguments give two add elements and five would still give two.
            var adds = string.Concat(Enumerable.Range(0, keysAndValues.Length / 2)
                .Select(i => $"<add key=\"{keysAndValues[2 * i]}\" value=\"{keysAndValues[2 * i + 1]}\" />"));
            File.WriteAllText(path, $"<?xml version=\"1.0\"?><configuration><appSettings>{adds}</appSettings></configuration>");
        }

        [Fact]
        public void Settings_are_read_from_the_projects_files_and_chosen_values_saved()
        {
            string home = Path.Combine(Path.GetTempPath(), "f2home-" + Guid.NewGuid().ToString("N"));
            try
            {
                WriteAppSettings(Path.Combine(home, "ServerMeta.config"), "ServerName", "S1", "connectionString", "c2VydmVy");
                WriteAppSettings(Path.Combine(home, "Service", "ProjectMeta.config"), "ProjectName", "F2Service", "TargetConfig", "bin/F2Service.exe.config");
                WriteAppSettings(Path.Combine(home, "Service", "bin", "F2Service.exe.config"), "connectionString", "x", "Shared", "from service", "Edited", "file2", "New", "1");
                WriteAppSettings(Path.Combine(home, "Mail", "ProjectMeta.config"), "ProjectName", "MailImport", "TargetConfig", "Mail.config");
                WriteAppSettings(Path.Combine(home, "Mail", "Mail.config"), "Shared", "from mail");

                var shared = new ConfigurationAppSetting("Shared", "old");
                // Value is changed from the constructed 'file' to 'mine', while the service's file
                // holds 'file2'. That makes this item a conflict that is not imported by default,
                // so it keeps 'mine' after saving.
                var edited = new ConfigurationAppSetting("Edited", "file", projectName: "F2Service") { Value = "mine" };
                var all = new Collection<ConfigurationAppSetting> { shared, edited };
                var importer = new ConfigurationImporter(home, all);

                var items = importer.ReadItemsFromConfigurationFiles();

                // The connectionString in the service's file yields no item. Shared, found in both
                // projects' files, comes back without a project and with the service's value
                // rather than the mail project's.
                Assert.Equal(new[] { "Edited", "Shared", "New" }, items.Select(i => i.Name));
                Assert.True(items[0].Conflict);
                Assert.False(items[0].UseImportedValue);
                Assert.Null(items[1].ProjectName);
                Assert.Equal("from service", items[1].ImportedValue);
                Assert.True(items[1].UseImportedValue);
                Assert.False(items[2].Exists);
                Assert.False(items[2].UseImportedValue);

                // New is unknown to the existing settings, so it is not imported until chosen.
                // Saving then adds it to the collection under the project whose file held it.
                items[2].UseImportedValue = true;
                importer.SaveChosenValues(items);

                Assert.Equal("from service", shared.Value);
                Assert.Equal("mine", edited.Value);
                Assert.Equal("F2Service", all.Single(s => s.Name == "New").ProjectName);
            }
            finally
            {
                // The recursive delete removes the whole temporary home, even when an assertion
                // has failed.
                Directory.Delete(home, true);
            }
        }
    }
}
