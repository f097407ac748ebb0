using System.IO;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.RelatedSearch;
using PrivaVia.Product.F2.Common;
using Xunit;

namespace PrivaVia.Tests.CabinetServer.Dossiers
{
    public class RelatedSearchDefinitionTests
    {
        const string Config = @"<Related xmlns='http://privavia.com/relatedsearch/search/schema/2016/07/19'>
  <Searches>
    <PartySearch Title='Open cases' Type='Case'>
      <Conditions>
        <BoolExtensionData Key='Bool01' Value='No' />
        <BoolExtensionData Key='CaseBool01' Value='Yes' />
        <BoolExtensionData Key='Bool02' Value='Undefined' />
      </Conditions>
    </PartySearch>
    <DossierSearch Title='Dossiers' />
  </Searches>
</Related>";

        // The related-search configuration is read into its definitions, and a party search's yes/no
        // conditions become the search arguments' flags (undefined means "don't care").
        [Fact]
        public void Related_search_config_is_read_and_bool_conditions_become_search_flags()
        {
            // The file named by the parser's path, under the program's folder, as the server reads it.
            string file = "related-" + System.Guid.NewGuid().ToString("N") + ".config";
            File.WriteAllText(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, file), Config);
            RelatedSearchDefinition definition;
            try
            {
                var parser = new RelatedSearchParser();
                RelatedSearchParser.SourcePath = file;
                definition = parser.GetResult();
            }
            finally
            {
                File.Delete(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, file));
            }

            Assert.Equal(new[] { "Open cases", "Dossiers" }, definition.SearchCollection.Select(s => s.Title));
            var partySearch = Assert.IsType<PartySearchDefinition>(definition.SearchCollection[0]);
            Assert.Equal(PrivaVia.Product.F2.Common.GridSettings.SearchResultType.Cases, partySearch.ResultType);

            F2DossierSearchArguments args = partySearch.ToSearchArg(new System.Collections.Generic.List<EsdhParty>());
            Assert.False(args.Bool01);
            Assert.True(args.CaseBool01);
            Assert.Null(args.Bool02);
        }

        // A responsible-unit condition names units of the party register by their party numbers; a
        // unit among the search's parties that has no document id is left out of the search.
        [Fact]
        public void Responsible_unit_condition_takes_the_registered_units_and_skips_one_without_a_doc_id()
        {
            var condition = new ResponsibleUnitSearchDefinition();
            condition.RegistryParties.Add(new PartySearchConditionDefinition { DocSearchId = 4 });
            condition.RegistryParties.Add(new PartySearchConditionDefinition { DocSearchId = 5 });
            var search = new PartySearchDefinition { SearchConditions = new System.Collections.Generic.List<SearchCondition> { condition } };
            var parties = new System.Collections.Generic.List<EsdhParty>
            {
                new EsdhParty { DocSearchId = 4, DocId = 12, IsOrganization = true, Name = "Planning" },
                new EsdhParty { DocSearchId = 5, IsOrganization = true, Name = "Roads" },
            };

            var unit = Assert.Single(search.ToSearchArg(parties).ResponsibleUnits);
            Assert.Equal(12, unit.DocId);
        }
    }
}
