/*
 * Tests of the task-guide server: the guide parser reading a folder of guide files against the
 * shipped schemas, its check errors, guide and field variables, the state calculator's visibility
 * and completion, the localization check, the message for a failed transactional action, the
 * ignore-filter parser's reload on a file change, and the SQL of saving an assigned dossier.
 * Folder tests build a fresh temporary folder, copy the .xsd files into it because no schema
 * folder is set, and delete it in a finally block. Statement tests wrap the call in a
 * StatementRecorder and read the recorded SQL.
 */
using System;
using System.IO;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing;
using PrivaVia.Product.F2.Common;
using PrivaVia.Cabinet.Server.Server;
using PrivaVia.Cabinet.Server.Server.IgnoreFilter.IgnoreFilterParsing;
using PrivaVia.Cabinet.Server.Server.TaskManagement;
using PrivaVia.Cabinet.Server.Server.TaskManagement.InfoFieldsParsing;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Expressions;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Utility;
using PrivaVia.Castle;
using PrivaVia.DBAppSettings;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Utility;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Product.F2.Common.TaskManagement;
using Xunit;

namespace PrivaVia.Tests.TaskGuides
{
    public class TaskGuideServerTests
    {
        /// <summary>
        /// Guide template: {0} is the title and {1} the Value of the bool variable Ready, which the
        /// one process's Visible rule reads. Tests put an expression into {1}, or splice tasks in
        /// by replacing the text ` Visible="Ready" /&gt;`.
        /// </summary>
        private const string Guide = "<TaskGuide xmlns=\"http://schemas.example/taskguide/guide/schema/2011/07/01\" Title=\"{0}\">" +
            "<Variables><Variable Name=\"Ready\" Type=\"bool\" Value=\"{1}\" /></Variables>" +
            "<GuideData /><MainProcess Title=\"Main\" ItemKey=\"main\"><Processes><Process Title=\"Step\" ItemKey=\"step\" Visible=\"Ready\" /></Processes></MainProcess></TaskGuide>";

