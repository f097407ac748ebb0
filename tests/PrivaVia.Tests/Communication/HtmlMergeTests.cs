/*
 * Merges a hashtable into a template group file written to a fresh directory under the program's
 * base directory. The tests check the rendered text, the lookup of template names and the
 * refusals. xUnit makes a new instance for each test, and TemplateDirectory sets the directory
 * field that Dispose later deletes with all its contents.
 */
using System.Collections;
using System.IO;
using PrivaVia.Cabinet.Server.Server;
using Xunit;

namespace PrivaVia.Tests.Communication
{
    public class HtmlMergeTests : System.IDisposable
    {
        private string directory;

        public void Dispose() => Directory.Delete(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, directory), true);

        private string TemplateDirectory()
        {
            // Template directories are named relative to the program's base directory.
            directory = "htmlmerge-" + Path.GetRandomFileName();
            Directory.CreateDirectory(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, directory));
            File.WriteAllText(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, directory, "letter.stg"),
                "group letter;\n" +
                "body(data) ::= \"<p>Dear $data.name$, item $data.item; format=\\\"Roman\\\"$ on $data.today; format=\\\"yyyy\\\"$</p>\"\n");
            return directory;
        }

        [Fact]
        public void Fields_are_merged_into_the_template_with_the_number_and_date_renderers()
        {
            // The data has no today key, yet the output shows the current year, so Merge supplies
            // the date itself. The Roman renderer turns 14 into XIV, and the yyyy format gives the
            // four-digit year.
            var data = new Hashtable { ["name"] = "Anna", ["item"] = 14 };

            var html = HtmlMerge.Merge("data", data, "letter", "body", TemplateDirectory());

            Assert.Equal($"<p>Dear Anna, item XIV on {System.DateTime.Today.Year}</p>", html);
        }

        [Fact]
        public void A_missing_template_or_a_group_name_climbing_out_of_the_directory_is_refused()
        {
            var directory = TemplateDirectory();

            Assert.True(HtmlMerge.TemplateNameIsDefined("letter", "body", directory));
            Assert.False(HtmlMerge.TemplateNameIsDefined("letter", "other", directory));
            // An unknown template in a valid group throws InvalidOperationException, while a group
            // name with a parent-directory segment throws ArgumentException.
            Assert.Throws<System.InvalidOperationException>(() => HtmlMerge.Merge("data", new Hashtable(), "letter", "other", directory));
            Assert.Throws<System.ArgumentException>(() => HtmlMerge.Merge("data", new Hashtable(), "../letter", "body", directory));
        }
    }
}
