using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.Requisition;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Tests.Database;
using Xunit;

namespace PrivaVia.Tests.Cases
{
    public class RequisitionServiceTests
    {
        /// <summary>A signed-in user who holds no job in any unit.</summary>
        private sealed class UserWithoutJobs : ICurrentUserInformation
        {
            public EsdhUserInfo CurrentUserInfo { get; } = new EsdhUserInfo(7, "ab", "Anne", 0, new List<MembershipObject>(), null);
            public int CurrentUserId => 7;
            public int CurrentOrganizationId => 3;
            public bool HasPrivilege(RolePrivilege.PrivilegeTypeType privilegeType) => true;
        }

        // The requisition list of a user without job memberships: the units the access rules compare
        // against are an empty set, which SQL Server only takes as a list with a value in it.
        [Fact]
        public void A_user_without_job_memberships_gets_a_requisition_query_without_an_empty_unit_list()
        {
            using (var recorder = new StatementRecorder())
            using (new CurrentUserImpersonator(new UserWithoutJobs()))
            {
                // Nothing runs, so the table is missing.
                Assert.ThrowsAny<IndexOutOfRangeException>(() => new RequisitionService().GetRequisitions(
                    new GetRequisitionsListArgs { SearchArgs = F2DossierSearchArguments.Empty() }));

                var sql = Assert.Single(recorder.Statements);
                Assert.Contains("from Requisition", sql);
                Assert.DoesNotMatch(@"(?i)\bin \(\s*\)", sql);
            }
        }

        // Only the executor or a member of the creating, receiving or return-to unit may send a requisition back.
        [Fact]
        public void A_requisition_can_be_rejected_only_by_those_involved_in_it()
        {
            var requisition = new RequisitionDTO { CreatedByUnitDocId = 5, ReceiverUnitDocId = 6, ReturnToUnitDocId = 5 };
            using (new CurrentUserImpersonator(new UserWithoutJobs()))
            {
                Assert.Contains("you are not the executor", new RejectRequisitionArgs().CanReject(requisition, false).Message);
                requisition.ExecutorDocId = 7;
                Assert.True(new RejectRequisitionArgs().CanReject(requisition, false).Can);
            }
        }

        // Once its answer is sent, an executed requisition with no answer of its own may close by itself.
        [Fact]
        public void An_executed_requisition_can_be_closed_automatically_and_an_unexecuted_one_cannot()
        {
            var args = new AssessRequisitionArgs();

            Assert.True(args.CanAutomaticallyAssess(new RequisitionDTO { ExecutedDate = new DateTime(2024, 3, 1) }).Can);
            Assert.Contains("has not been executed", args.CanAutomaticallyAssess(new RequisitionDTO()).Message);
        }
    }
}
