using System;
using System.IO;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing;
using PrivaVia.Product.F2.Common;
using PrivaVia.Cabinet.Server.Server;
using PrivaVia.Cabinet.Server.Server.IgnoreFilter.IgnoreFilterParsing;
using PrivaVia.Cabinet.Server.Server.TaskManagement;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Product.F2.Common.TaskManagement;
using Xunit;

namespace PrivaVia.Tests.TaskGuides
{
    public class TaskGuideServerTests
    {
        private const string Guide = "<TaskGuide xmlns=\"http://schemas.example/taskguide/guide/schema/2011/07/01\" Title=\"{0}\">" +
            "<Variables><Variable Name=\"Ready\" Type=\"bool\" Value=\"{1}\" /></Variables>" +
            "<GuideData /><MainProcess Title=\"Main\" ItemKey=\"main\"><Processes><Process Title=\"Step\" ItemKey=\"step\" Visible=\"Ready\" /></Processes></MainProcess></TaskGuide>";

        [Fact]
        public void A_folder_scan_keeps_the_valid_guide_and_a_single_parse_reports_the_unknown_field()
        {
            string dir = Path.Combine(Path.GetTempPath(), "tgparser-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "simple.guide.xml"), string.Format(Guide, "Simple", "true"));
            File.WriteAllText(Path.Combine(dir, "broken.guide.xml"), string.Format(Guide, "Broken", "NoSuchField = 1"));
            // With no schema folder set, the schemas are looked up beside the guides.
            foreach (var schema in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TaskGuides"), "*.xsd"))
                File.Copy(schema, Path.Combine(dir, Path.GetFileName(schema)));
            try
            {
                var parser = new TaskGuideParser(dir);

                var guide = parser.AllGuides.Single();
                Assert.Equal("simple", guide.Key);
                Assert.NotNull(guide.Checksum);

                var error = Assert.Throws<ValidationException>(() => parser.ParseFullGuide("broken"));
                Assert.Contains("The identifier 'NoSuchField' used in variable 'Ready' in guide 'Broken' is unknown", string.Join("\n", error.Errors.Select(e => e.Message)));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // The Access action saves the dossier alone (F2DossierHandler.Update(F2Dossier)), whose own
        // checks run before any SQL; the full update would read the dossier and its parties first.
        [Fact]
        public void An_access_script_action_saves_the_dossier_alone_and_reports_a_refusal()
        {
            var errors = new List<string>();
            using (new CurrentUserImpersonator(new DummyCurrentUserInformation()))
            {
                var environment = new DossierScriptActionEnvironment(new F2Dossier { Title = " ", DocumentNumber = 12 }, null, null, null) { Access = F2Dossier.AccessTypes.Involved };
                environment.UpdateDossierWithCollectedScriptActions(errors, new List<string>(), null);
            }

            Assert.Equal(new[] { "Unable to assign access type 'Involved' to dossier ' ' (Id: 12). The dossier must have a title." }, errors);
        }

        private class Calculator : TaskGuideStateCalculator
        {
            public List<Process> Calculate(TaskGuideDTO guide, IIdentifierDeclarations identifiers, Dictionary<string, object> values)
            {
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

            var processes = new Calculator().Calculate(guide, identifiers, new Dictionary<string, object> { ["amount"] = 5L, ["name"] = "Ann" });

            Assert.Equal(new[] { "shown:True", "failing:False" }, processes.Select(p => p.ItemKey + ":" + p.Visible));
            Assert.Equal(new[] { "hidden:False:True", "always:True:False" }, processes[0].Tasks.Select(t => $"{t.ItemKey}:{t.Visible}:{t.Complete}"));
        }

        private const string Filter = "<IgnoreFilter xmlns=\"http://privavia.com/ignorefilter/filter/schema/2015/03/31\" Key=\"PublicDisclosure\">" +
            "<DossierTitles><DossierTitle Title=\"{0}\" /></DossierTitles><FileNames /><FileExtensions /><AttachedItems /></IgnoreFilter>";

        [Fact]
        public void Ignore_filters_are_read_from_their_folder_and_read_again_when_a_file_changes()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ignorefilter-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "public.config"), string.Format(Filter, "Drafts"));
            File.WriteAllText(Path.Combine(dir, "other.config"), "<Other />");
            // With no schema folder set, the schema is looked up beside the filters.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IgnoreFilters", "filter.xsd"), Path.Combine(dir, "filter.xsd"));
            try
            {
                var parser = new IgnoreFilterParser(dir);
                Assert.True(parser.GetPublicDisclosureIgnoreFilter().IsDossierIgnored("DRAFTS"));

                File.WriteAllText(Path.Combine(dir, "public.config"), string.Format(Filter, "Archive"));
                var deadline = DateTime.Now.AddSeconds(10);
                while (!parser.GetPublicDisclosureIgnoreFilter().IsDossierIgnored("archive") && DateTime.Now < deadline)
                    System.Threading.Thread.Sleep(100);

                Assert.True(parser.GetPublicDisclosureIgnoreFilter().IsDossierIgnored("archive"));
                Assert.False(parser.GetPublicDisclosureIgnoreFilter().IsDossierIgnored("drafts"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