        [Fact]
        public void A_folder_scan_keeps_the_valid_guide_and_a_single_parse_reports_the_unknown_field()
        {
            // A GUID in format N gives 32 hex digits without dashes, so each run gets its own
            // folder.
            string dir = Path.Combine(Path.GetTempPath(), "tgparser-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "simple.guide.xml"), string.Format(Guide, "Simple", "true"));
            // Ready's value names an identifier that nothing declares.
            File.WriteAllText(Path.Combine(dir, "broken.guide.xml"), string.Format(Guide, "Broken", "NoSuchField = 1"));
            // With no schema folder set, the schemas are looked up beside the guides.
            foreach (var schema in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TaskGuides"), "*.xsd"))
                File.Copy(schema, Path.Combine(dir, Path.GetFileName(schema)));
            try
            {
                var parser = new TaskGuideParser(dir);

                // The scan leaves the failing guide out rather than throwing, so exactly one guide
                // remains.
                var guide = parser.AllGuides.Single();
                Assert.Equal("simple", guide.Key);
                Assert.NotNull(guide.Checksum);

                // Parsing that guide by its key does throw, with every check error in Errors;
                // joining the messages lets Contains find one among them.
                var error = Assert.Throws<ValidationException>(() => parser.ParseFullGuide("broken"));
                Assert.Contains("The identifier 'NoSuchField' used in variable 'Ready' in guide 'Broken' is unknown", string.Join("\n", error.Errors.Select(e => e.Message)));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // A folder of guides beside the shipped task-guide schemas; the files' paths are relative to it.
        private static string GuideFolder(params string[] pathsAndXml)
        {
            string dir = Path.Combine(Path.GetTempPath(), "tgparser-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (var schema in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TaskGuides"), "*.xsd"))
                File.Copy(schema, Path.Combine(dir, Path.GetFileName(schema)));
            // The arguments come in pairs, a relative path then its content:
            // ("a/simple.guide.xml", xml) writes dir/a/simple.guide.xml. An odd count fails on the
            // missing content.
            for (int i = 0; i < pathsAndXml.Length; i += 2)
            {
                // Subfolders named in a path are created first, as WriteAllText does not create
                // them.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, pathsAndXml[i])));
                File.WriteAllText(Path.Combine(dir, pathsAndXml[i]), pathsAndXml[i + 1]);
            }
            return dir;
        }

        [Fact]
        public void Guide_files_of_one_name_in_two_subfolders_leave_the_other_guides_with_scripts_listed()
        {
            // Two files named simple.guide.xml, in a and in b, give two guides with one file name;
            // other has a scripts file beside it.
            string dir = GuideFolder("a/simple.guide.xml", string.Format(Guide, "First", "true"), "b/simple.guide.xml", string.Format(Guide, "Second", "true"),
                "other.guide.xml", string.Format(Guide, "Other", "true"), "other.scripts.xml", "<Scripts />");
            try
            {
                // The clash of the two simple guides does not stop the listing: other is still
                // returned, and only other.
                Assert.Equal(new[] { "other" }, new TaskGuideParser(dir).GetGuidesWithScripts());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void A_guide_variable_named_like_a_field_variable_is_kept_beside_the_field_variables_and_its_display_references()
        {
            string dir = GuideFolder("simple.guide.xml", string.Format(Guide, "Simple", "true"));
            try
            {
                var parser = new TaskGuideParser(dir);
                var guide = parser.AllGuides.Single();
                // The environment takes the guide, the single case-only info-field collection, the
                // parsed forms and the list of guides.
                var env = new TaskGuideEnvironment(guide, new InfoFieldsParser(TaskManagementReferenceTypes.CaseOnly).GetCollection().Items.Single(), parser.ParseForms(false, out _), new[] { guide });

                // Field variables named Ready and Limit, Ready already being a guide variable with
                // the value true.
                guide.RegisterGlobalFieldsVariables(new[]
                {
                    new FieldsVariableDefinition { Name = "Ready", Type = "bool", ValueAttr = "false" },
                    new FieldsVariableDefinition { Name = "Limit", Type = "int", ValueAttr = "3" },
                });

                // Both Ready entries are kept, the guide's first, then the field variables in the
                // order given.
                Assert.Equal(new[] { "Ready", "Ready", "Limit" }, guide.NamedVars.Select(v => v.Name));
                // In the distinct view the guide's own Ready wins: its expression is true, not the
                // field's false.
                Assert.Equal("true", guide.DistinctNamedVars["Ready"].GetExpressionString());
                // Only Ready is reported, as the process's Visible rule reads it and nothing reads
                // Limit.
                Assert.Equal(new[] { "Ready" }, guide.GetDisplayVarReferences(env));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void A_self_service_login_without_an_actor_is_reported_as_a_check_error()
        {
            // The process gets a SelfService task whose Login element has neither an attribute nor
            // a child naming an actor.
            string dir = GuideFolder("selfservice.guide.xml", string.Format(Guide, "Self service", "true").Replace(" Visible=\"Ready\" />",
                "><Tasks><SelfService Title=\"Apply\" ItemKey=\"apply\"><Login /></SelfService></Tasks></Process>"));
            try
            {
                var error = Assert.Throws<ValidationException>(() => new TaskGuideParser(dir).ParseFullGuide("selfservice"));
                Assert.Contains("Login has no Actor in SelfService task 'Apply'.", string.Join("\n", error.Errors.Select(e => e.Message)));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void A_find_dossier_condition_may_read_a_member_of_an_indexed_or_invoked_value()
        {
            var errors = new List<CheckError>();
            var reducer = new CheckIdentifierNamesForFindDossierWhereReducer(errors, "here", new HashSet<string> { "Names" });

            // Both sides read a member of something that is not a plain identifier, Length of an
            // indexed Names and of a Trim() call; the reducer accepts them, returns true and adds
            // no error.
            Assert.True(ExpressionParser.ParseAndConvert("Field.Names[0].Length > 2 && Dossier.Title.Trim().Length > 2", TaskGuideExpressionConversion.TaskGuideExpressionConverterSettings).Reduce(reducer));
            Assert.Empty(errors);
        }

        // The Access action saves the dossier alone (F2DossierHandler.Update(F2Dossier)), whose own
        // checks run before any SQL; the full update would read the dossier and its parties first.
        [Fact]
        public void An_access_script_action_saves_the_dossier_alone_and_reports_a_refusal()
        {
            var errors = new List<string>();
            using (new CurrentUserImpersonator(new DummyCurrentUserInformation()))
            {
                // A title of one space makes the dossier's own check refuse the save;
                // DocumentNumber 12 is the Id the message shows.
                var environment = new DossierScriptActionEnvironment(new F2Dossier { Title = " ", DocumentNumber = 12 }, null, null, null) { Access = F2Dossier.AccessTypes.Involved };
                // Failures go into the errors list rather than being thrown.
                environment.UpdateDossierWithCollectedScriptActions(errors, new List<string>(), null);
            }

            Assert.Equal(new[] { "Unable to assign access type 'Involved' to dossier ' ' (Id: 12). The dossier must have a title." }, errors);
        }

        /// <summary>
        /// Lets the test call CalculateProcesses with its own identifier declarations.
        /// </summary>
        private class Calculator : TaskGuideStateCalculator
        {
            public List<Process> Calculate(TaskGuideDTO guide, IIdentifierDeclarations identifiers, Dictionary<string, object> values)
            {
                // Set before calculating, as the Visible expressions read amount and name through
                // these declarations.
                IdentifierDeclarations = identifiers;
                return CalculateProcesses(guide, values);
            }
        }

        [Fact]
        public void The_state_shows_each_process_and_task_by_its_visible_rule_and_completion()
        {
            var identifiers = new IdentifierDeclarations();
            identifiers.DeclareProperty(new Property("amount", ExpressionType.IntegerType));
            identifiers.DeclareProperty(new Property("name", ExpressionType.StringType));
            var guide = new TaskGuideDTO
            {
                Process = new ProcessDTO
                {
                    Processes = new[]
                    {
                        new ProcessDTO
                        {
                            ItemKey = "shown", Visible = "amount > 3",
                            Tasks = new[]
                            {
                                new TaskDTO { ItemKey = "hidden", Visible = "name = 'Bob'", IsComplete = true },
                                new TaskDTO { ItemKey = "always" },
                            }
                        },
                        new ProcessDTO { ItemKey = "failing", Visible = "amount / 0 > 1", Tasks = new TaskDTO[0] },
                    }
                }
            };

            // amount is passed as a long for the integer-typed property.
            var processes = new Calculator().Calculate(guide, identifiers, new Dictionary<string, object> { ["amount"] = 5L, ["name"] = "Ann" });

            // amount / 0 fails during evaluation, and that process comes out hidden instead of the
            // calculation throwing; the first process passes amount > 3 with amount 5.
            Assert.Equal(new[] { "shown:True", "failing:False" }, processes.Select(p => p.ItemKey + ":" + p.Visible));
            // The task keyed hidden is hidden, as name is Ann, not Bob, yet its completion still
            // reads true; always has no Visible rule and is shown but incomplete.
            Assert.Equal(new[] { "hidden:False:True", "always:True:False" }, processes[0].Tasks.Select(t => $"{t.ItemKey}:{t.Visible}:{t.Complete}"));
        }

        [Fact]
        public void A_task_introduction_read_from_a_file_is_checked_for_its_localization()
        {
            // Localization is switched on, and the task's introduction text comes from
            // Texts/intro.txt.
            string dir = GuideFolder("intro.guide.xml", string.Format(Guide, "Intro", "true").Replace("<Variables>", "<Features><Localize>true</Localize></Features><Variables>")
                .Replace(" Visible=\"Ready\" />", "><Tasks><Task Title=\"Read\" ItemKey=\"read\"><Introduction FileName=\"intro.txt\" /></Task></Tasks></Process>"),
                "Texts/intro.txt", "Read the letter first");
            var cache = ObjectContainer.PrivaViaInstance.Resolve<IDBAppSettingCache>();
            try
            {
                // Setting the value alone is not enough: the cache is told the setting changed so
                // that it reads it again.
                TestSetup.Settings.Values["TaskGuideShouldThrowOnMissingLocalization"] = "true";
                cache.DBAppSettingsChanged(new List<DBAppSettingLight> { new DBAppSettingLight { Name = "TaskGuideShouldThrowOnMissingLocalization" } });

                var error = Assert.Throws<ValidationException>(() => new TaskGuideParser(dir).ParseFullGuide("intro"));
                Assert.Contains("Did not find a localization for text 'Read the letter first' in 'Introduction' in Task with ItemKey 'read'", string.Join("\n", error.Errors.Select(e => e.Message)));
            }
            finally
            {
                // Undone the same way, so later tests read the default again.
                TestSetup.Settings.Values.Remove("TaskGuideShouldThrowOnMissingLocalization");
                cache.DBAppSettingsChanged(new List<DBAppSettingLight> { new DBAppSettingLight { Name = "TaskGuideShouldThrowOnMissingLocalization" } });
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Always incomplete, with two error messages.
        /// </summary>
        private class FailedAction : ICheckTransactionalComplete
        {
            public bool TransactionalTaskExecution { get; set; } = true;
            public bool TransactionalComplete() => false;
            public IEnumerable<string> GetErrorMessages() => new[] { "No receiver", "No title" };
        }

        [Fact]
        public void A_transactional_action_that_fails_is_named_with_the_count_of_its_errors()
        {
            var error = Assert.Throws<CheckTransactionalCompleteHelper.TransactionalCompleteException>(() => CheckTransactionalCompleteHelper.ThrowOnError(new FailedAction(), "Archive"));

            // The 2 is the count of the two messages from GetErrorMessages.
            Assert.Equal("The action 'Archive' could not be completed due to 2 underlying errors. Correct the errors and try again.", error.Message);
        }

        /// <summary>
        /// Filter template with the key PublicDisclosure and one ignored dossier title, {0}.
        /// </summary>
        private const string Filter = "<IgnoreFilter xmlns=\"http://privavia.com/ignorefilter/filter/schema/2015/03/31\" Key=\"PublicDisclosure\">" +
            "<DossierTitles><DossierTitle Title=\"{0}\" /></DossierTitles><FileNames /><FileExtensions /><AttachedItems /></IgnoreFilter>";

        [Fact]
        public void Ignore_filters_are_read_from_their_folder_and_read_again_when_a_file_changes()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ignorefilter-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "public.config"), string.Format(Filter, "Drafts"));
            // A config file with another root element sits beside the filter; the parser still
            // finds the filter.
            File.WriteAllText(Path.Combine(dir, "other.config"), "<Other />");
            // With no schema folder set, the schema is looked up beside the filters.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IgnoreFilters", "filter.xsd"), Path.Combine(dir, "filter.xsd"));
            try
            {
                var parser = new IgnoreFilterParser(dir);
                // The title is Drafts, so the match ignores case.
                Assert.True(parser.GetPublicDisclosureIgnoreFilter().IsDossierIgnored("DRAFTS"));

                File.WriteAllText(Path.Combine(dir, "public.config"), string.Format(Filter, "Archive"));
                // The change is picked up in the background, so the test polls every 100 ms for up
                // to 10 seconds.
                var deadline = DateTime.Now.AddSeconds(10);
                while (!parser.GetPublicDisclosureIgnoreFilter().IsDossierIgnored("archive") && DateTime.Now < deadline)
                    System.Threading.Thread.Sleep(100);

                Assert.True(parser.GetPublicDisclosureIgnoreFilter().IsDossierIgnored("archive"));
                // The reread filter replaces the old one: Drafts is no longer ignored.
                Assert.False(parser.GetPublicDisclosureIgnoreFilter().IsDossierIgnored("drafts"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // A second document attached to an item that holds one already is looked up by its own node id, so it gets its own row.
        [Fact]
        public void Attaching_a_document_looks_for_that_document_on_the_item()
        {
            using (var recorder = new PrivaVia.Tests.Database.StatementRecorder())
            {
                // The lock lookup finds no lock; the attachment lookup then has no table, as nothing runs.
                Assert.ThrowsAny<Exception>(() => new AssignedDossierService().Save(1, 2, 3, "step", 44, AssignAsEnum.Copy, null));

                // Several statements may be recorded; exactly one names the
                // TaskGuideAssignedDossier table.
                var lookup = Assert.Single(recorder.Statements, s => s.Contains("TaskGuideAssignedDossier"));
                Assert.Contains("NodeId = @nodeId", lookup);
                // The document's node id 44, the fifth argument, is sent as an Int64 parameter.
                Assert.Contains("@nodeId : Int64 = 44", lookup);
            }
        }
    }
}
