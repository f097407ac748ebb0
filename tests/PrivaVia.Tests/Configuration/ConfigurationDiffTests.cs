/*
 * Builds two configuration collections that share some settings and one section, compares them
 * with ConfigurationDiff, and checks two things: which items are listed as changed or present on
 * one side only, and which projects are reported for each side.
 */
using PrivaVia.Configuration.Domain;
using PrivaVia.Configuration.Tools;
using Xunit;

namespace PrivaVia.Tests.Configuration
{
    public class ConfigurationDiffTests
    {
        private static ConfigurationAppSetting Setting(string name, string value, string project = null)
        {
            return new ConfigurationAppSetting(name, value, projectName: project);
        }

        [Fact]
        public void Changed_and_one_sided_items_are_listed_and_projects_of_one_side_reported_whole()
        {
            var section = new ConfigurationSection { Name = "log4net", Xml = "<log4net />", Active = true };
            // Collection a is built from separate setting and section arrays, and b from one mixed
            // ConfigurationBase array. The same section instance sits in both, so it never shows
            // as a difference.
            var a = new ConfigurationCollection(new[] { Setting("Url", "http://a"), Setting("Same", "1"), Setting("Gone", "x"), Setting("Only", "1", "MailImport") },
                                                new[] { section });
            var b = new ConfigurationCollection(new ConfigurationBase[] { Setting("Same", "1"), Setting("Url", "http://b"), Setting("Only", "2", "PdfGenerator"), section });

            var diff = new ConfigurationDiff(a, b);

            // Of a's four settings, only Gone and Url become items. Same matches, and each Only
            // setting belongs to a project that exists on one side only, so it is reported under
            // Projects instead. The assertions expect Gone ahead of Url, though Url comes first in
            // a.
            Assert.Equal(2, diff.DiffItems.Count);
            Assert.Equal("http://a", ((ConfigurationAppSetting)diff.DiffItems[1].A).Value);
            Assert.Equal("http://b", ((ConfigurationAppSetting)diff.DiffItems[1].B).Value);
            Assert.Equal("Gone", diff.DiffItems[0].A.Name);
            Assert.Null(diff.DiffItems[0].B);
            Assert.Equal(new[] { "MailImport" }, diff.Projects.ProjectsInA);
            Assert.Equal(new[] { "PdfGenerator" }, diff.Projects.ProjectsInB);
        }
    }
}
