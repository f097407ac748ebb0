using System.Data.SqlClient;
using PrivaVia.Product.F2.Common;
using Xunit;

namespace PrivaVia.Tests.Common
{
    public class DossierSearchTests
    {
        [Fact]
        public void A_standard_search_with_a_document_number_binds_its_values_as_parameters()
        {
            var args = new F2DossierSearchArguments { StandardSearch = StandardSearch.InboxForMe, AllFields = "4711" };
            var cmd = new SqlCommand();
            var user = new UserInfoBasic(7, "ab", "Anne") { OrganizationId = 3, AuthorityId = 1 };

            string where = args.WhereExpression(cmd, user, 7);
            args.SetBindVariables(cmd, user, 7);

            Assert.Contains("from DossierLocation where location = @standardSearchLocation and docId = @userId", where);
            Assert.Contains("F2Dossier.DocumentNumber = @allFieldsDocumentNumber", where);
            Assert.DoesNotContain("4711", where);
            Assert.Equal((int)DossierLocation.Locations.Inbox, cmd.Parameters["@standardSearchLocation"].Value);
            Assert.Equal(4711L, cmd.Parameters["@allFieldsDocumentNumber"].Value);
        }
    }
}
