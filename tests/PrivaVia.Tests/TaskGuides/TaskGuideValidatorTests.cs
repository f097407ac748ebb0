/*
 * Runs the task guide validator as a separate process against temporary folders of guide and
 * fields files, then inspects its XML report on standard output and its complaints on standard
 * error. Each test writes its files under a fresh folder and calls Run with that folder, a search
 * templates folder named relative to the program's folder, the same test folder again, and the
 * TaskGuides folder beside the program. Each test then deletes what it made in a finally block. A
 * completed run exits with 0 and reports a total error count with a File element only for files
 * that have errors. A guide folder that does not exist gives exit code 1 and an empty report.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace PrivaVia.Tests.TaskGuides
{
    public class TaskGuideValidatorTests
    {
        /// <summary>
        /// A minimal guide with a titled main process holding one titled step. The tests derive
        /// broken or extended guides from it by string replacement, so fragments such as
        /// '&lt;GuideData /&gt;' and '&lt;MainProcess Title="Main"' must stay in it word for word.
        /// </summary>
        private const string Guide = "<TaskGuide xmlns=\"http://schemas.example/taskguide/guide/schema/2011/07/01\" Title=\"Simple\">" +
            "<GuideData /><MainProcess Title=\"Main\" ItemKey=\"main\"><Processes><Process Title=\"Step\" ItemKey=\"step\" /></Processes></MainProcess></TaskGuide>";

        /// <summary>
        /// Starts the validator found beside the test assembly and returns its exit code, standard
        /// output and standard error. The arguments are joined with single spaces and are not
        /// quoted, so each argument must be free of spaces. Reading the streams to the end before
        /// WaitForExit keeps the child from blocking on a full output pipe while the test waits.
        /// </summary>
        private static (int, string, string) Run(params string[] args)
        {
            var start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TaskGuideValidator.exe"), string.Join(" ", args))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd();
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output, error);
            }
        }

        [Fact]
        public void Report_names_the_broken_guide_and_passes_the_valid_one()
        {
            // A GUID-named folder per test keeps runs from seeing each other's files.
            string dir = Path.Combine(Path.GetTempPath(), "tgvalidator-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "simple.guide.xml"), Guide);
            // The broken copy drops the Title attribute of the main process; the report words this
            // as a process where 'Title' is empty.
            File.WriteAllText(Path.Combine(dir, "broken.guide.xml"), Guide.Replace("<MainProcess Title=\"Main\"", "<MainProcess"));
            try
            {
                // No search templates: the folder beside the program that holds only their schema.
                var (exitCode, report, _) = Run(dir, "SearchTemplates", dir, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TaskGuides"));

                // Exit code 0 means the run completed even though the report holds an error. The
                // count of 1 shows the valid guide added none.
                Assert.Equal(0, exitCode);
                Assert.Contains("<TotalErrors>1</TotalErrors>", report);
                Assert.Contains("<File Name=\"broken.guide.xml\">", report);
                Assert.Contains("contains a process where 'Title' is empty", report);
                // A file without errors is left out of the report altogether.
                Assert.DoesNotContain("simple.guide.xml", report);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // The search templates folder is named relative to the program's folder, as its settings name it.
        [Fact]
        public void A_misspelt_field_in_a_search_template_input_is_reported()
        {
            string dir = Path.Combine(Path.GetTempPath(), "tgvalidator-search-" + Guid.NewGuid().ToString("N"));
            string templates = "tgtemplates-" + Guid.NewGuid().ToString("N");
            // The folder gets a GUID name beside the program and is removed in the finally block
            // together with the temporary folder.
            string templatesDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, templates);
            Directory.CreateDirectory(dir);
            Directory.CreateDirectory(templatesDir);
            // The schema is copied from the program's own SearchTemplates folder. The new folder
            // then holds that schema plus one template, 'cases', with the int column 'Number'.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SearchTemplates", "SearchTemplate.xsd"), Path.Combine(templatesDir, "SearchTemplate.xsd"));
            File.WriteAllText(Path.Combine(templatesDir, "cases.config"), "<SearchTemplates xmlns=\"http://privavia.com/f2/searchtemplate/search/schema/2017/05/09\">" +
                "<SearchTemplate Id=\"cases\" Title=\"Cases\" Entity=\"Case\" DataSource=\"dbo.Cases\"><Columns><IntColumn Id=\"Number\" Title=\"Number\" Value=\"Number\" /></Columns></SearchTemplate></SearchTemplates>");
            // The fields file declares the search template 'Found' over the source 'cases', which
            // the guide then uses with an input.
            File.WriteAllText(Path.Combine(dir, "search.fields.xml"), "<FieldsDefinition xmlns=\"http://privavia.com/infofields/schema/2012/04/01\">" +
                "<SearchTemplates><SearchTemplate Name=\"Found\" Type=\"string\" Source=\"cases\" /></SearchTemplates></FieldsDefinition>");
            // The guide declares the variable 'Count', but the input expression reads 'Cuont'. The
            // single expected error is this unknown identifier.
            File.WriteAllText(Path.Combine(dir, "search.guide.xml"), Guide.Replace("<GuideData />", "<Variables><Variable Name=\"Count\" Type=\"int\" Value=\"1\" /></Variables>" +
                "<SearchTemplates><SearchTemplate Name=\"Found\" Source=\"cases\"><Inputs><Input Parameter=\"Number\">Cuont + 1</Input></Inputs></SearchTemplate></SearchTemplates><GuideData />"));
            try
            {
                var (exitCode, report, _) = Run(dir, templates, dir, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TaskGuides"));

                Assert.Equal(0, exitCode);
                Assert.Contains("<TotalErrors>1</TotalErrors>", report);
                Assert.Contains("<File Name=\"search.guide.xml\">", report);
                // The message names the identifier, the whole expression, the input parameter and
                // the guide's search template.
                Assert.Contains("The identifier 'Cuont' used in expression 'Cuont + 1' for input 'Number' in task guide search template 'Found'", report);
            }
            finally
            {
                Directory.Delete(dir, true);
                Directory.Delete(templatesDir, true);
            }
        }

        // The names come from the fields' record type alone: the guide extends the record and adds no variable.
        [Fact]
        public void A_base_record_variable_named_like_a_global_field_or_variant_is_reported_as_ambiguous()
        {
            string dir = Path.Combine(Path.GetTempPath(), "tgvalidator-record-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The record 'Row' has the variables 'Amount' and 'Total'. 'Amount' is also a global
            // field, and 'Total' matches the variant the guide declares, giving one ambiguity
            // each.
            File.WriteAllText(Path.Combine(dir, "rows.fields.xml"), "<FieldsDefinition xmlns=\"http://privavia.com/infofields/schema/2012/04/01\">" +
                "<Fields><Field Name=\"Amount\" Type=\"int\" Title=\"Amount\" /><Field Name=\"Rows\" Type=\"RowList\" Title=\"Rows\" /></Fields>" +
                "<Types><Record Name=\"Row\"><Variables><Variable Name=\"Amount\" Type=\"int\" Value=\"1\" /><Variable Name=\"Total\" Type=\"int\" Value=\"2\" /></Variables>" +
                "<Fields><Field Name=\"Text\" Type=\"string\" Title=\"Text\" /></Fields></Record><List Name=\"RowList\" Type=\"Row\" /></Types></FieldsDefinition>");
            File.WriteAllText(Path.Combine(dir, "rows.guide.xml"), Guide.Replace("<GuideData />",
                "<Variants><Variant Name=\"Total\" Type=\"int\" Value=\"3\" /></Variants><Types><Record Extends=\"Row\" /></Types><GuideData />"));
            try
            {
                var (exitCode, report, _) = Run(dir, "SearchTemplates", dir, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TaskGuides"));

                Assert.Equal(0, exitCode);
                // Two errors, one per clashing name, and each says what kind of global name it
                // clashes with.
                Assert.Contains("<TotalErrors>2</TotalErrors>", report);
                Assert.Contains("The record variable name 'Amount' in the record 'Row' in the guide 'Simple' is ambiguous. It is also the name of a global field.", report);
                Assert.Contains("The record variable name 'Total' in the record 'Row' in the guide 'Simple' is ambiguous. It is also the name of a global variant.", report);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void An_item_visibility_rule_without_values_is_reported_as_an_invalid_value()
        {
            string dir = Path.Combine(Path.GetTempPath(), "tgvalidator-itemvisible-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The field 'Picked' uses the enumeration 'Palette'. Its ItemVisible rule holds an
            // Item with only the text 'true' and no Value attribute, so the validator sees an
            // empty value.
            File.WriteAllText(Path.Combine(dir, "colours.fields.xml"), "<FieldsDefinition xmlns=\"http://privavia.com/infofields/schema/2012/04/01\">" +
                "<Types><Enumeration Name=\"Palette\"><Item Value=\"Red\" Title=\"Red\" /></Enumeration></Types>" +
                "<Fields><Field Name=\"Picked\" Type=\"Palette\"><ItemVisible><Item>true</Item></ItemVisible></Field></Fields></FieldsDefinition>");
            // The guide lays out the field, and the reported message names that DataField.
            File.WriteAllText(Path.Combine(dir, "colours.guide.xml"), Guide.Replace("<GuideData />", "<GuideData><Layout><DataField Name=\"Picked\" /></Layout></GuideData>"));
            try
            {
                var (exitCode, report, _) = Run(dir, "SearchTemplates", dir, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TaskGuides"));

                Assert.Equal(0, exitCode);
                Assert.Contains("<TotalErrors>1</TotalErrors>", report);
                Assert.Contains("Invalid enum Value '' in ItemVisible.Item for DataField 'Picked'", report);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void A_missing_folder_is_named_and_nothing_is_reported()
        {
            // The folder is never created. The validator complains on standard error, leaves the
            // report empty and exits with 1, and the last assert shows it did not create the
            // folder either.
            string dir = Path.Combine(Path.GetTempPath(), "tgvalidator-missing-" + Guid.NewGuid().ToString("N"));

            var (exitCode, report, error) = Run(dir);

            Assert.Equal(1, exitCode);
            Assert.Equal("", report);
            Assert.Contains($"The folder '{dir}' does not exist.", error);
            Assert.False(Directory.Exists(dir));
        }
    }
}
