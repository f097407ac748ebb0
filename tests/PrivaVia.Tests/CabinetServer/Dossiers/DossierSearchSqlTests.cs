using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Castle.MicroKernel.Registration;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Tests.Database;
using Xunit;

namespace PrivaVia.Tests.CabinetServer.Dossiers
{
    public class DossierSearchSqlTests
    {
        // The server's dossier list search: the criteria's where clause under the node access
        // filter and a TOP limit, every value bound as a parameter, none in the text.
        [Fact]
        public void The_dossier_list_search_binds_title_case_number_and_limit_as_parameters()
        {
            var args = new F2DossierSearchArguments { Title = "budget", CaseNumber = "2024-117", DocumentNumber = 4711 };
            var cmd = new SqlCommand();

            // The user of a program without a server (user id 0), so no user is looked up in the database.
            using (new CurrentUserImpersonator(new DummyCurrentUserInformation()))
                new F2DossierHandler().BuildSearchListSql(cmd, true, args, new List<ExtraSelectField>(), 25);

            var sql = cmd.CommandText;
            Assert.Contains("TOP (@maxResults)", sql);
            Assert.Contains("containstable([EsdhDossierBase], (title, OriginalTitle) , @title)", sql);
            Assert.Contains("F2CaseNumber = @F2CaseNumber", sql);
            Assert.Contains("DocumentNumber = @documentNumber", sql);
            Assert.Contains("nal.staffid=@staffid", sql);
            Assert.DoesNotContain("budget", sql);
            Assert.DoesNotContain("2024-117", sql);
            Assert.DoesNotContain("4711", sql);
            Assert.Equal(25, cmd.Parameters["@maxResults"].Value);
            Assert.Equal("2024-117", cmd.Parameters["@F2CaseNumber"].Value);
            Assert.Equal(4711L, cmd.Parameters["@documentNumber"].Value);
            Assert.Contains("budget", (string)cmd.Parameters["@title"].Value);
        }

        // A user with no organization or authority (here the user of a program without a server) checks for new
        // mails: the count's query is sent (recorded, not run: no SQL Server here) instead of failing on the ids.
        [Fact]
        public void New_mails_are_counted_for_a_user_without_an_organization()
        {
            using (var recorder = new StatementRecorder())
            using (new CurrentUserImpersonator(new DummyCurrentUserInformation()))
            {
                Assert.ThrowsAny<IndexOutOfRangeException>(() => new F2DossierHandler().SearchForNewMails(new List<long>(), new F2DossierSearchArguments(), 25));
                Assert.Contains("@userId", Assert.Single(recorder.Statements));
            }
        }

        // A responsible search over cases (or over dossiers and cases, the default) drops the session's case temp
        // table before creating it, so a second such search on the same connection doesn't fail on CREATE TABLE.
        [Fact]
        public void A_responsible_search_over_cases_drops_the_case_temp_table_before_creating_it()
        {
            var args = new F2DossierSearchArguments { ResponsibleTypeSearch = BaseDocumentTypesSearch.Cases,
                Responsibles = new List<F2DossierSearchArguments.PersonOrUnit> { new() { DocId = 12 } } };
            var cmd = new SqlCommand();

            using (new CurrentUserImpersonator(new DummyCurrentUserInformation()))
                new F2DossierHandler().BuildSearchListSql(cmd, true, args, new List<ExtraSelectField>(), 25);

            var sql = cmd.CommandText;
            Assert.InRange(sql.IndexOf("drop table #caseResponsiblesTempTable"), 0, sql.IndexOf("CREATE TABLE #caseResponsiblesTempTable"));
        }
    }
}
