using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Castle.MicroKernel.Registration;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.FieldMap.FieldMappingParsing;
using PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing;
using PrivaVia.Cabinet.Server.Server.ManagementCabinet.ManagementCabinetParsing;
using PrivaVia.Cabinet.Server.Server.RelatedSearch;
using PrivaVia.Cabinet.Server.Server.SearchTemplates.SearchTemplatesParsing;
using PrivaVia.Cabinet.Server.Server.WebTabs;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common;
using PrivaVia.Rebus;
using PrivaVia.DBAppSettings;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Utility;
using Xunit;

namespace PrivaVia.Tests.CabinetServer
{
    /// <summary>
    /// The server's configuration folders and files, each read against the schema shipped in the parser's default
    /// folder: a file in the schema is read, one outside it (another root element in the schema's namespace) is left out.
    /// </summary>
    public class ConfigurationParserTests : IDisposable
    {
        private static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;

        // The identity references' handlers want the server's user service (TestSetup) and its cache synchronisation bus, which the bus's start registers.
        public ConfigurationParserTests()
        {
            BusDriver.Start(context => new RebusUnitOfWorkForDBHandler(RebusTransactionHandlingType.ManualTransactionHandlingInMessageHandlers, context), false);
        }

        public void Dispose() => BusDriver.Stop();

        private static string Folder(string root, string name, string ns, string element, string content, string schema = null)
        {
            string dir = Path.Combine(root, name);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "valid.config"), $"<{element} xmlns='{ns}'>{content}</{element.Split(' ')[0]}>");
            File.WriteAllText(Path.Combine(dir, "outside.config"), $"<Other xmlns='{ns}' Key='outside' />");
            // With no schema folder set, the schema is looked up beside the files.
            if (schema != null)
                File.Copy(Path.Combine(Base, schema), Path.Combine(dir, Path.GetFileName(schema)));
            return dir;
        }

        [Fact]
        public void Management_cabinet_conditions_are_read_when_asked_for_and_again_after_any_file_in_their_folder_changed()
        {
            string root = Path.Combine(Base, "serverconfig-" + Guid.NewGuid().ToString("N"));
            try
            {
                ManagementCabinetParser.DirectoryPath = Folder(root, "cabinets", "http://privavia.com/managementcabinet/cabinet/schema/2014/09/12",
                    "ManagementCabinet", "<Conditions><Condition Key='closed' Condition='Closed' /></Conditions>", "ManagementCabinets/cabinet.xsd");
                var cabinets = new ManagementCabinetParser();
                Assert.Equal(new[] { "closed" }, cabinets.GetConditions().Select(c => c.Key));

                // What the folder's watcher calls on a change of any file in it, such as the schema beside the cabinets.
                ManagementCabinetParser.OnCabinetsChanged(null, null);
                Assert.Equal(new[] { "closed" }, cabinets.GetConditions().Select(c => c.Key));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void Each_configuration_parser_reads_a_file_in_its_shipped_schema_and_refuses_one_outside_it()
        {
            // Folders in the settings are read under the program's folder.
            string name = "serverconfig-" + Guid.NewGuid().ToString("N"), root = Path.Combine(Base, name);
            try
            {
                // Management cabinets: the folder of the cabinet setting.
                ManagementCabinetParser.DirectoryPath = Folder(root, "cabinets", "http://privavia.com/managementcabinet/cabinet/schema/2014/09/12",
                    "ManagementCabinet", "<Filters Key='open' IsDefault='true' /><Classifications Key='plain' />", "ManagementCabinets/cabinet.xsd");
                var cabinets = new ManagementCabinetParser();
                Assert.Equal("open", cabinets.GetDefaultFilters().Key);
                Assert.Equal(new[] { "plain" }, cabinets.GetClassifications().Select(c => c.Key));

                // Field mappings: a folder handed to the parser, the schema beside its files.
                var mappings = new FieldMappingParser(Folder(root, "mappings", "http://vendor.example/fieldmapping/mapping/schema/2015/02/19",
                    "FieldMapping Key='FieldData'", "<Mappings><Mapping><MappingFields ResultingKey='Name'><MappingField Key='FirstName' Type='cpr' /></MappingFields>" +
                    "<Rules><Rule PrecedenceType='cpr' /></Rules></Mapping></Mappings><Formats />", "FieldMappings/mapping.xsd"));
                Assert.Equal("Name", mappings.GetFieldDataMapping().FieldMappings["FirstName"].ResultingKey);
                Assert.Single(mappings.GetCollection().Items);

                // Search templates: their folder and schema folder from the settings.
                Folder(root, "searches", "http://privavia.com/f2/searchtemplate/search/schema/2017/05/09", "SearchTemplates",
                    "<SearchTemplate Id='open-cases' Title='Open cases' Entity='Case'><Columns><StringColumn Id='title' Value='Title' /></Columns></SearchTemplate>");
                AppSettingsProvider.Initialize(new NameValueCollection
                {
                    ["SearchTemplatesDir"] = name + "/searches", ["SearchTemplatesSchemaDir"] = Path.Combine(Base, "SearchTemplates")
                });
                var templates = new SearchTemplatesParser().GetCollection().Items.Single();
                Assert.Equal("Open cases", templates.Title);
                Assert.IsType<SearchTemplateStringColumnDefinition>(templates.Columns.Single());

                // Web tabs and related searches: one file each, named as their settings name it.
                Folder(root, "tabs", "http://webtabs.example/tabs/schema/2023/09/11", "WebTabs", "<MainWindowTabs />");
                var webTabs = new WebTabsParser();
                WebTabsParser.SourcePath = name + "/tabs/valid.config";
                Assert.Empty(webTabs.GetResult().MainWindowTabs);
                WebTabsParser.SourcePath = name + "/tabs/outside.config";
                Assert.Null(webTabs.GetResult());

                // Related searches: the file named by the parser's path (RelatedSearchDefinitionTests reads one in the schema).
                Folder(root, "related", "http://privavia.com/relatedsearch/search/schema/2016/07/19", "Related", "");
                var related = new RelatedSearchParser();
                RelatedSearchParser.SourcePath = name + "/related/outside.config";
                Assert.Null(related.GetResult());

                // Identity references: a folder handed to the parser, read as a signed-in user.
                using (new CurrentUserImpersonator(new EsdhUserInfo { StaffId = 7 }))
                {
                    // Its schema checks the content too: a child it does not know is refused.
                    string references = Folder(root, "references", "http://privavia.com/F2Service/IdentityReferences/schema/2018/03/06", "References Key='refs'",
                        "<TitleReference Reference='title.letter'><TitleKey>Letter</TitleKey></TitleReference>", "IdentityReferences/IdentityReferences.xsd");
                    File.WriteAllText(Path.Combine(references, "unknown.config"), "<References xmlns='http://privavia.com/F2Service/IdentityReferences/schema/2018/03/06' Key='unknown'><Colour /></References>");
                    var parser = new IdentityReferencesParser(name + "/references");
                    Assert.Equal(new[] { "title.letter" }, parser.GetIdentityReferences().Keys);
                    Assert.Single(parser.GetCollection().Items);
                }
            }
            finally
            {
                AppSettingsProvider.Initialize(new NameValueCollection());
                Directory.Delete(root, true);
            }
        }
    }
}
