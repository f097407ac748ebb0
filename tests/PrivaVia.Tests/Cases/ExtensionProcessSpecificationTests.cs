/*
 * Writes extension process definition files to a temporary folder and parses them. It checks that
 * the parsed definition extracts search columns and full text from extension data, and that a bad
 * entity type, a duplicate process name or a duplicate column name is refused.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using PrivaVia.Cabinet.Server.Server.Extensions.Specification;
using PrivaVia.Product.F2.Common;
using Xunit;

namespace PrivaVia.Tests.Cases
{
    // An extension process definition file is parsed, and extension data is read through it.
    public class ExtensionProcessSpecificationTests : IDisposable
    {
        /// <summary>
        /// Each test instance has its own folder, so parallel tests never share files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "extspec-" + Guid.NewGuid().ToString("N"));

        public ExtensionProcessSpecificationTests() => Directory.CreateDirectory(_dir);

        /// <summary>
        /// Deletes the folder and every file written into it.
        /// </summary>
        public void Dispose() => Directory.Delete(_dir, true);

        private string Write(string xml)
        {
            // A new name for each call, so several files in one test don't overwrite each other.
            var file = Path.Combine(_dir, Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, xml);
            return file;
        }

        [Fact]
        public void Search_data_columns_are_read_from_extension_data_as_the_definition_says()
        {
            // The prefix p maps to urn:permit, the default namespace of the data below, so the
            // XPaths find its elements.
            var file = Write(@"<Process Name='Permits' EntityType='Case' InitiallyEnabled='true'>
  <FulltextSearch><Namespace Prefix='p' Uri='urn:permit'/><SearchableElement>//p:Note/text()</SearchableElement></FulltextSearch>
  <SearchData>
    <Namespace Prefix='p' Uri='urn:permit'/>
    <ColumnSpecification Name='Applicant'>//p:Applicant/@name</ColumnSpecification>
  </SearchData>
</Process>");
            var spec = ExtensionProcessSpecificationSet.ParseExtensionProcessSpecificationFile(file);

            Assert.Equal("Permits", spec.ProcessName);
            Assert.Equal(NodeTypes.EsdhCase, spec.ProcessType);
            Assert.True(spec.InitiallyEnabled);

            var data = new XmlDocument();
            data.LoadXml("<Permit xmlns='urn:permit'><Applicant name='Ann'/><Applicant name='Bo'/><Note>fence</Note><Note>shed</Note></Permit>");
            // Both Applicant names are joined with "; ", giving "Ann; Bo", while the two Note
            // texts are joined with a space, giving "fence shed".
            Assert.Equal("Ann; Bo", spec.SearchData.ColumnSpecifications.Single().ExtractSearchDataFromXmlData(data, false));
            Assert.Equal("fence shed", spec.FulltextSearch.ExtractSearchableTextFromXmlData(data, false));
        }

        [Fact]
        public void Faulty_definitions_are_refused_with_a_specification_error()
        {
            // Folder is refused as an entity type.
            Assert.Throws<ExtensionProcessSpecificationException>(() =>
                ExtensionProcessSpecificationSet.ParseExtensionProcessSpecificationFile(Write("<Process Name='A' EntityType='Folder'/>")));

            var duplicate = Write("<Process Name='A' EntityType='Dossier'/>");
            Assert.Equal(NodeTypes.EsdhDossier, ExtensionProcessSpecificationSet.ParseExtensionProcessSpecificationFile(duplicate).ProcessType);
            // The same file parses on its own, but fails when the name "A" is already in the list
            // of known processes.
            Assert.Throws<ExtensionProcessSpecificationException>(() =>
                ExtensionProcessSpecificationSet.ParseExtensionProcessSpecificationFile(duplicate, new System.Collections.Generic.List<string> { "A" }));

            // Two search columns both named X make the file invalid.
            Assert.Throws<ExtensionProcessSpecificationException>(() =>
                ExtensionProcessSpecificationSet.ParseExtensionProcessSpecificationFile(Write(@"<Process Name='A' EntityType='None'>
  <SearchData><ColumnSpecification Name='X'>a</ColumnSpecification><ColumnSpecification Name='X'>b</ColumnSpecification></SearchData></Process>")));
        }
    }
}
