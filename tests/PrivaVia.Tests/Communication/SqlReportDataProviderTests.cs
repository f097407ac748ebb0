/*
 * Checks the SQL that the report data provider builds for a SQL-view foundation. Build turns the
 * foundation, configuration and user conditions into provider arguments, runs FetchData under a
 * statement recorder with a user whose StaffId is 7, and splits the one recorded statement into
 * its SQL text and a map from parameter name to value. The expected text shows how filters are
 * combined, how aggregate conditions move to HAVING, how grouping works and how the row limit is
 * applied.
 */
using PrivaVia.Tests.Database;
using CPort.Domain.Configuration;
using CPort.Domain.Enums;
using CPort.Domain.Foundation;
using CPort.Domain.Report;
using CPort.Domain.Report.Conditions;
using PrivaVia.Cabinet.Server.Server.CPort.ReportData.Handlers;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Product.F2.Common;
using Xunit;

namespace PrivaVia.Tests.Communication
{
    public class SqlReportDataProviderTests
    {
        private static ReportColumnConditionDTO Condition(string column, string op, params string[] values) => new ReportColumnConditionDTO
        {
            ColumnId = column, OperatorId = op + "#cPortOperator", ColumnArguments = values.Select(v => new ValueToken(v)).ToList()
        };

        // The SQL the provider would send, and the parameters bound to it.
        private static (string Sql, Dictionary<string, object> Parameters) Build(ConfigurationDTO configuration, List<ReportColumnConditionDTO> userConditions)
        {
            // The cases column is an aggregate through its Function, so it appears as an aliased
            // expression in SELECT and as the expression itself in HAVING and ORDER BY. The custom
            // operator fills its three placeholders with the column and its two arguments.
            var foundation = new FoundationDefinition
            {
                Id = "cases", DataSourceType = DataSourceType.SqlView, DataSourceDefinition = "[dbo].[CaseView]", MaxRows = 200,
                Columns = new List<ReportFoundationColumn>
                {
                    new ReportFoundationColumn { Id = "title" },
                    new ReportFoundationColumn { Id = "created", ColumnType = ReportColumnDataType.DateTime },
                    new ReportFoundationColumn { Id = "cases", Function = "COUNT(*)", ColumnType = ReportColumnDataType.Number }
                },
                CustomOperators = new List<CustomReportOperator>
                {
                    new CustomReportOperator { Id = "AgeInDays#cPortOperator", ArgumentNumber = RequiredArguments.Two, ApplicableForColumns = { "created" },
                                               Definition = "DATEDIFF(day, {0}, GETDATE()) BETWEEN {1} AND {2}" }
                }
            };
            // The configuration is validated while the arguments are built, so an invalid one
            // throws here before any SQL is recorded.
            var args = ReportDataProviderArgs.CreateArgsWithValidation(foundation, configuration, userConditions);
            using (var recorder = new StatementRecorder())
            using (new CurrentUserImpersonator(new EsdhUserInfo { StaffId = 7 }))
            {
                // Nothing runs, so the table is missing.
                Assert.ThrowsAny<IndexOutOfRangeException>(() => ReportDataProviderFactory.CreateDataSourceProvider(args).FetchData(0, null));
                var sent = Assert.Single(recorder.Statements);
                // The last line of the recorded text lists the parameters. It is split on '; '
                // into entries, and each entry is split on ' : ' and ' = ' into three parts, with
                // the name first and the value last.
                int split = sent.LastIndexOf('\n');
                return (sent.Substring(0, split), sent.Substring(split + 1).Split(new[] { "; " }, StringSplitOptions.None)
                    .Select(p => p.Split(new[] { " : ", " = " }, StringSplitOptions.None)).ToDictionary(p => p[0], p => (object)p[2]));
            }
        }

        [Fact]
        public void A_report_selects_its_columns_from_the_foundation_filtered_grouped_and_limited()
        {
            var configuration = new ConfigurationDTO
            {
                Title = "Cases per title", FoundationId = "cases", OutputColumnIds = new List<string> { "title", "cases" }, MaxRows = 50,
                FilterConditions = { Condition("title", "Equals", "ab*"), Condition("created", "GreaterThan", "2024-01-01") }
            };

            // The user's title condition is joined by OR with the configuration's title condition
            // inside one bracket, the created condition stays a separate AND term, and the
            // condition on the aggregate cases goes to HAVING.
            var (sql, parameters) = Build(configuration, new List<ReportColumnConditionDTO> { Condition("title", "Equals", "x"), Condition("cases", "GreaterThan", "3") });

            // TOP uses the configuration's 50 rather than the foundation's 200, and only the
            // non-aggregate title is grouped.
            Assert.Equal(string.Join(System.Environment.NewLine,
                "EXEC sp_set_session_context 'staffid', @f2StaffId;",
                "SELECT TOP (50)",
                "  [title],",
                "  COUNT(*) AS [cases]",
                "FROM",
                "  [dbo].[CaseView]",
                "WHERE",
                "(",
                "  (",
                "    [title] LIKE @p2 OR",
                "    [title] = @p3",
                "  ) AND",
                "  [created] > @p4",
                ")",
                "GROUP BY",
                "  [title]",
                "HAVING",
                "COUNT(*) > @p5",
                "ORDER BY",
                "  [title],",
                "  COUNT(*)", ""), sql);
            Assert.Equal("7", parameters["@F2StaffId"]);
            // Equals with a * wildcard becomes LIKE, with * rewritten as %, while the plain x
            // stays an equality.
            Assert.Equal(new object[] { "ab%", "x", "2024-01-01", "3" }, new[] { parameters["@p2"], parameters["@p3"], parameters["@p4"], parameters["@p5"] });
        }

        [Fact]
        public void List_range_and_foundation_operators_bind_each_argument_and_a_count_alone_is_not_grouped()
        {
            var configuration = new ConfigurationDTO
            {
                Title = "Count", FoundationId = "cases", OutputColumnIds = new List<string> { "cases" },
                FilterConditions = { Condition("title", "In", "a", "b"), Condition("created", "AgeInDays", "1", "30"), Condition("created", "Between", "2024-01-01", "2024-12-31") }
            };

            var (sql, parameters) = Build(configuration, null);

            var nl = System.Environment.NewLine;
            // MaxRows is unset here, so the foundation's limit of 200 applies.
            Assert.StartsWith($"EXEC sp_set_session_context 'staffid', @f2StaffId;{nl}SELECT TOP (200){nl}  COUNT(*) AS [cases]{nl}", sql);
            // In binds one parameter for each value, AgeInDays fills its definition with the
            // column and two parameters, and Between binds two. The two conditions on created
            // share a bracket joined by OR. With only the aggregate selected nothing is grouped,
            // and HAVING holds 1 = 1.
            Assert.Contains($"WHERE{nl}({nl}  [title] IN (@p2,@p3) AND{nl}  ({nl}    DATEDIFF(day, [created], GETDATE()) BETWEEN @p4 AND @p5 OR{nl}" +
                            $"    [created] BETWEEN @p6 AND @p7{nl}  ){nl}){nl}HAVING{nl}1 = 1{nl}", sql);
            Assert.DoesNotContain("GROUP BY", sql);
            // The parameters run from @p2 to @p7 in condition order.
            Assert.Equal(new object[] { "a", "b", "1", "30", "2024-01-01", "2024-12-31" }, Enumerable.Range(2, 6).Select(i => parameters["@p" + i]));
        }
    }
}
