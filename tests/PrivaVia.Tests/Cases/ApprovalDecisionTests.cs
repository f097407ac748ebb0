using System;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using Xunit;

namespace PrivaVia.Tests.Cases
{
    public class ApprovalDecisionTests
    {
        [Fact]
        public void A_conditional_return_becomes_a_plain_return_when_its_level_is_lowered_and_cannot_be_raised_again()
        {
            var approver = new Approver();
            approver.Return(new ApprovalDecisionArgs { Comment = "fix page 2", ReturnProgress = ReturnProgressEnum.Conditional }, null);
            Assert.Equal(ApprovalStatus.ConditionallyApproved, approver.ApprovalStatus);

            approver.SetReturnProgress(ReturnProgressEnum.Me);
            Assert.Equal(ApprovalStatus.PendingReview, approver.ApprovalStatus);

            Assert.Throws<AccessDeniedException>(() => approver.SetReturnProgress(ReturnProgressEnum.Next));
        }

        [Fact]
        public void Only_a_revising_actor_resumes_and_is_then_pending_again()
        {
            var approver = new Approver();
            Assert.Throws<InvalidOperationException>(() => approver.Resume(new ApprovalDecisionArgs(), null));

            approver.SetAsRevisor(7, ReturnProgressEnum.Next);
            approver.Resume(new ApprovalDecisionArgs { Comment = "done", ReturnProgress = ReturnProgressEnum.All }, null);
            Assert.Equal(ApprovalStatus.None, approver.ApprovalStatus);
            Assert.Null(approver.ReturnersId);
        }
    }
}
