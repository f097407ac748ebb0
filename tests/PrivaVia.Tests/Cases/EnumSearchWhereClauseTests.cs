/*
 * Builds the parts of a classification search from its arguments and a result cap: the WHERE text,
 * parameters, cap, order and pre-select. Each part is then checked as text. The cases are a paged
 * text search, a paged search without text, an unpaged search from index zero and a journal-plan
 * search.
 */
using System;
using Castle.MicroKernel.Registration;
using PrivaVia.Cabinet.Server.Server.DBAppSettings;
using PrivaVia.Cabinet.Server.Server.EnumType;
using PrivaVia.Castle;
using PrivaVia.DBAppSettings;
using PrivaVia.Product.F2.Common.EnumType;
using Xunit;

namespace PrivaVia.Tests.Cases
{
    // The WHERE clause of a classification (enum type item) search, as the item handlers run it.
    public class EnumSearchWhereClauseTests
    {
        [Fact]
        public void A_paged_text_search_joins_its_filters_and_ranks_only_the_chosen_contexts()
        {
            var parts = new EnumSearchWhereClauseGenerator(new EnumSearchArguments
            {
                TypeId = "DecisionCode",
                Ids = new[] { 3, 5 },
                ContainsText = "fence",
                ContainsTextContext = EnumSearchArguments.ContainsContextType.Title | EnumSearchArguments.ContainsContextType.KeywordIndexText,
                Active = EnumSearchArguments.ActiveType.ActiveOnly,
                GetFromIndex = 20,
                OrderBy = EnumSearchArguments.SortOrderType.RankThenTitle,
            }, 10).BuildWhereClause();

            Assert.StartsWith("EnumTypeItems.Id in ( select", parts.WhereSql);
            // Two ids are written into the text as an IN list, while the journal-plan test shows a
            // single id becoming a parameter.
            Assert.Contains("WHERE typeId = @typeId AND Id IN (3, 5) AND EnumTypeItems.id in (select id from @mytmp) AND active = 1", parts.WhereSql);
            Assert.Equal("DecisionCode", parts.Parameters["@typeId"]);
            // The text becomes a quoted full-text prefix term, so fence matches words that begin
            // with it.
            Assert.Equal("\"fence*\"", parts.Parameters["@searchExpressionWithWildcard"]);
            // With from index 20 and a cap of 10, the bounds are 20 + 1 = 21 and 20 + 10 = 30.
            Assert.Equal(21, parts.Parameters["@fromIndex"]);
            Assert.Equal(30, parts.Parameters["@toIndex"]);
            // A paged search reports -1 as its cap, because the index bounds carry the limit.
            Assert.Equal(-1, parts.MaxResults);
            Assert.Equal("Rank desc, Title", parts.OrderBy);
            // Only the two chosen contexts get a rank term in the pre-select, so the test finds 4
            // and 1 but no 2.
            Assert.Contains("4 rank", parts.PreSelect);
            Assert.Contains("1 rank", parts.PreSelect);
            Assert.DoesNotContain("2 rank", parts.PreSelect);
        }

        [Fact]
        public void A_paged_search_without_text_keeps_the_items_that_the_empty_rank_table_lacks()
        {
            var parts = new EnumSearchWhereClauseGenerator(new EnumSearchArguments { TypeId = "DecisionCode", GetFromIndex = 10 }, 10).BuildWhereClause();

            // With no text the rank table stays empty, so a left join keeps every item of the
            // type.
            Assert.Contains(" left join @mytmp mytmp on enumtypeitems.id= mytmp.id WHERE typeId = @typeId ) tmp", parts.WhereSql);
        }

        [Fact]
        public void A_search_from_index_zero_is_not_paged_and_keeps_its_result_cap()
        {
            var parts = new EnumSearchWhereClauseGenerator(new EnumSearchArguments { TypeId = "DecisionCode", GetFromIndex = 0 }, 10).BuildWhereClause();

            // From index zero the clause is only the type filter, and the cap of 10 stays as
            // MaxResults.
            Assert.Equal("typeId = @typeId", parts.WhereSql);
            Assert.Equal(10, parts.MaxResults);
        }

        [Fact]
        public void A_journal_plan_number_is_matched_as_a_dotted_title_prefix_and_one_id_as_a_parameter()
        {
            var parts = new EnumSearchWhereClauseGenerator(new EnumSearchArguments
            {
                TypeId = EnumTypeConstants.JournalPlanEnumTypeId,
                Ids = new[] { 7 },
                ContainsText = "211",
            }, 50).BuildWhereClause();

            Assert.Equal("typeId = @typeId AND Id = @Id AND EnumTypeItems.id in (select id from @mytmp)", parts.WhereSql);
            Assert.Equal(7, parts.Parameters["@Id"]);
            // Here 211 becomes the dotted prefix 21.1 with a % wildcard for LIKE, and no full-text
            // search is used.
            Assert.Equal("21.1%", parts.Parameters["@searchExpressionWithPercentWildcard"]);
            Assert.Contains("title like @searchExpressionWithPercentWildcard", parts.PreSelect);
            Assert.DoesNotContain("containstable", parts.PreSelect);
            Assert.Equal(50, parts.MaxResults);
            // With no OrderBy set, this journal-plan search sorts by priority.
            Assert.Equal("Priority", parts.OrderBy);
        }
    }
}
