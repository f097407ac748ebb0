/*
 * Writes F2Extension XML definitions into a fresh temporary folder, parses them against the XSD
 * from the test output, and for two of them generates model code, compiles it and loads the
 * resulting assembly. The tests call Parse, then CreateBasicModel and CreateBasicExtensionModel,
 * before any generation or compilation. Compiled models are created by reflection and used as
 * dynamic objects, and Invalid runs data-annotation validation on them to list the members that
 * fail. CompileCommonCode supplies the libraries and netstandard facade the compiler needs and
 * switches the process's current directory while it compiles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Reflection;
using F2ExtensionGenerator.Base;
using F2ExtensionGenerator.Base.Parser;
using F2ExtensionGenerator.Base.Specification;
using Xunit;

namespace PrivaVia.Tests.SelfService
{
    [Collection("AppSettingsProvider")]
    public class ExtensionGeneratorTests
    {
        [Fact]
        public void A_form_definition_is_generated_to_CSharp_and_JavaScript_and_its_compiled_model_validates_with_the_common_attributes()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ssgenerator-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // The schema path is resolved from the program's base directory, so the Schema
                // folder must be deployed next to the test binaries.
                var cfg = new GeneratorConfiguration { BaseDirectory = dir, CollectAllErrors = true, XsdFilepath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema", "F2ExtensionGenerator.xsd") };
                string file = Path.Combine(dir, "Order.config");
                // Quantity is always required and Note only when Quantity > 2 (&gt; is the escaped
                // > in XML); the second page is visible only when Quantity > 3, and the last page
                // has no content.
                File.WriteAllText(file,
                    "<F2Extension xmlns=\"http://privavia.com/f2extension-generator/schema/\"><Title>Order \"A\"</Title><Web><PageTitle>Order</PageTitle></Web>" +
                    "<Types><Enumeration Name=\"Colour\"><Item Value=\"Red\" Title=\"Red\" /><Item Value=\"Blue\" Title=\"Dark blue\" /></Enumeration>" +
                    "<Record Name=\"Line\"><Properties><Property Name=\"Item\" Type=\"String\" Title=\"Item\" /></Properties></Record><List Name=\"Lines\" Type=\"Line\" /></Types>" +
                    "<Properties><Property Name=\"Quantity\" Type=\"Int\" Title=\"Quantity\"><Required Expr=\"true\" /></Property>" +
                    "<Property Name=\"Note\" Type=\"String\" Title=\"Note\"><Required Expr=\"Quantity &gt; 2\" /></Property>" +
                    "<Property Name=\"Favourite\" Type=\"Colour\" Title=\"Favourite\" /><Property Name=\"Extras\" Type=\"Set\" Elements=\"Colour\" Title=\"Extras\" />" +
                    "<Property Name=\"OrderLines\" Type=\"Lines\" Title=\"Lines\" /><Property Name=\"Mail\" Type=\"EMail\" Title=\"Mail\" /></Properties>" +
                    "<Layout><Page Title=\"First\"><StackPanel><DataField Name=\"Quantity\" /></StackPanel></Page>" +
                    "<Page Title=\"More\" Visible=\"Quantity &gt; 3\"><StackPanel><DataField Name=\"Note\" /><DataField Name=\"Favourite\" /><DataField Name=\"Extras\" /><DataField Name=\"Mail\" /></StackPanel></Page><Page Title=\"Done\" /></Layout></F2Extension>");
                var parser = new XmlDocumentExtensionParser(cfg);
                var extension = (SubmissionExtension)parser.Parse(file, ExtensionParser.GetReaderSettings(cfg));
                // An empty error list means both the XSD check and the definition's own rules
                // passed.
                Assert.Empty(parser.GetErrors());

                extension.CreateBasicModel();
                extension.CreateBasicExtensionModel();
                // Note's Required expression shows up in the generated client script as a
                // SetRequired action for that property.
                Assert.Contains("Actions.SetRequired('Note'", JavaScriptGenerator.GetActionJavaScript(extension));
                // The web side is compiled against the self-service front end, which is not part of this product's code.
                foreach (string generated in new[] { extension.CreateMvcModel(), extension.CreateMvcProcessInformation() })
                    Assert.DoesNotContain("[line ", File.ReadAllText(generated));

                // Id 1 makes the compiler write F2Extensions.Common.1.dll, which CompileCommonCode
                // then loads.
                var assembly = CompileCommonCode(cfg, dir, extension, 1);
                dynamic model = Activator.CreateInstance(assembly.GetType("F2Extensions.Common." + extension.ExtensionName + "Model"));
                // AllProperties lists the top-level properties in the order the definition
                // declares them, including the list property OrderLines.
                Assert.Equal(new[] { "Quantity", "Note", "Favourite", "Extras", "OrderLines", "Mail" }, (string[])model.AllProperties);
                // The title Order "A" keeps its quotes through generation, so the generated C#
                // string literal must escape them correctly.
                Assert.Equal("Order \"A\"", assembly.GetType("F2Extensions.Common." + extension.ExtensionName + "ExtensionModel").GetField("Title").GetValue(null));

                // A new model reports only Quantity, whose Required expression is simply true.
                Assert.Equal(new[] { "Quantity" }, Invalid(model));
                // On the second page Note is required from 3 on, but the page shows only from 4 on.
                model.CurrentPage = 1;
                model.Quantity = 3;
                // At Quantity 3 Note's condition holds (3 > 2), yet the second page's condition (3
                // > 3) does not, so nothing is reported.
                Assert.Empty(Invalid(model));
                model.Quantity = 5;
                // At Quantity 5 both conditions hold; Favourite and Mail are reported as well
                // without a Required element, while Extras is not.
                Assert.Equal(new[] { "Note", "Favourite", "Mail" }, Invalid(model));
                model.Note = "x";
                // The enum is nested in the generated model type, so its CLR name uses "+"; the
                // value is cast to dynamic so the assignment binds at run time.
                model.Favourite = (dynamic)Enum.Parse(assembly.GetType("F2Extensions.Common." + extension.ExtensionName + "Model+Colour"), "Blue");
                model.Mail = new PrivaVia.Utility.EMail("a@example.com");
                // Extras, a set over Colour, exposes a boolean member per enumeration item, here
                // Red.
                model.Extras.Red = true;
                Assert.Empty(Invalid(model));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Note's rule uses both OrderLines.Empty() and OrderLines[0].Amount, so the generated code
        /// must evaluate a rule that indexes a list which is still empty.
        /// </summary>
        [Fact]
        public void A_rule_on_an_empty_list_and_on_a_field_of_its_record_compiles_into_the_model()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ssgenerator-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var cfg = new GeneratorConfiguration { BaseDirectory = dir, CollectAllErrors = true, XsdFilepath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema", "F2ExtensionGenerator.xsd") };
                string file = Path.Combine(dir, "Lines.config");
                File.WriteAllText(file,
                    "<F2Extension xmlns=\"http://privavia.com/f2extension-generator/schema/\"><Title>Lines</Title><Web><PageTitle>Lines</PageTitle></Web>" +
                    "<Types><Record Name=\"Line\"><Properties><Property Name=\"Amount\" Type=\"Int\" Title=\"Amount\" /></Properties></Record><List Name=\"Lines\" Type=\"Line\" /></Types>" +
                    "<Properties><Property Name=\"OrderLines\" Type=\"Lines\" Title=\"Lines\" /><Property Name=\"Confirmed\" Type=\"Bool\" Title=\"Confirmed\" />" +
                    "<Property Name=\"Note\" Type=\"String\" Title=\"Note\"><Required Expr=\"Confirmed = OrderLines.Empty() OR OrderLines[0].Amount &gt; 2\" /></Property></Properties>" +
                    "<Layout><Page Title=\"First\"><StackPanel><DataField Name=\"Confirmed\" /><DataField Name=\"Note\" /></StackPanel></Page></Layout></F2Extension>");
                var parser = new XmlDocumentExtensionParser(cfg);
                var extension = (SubmissionExtension)parser.Parse(file, ExtensionParser.GetReaderSettings(cfg));
                Assert.Empty(parser.GetErrors());
                extension.CreateBasicModel();
                extension.CreateBasicExtensionModel();

                // Id 2 gives the assembly the file name F2Extensions.Common.2.dll, distinct from
                // the first test's.
                var assembly = CompileCommonCode(cfg, dir, extension, 2);
                dynamic model = Activator.CreateInstance(assembly.GetType("F2Extensions.Common." + extension.ExtensionName + "Model"));
                // On a new model the rule evaluates on the empty list without failing, and Note is
                // not required.
                Assert.Empty(Invalid(model));
                model.Confirmed = true;
                // Setting Confirmed to true makes the rule hold, so Note becomes the one failing
                // member.
                Assert.Equal(new[] { "Note" }, Invalid(model));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void A_form_with_an_empty_case_field_and_a_payment_without_its_optional_flag_is_parsed()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ssgenerator-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var cfg = new GeneratorConfiguration { BaseDirectory = dir, CollectAllErrors = true, XsdFilepath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema", "F2ExtensionGenerator.xsd") };
                string file = Path.Combine(dir, "Shop.config");
                File.WriteAllText(file,
                    "<F2Extension xmlns=\"http://privavia.com/f2extension-generator/schema/\"><Title>Shop</Title><Web><PageTitle>Shop</PageTitle></Web>" +
                    "<Properties><Property Name=\"Note\" Type=\"String\" Title=\"Note\" /></Properties>" +
                    "<Layout><Page Title=\"First\"><StackPanel><DataField Name=\"Note\" /></StackPanel></Page></Layout>" +
                    "<F2><Fields><Field Name=\"Remark\" /></Fields></F2><Payment PaymentProvider=\"Card\" /></F2Extension>");
                var parser = new XmlDocumentExtensionParser(cfg);
                var extension = (SubmissionExtension)parser.Parse(file, ExtensionParser.GetReaderSettings(cfg));

                // This test only parses, checking the values the parser fills in for a field with
                // no content and for a payment with no optional flag.
                Assert.Empty(parser.GetErrors());
                Assert.Equal("", extension.F2.Fields["Remark"]);
                // The payment flag is kept as a string, so its default is the text "False".
                Assert.Equal("False", extension.Payment.InsertDefaultPage);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Compiles the parsed extension's common code under the given id, fails the test on any
        /// compiler error, and loads the resulting assembly from CommonBinaryDirectory.
        /// </summary>
        private static Assembly CompileCommonCode(GeneratorConfiguration cfg, string dir, SubmissionExtension extension, long id)
        {
            // The generated code references the self-service common library and Json.NET, so their
            // assemblies are copied into the configured libraries folder; File.Copy throws if a
            // file is already there.
            foreach (var library in new[] { typeof(PrivaVia.F2.SelfService.Common.ModelBase), typeof(Newtonsoft.Json.JsonConvert) })
                File.Copy(library.Assembly.Location, Path.Combine(cfg.LibrariesDirectory, Path.GetFileName(library.Assembly.Location)));
            // The compiler finds the bare "netstandard.dll" reference in the framework directory on
            // Windows; Mono keeps it among its facades, so it is handed over in the working directory.
            string facade = Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "Facades", "netstandard.dll");
            if (File.Exists(facade))
                File.Copy(facade, Path.Combine(dir, "netstandard.dll"));
            // The current directory is process-wide, so it is restored in the finally block even
            // when compilation throws.
            string workingDirectory = Environment.CurrentDirectory;
            Environment.CurrentDirectory = dir;
            System.CodeDom.Compiler.CompilerResults result;
            try
            {
                // The map has a single id with a single extension, and Single asserts that exactly
                // one compiler result comes back.
                result = new ExtensionCompiler(cfg).CompileCommonCode(new Dictionary<long, List<string>> { [id] = new List<string> { extension.ExtensionName } }).Single();
            }
            finally
            {
                Environment.CurrentDirectory = workingDirectory;
            }
            // Warnings are ignored; errors are turned into strings so a failing assertion prints
            // the compiler messages.
            Assert.Empty(result.Errors.Cast<System.CodeDom.Compiler.CompilerError>().Where(e => !e.IsWarning).Select(e => e.ToString()));

            return Assembly.LoadFrom(Path.Combine(cfg.CommonBinaryDirectory, "F2Extensions.Common." + id + ".dll"));
        }

        /// <summary>
        /// Validates every property of the model, not only its Required ones, and returns the
        /// member names of each failed result in the order the validator reports them; a result
        /// naming several members contributes each of them.
        /// </summary>
        private static string[] Invalid(object model)
        {
            var results = new List<ValidationResult>();
            Validator.TryValidateObject(model, new ValidationContext(model), results, true);
            return results.SelectMany(r => r.MemberNames).ToArray();
        }
    }
}
