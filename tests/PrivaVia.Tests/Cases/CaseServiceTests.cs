using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Tests.Database;
using Xunit;

namespace PrivaVia.Tests.Cases
{
    public class CaseServiceTests
    {
        /// <summary>A signed-in user with no trust codes, whose id needs no lookup.</summary>
        private sealed class PlainUser : ICurrentUserInformation
        {
            public EsdhUserInfo CurrentUserInfo { get; } = new EsdhUserInfo(7, "ab", "Anne", 0, new List<MembershipObject>(), null);
            public int CurrentUserId => 7;
            public int CurrentOrganizationId => 3;
            public bool HasPrivilege(RolePrivilege.PrivilegeTypeType privilegeType) => false;
        }

        // A deletion report whose case read fails leaves the service's later reads checking access.
        [Fact]
        public void A_failed_read_of_a_case_to_delete_without_access_leaves_later_reads_access_checked()
        {
            var deleter = new EsdhUserInfo(7, "ab", "Anne", 0, new List<MembershipObject> { new MembershipObject { OrgId = 3, StaffId = 7, TrustCode = (int)TrustCodes.CanDeleteCasesWithoutAccess } });
            var service = new CaseService();
            using (var recorder = new StatementRecorder())
            {
                using (new CurrentUserImpersonator(deleter)) // its user id is looked up in a table that isn't here, so the read throws
                    Assert.ThrowsAny<Exception>(() => service.GenerateReportPreDeletingCase(42, 43, "Closed", false));
                recorder.Statements.Clear();

                using (new CurrentUserImpersonator(new PlainUser()))
                    Assert.ThrowsAny<Exception>(() => service.Read(42)); // nothing runs, so the table is missing
                Assert.Contains("nodeaccesslookup", Assert.Single(recorder.Statements));
            }
        }
    }
}
