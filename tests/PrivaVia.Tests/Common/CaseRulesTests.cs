/*
 * Checks the results of the requisition, endorsement and approval-step rules. Most of the CanX
 * calls return an object with Can and Message, and the asserts match one word of the message to
 * pin which rule a case trips first.
 */
using System;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.Endorsements;
using PrivaVia.Product.F2.Common.Requisitions;
using Xunit;

namespace PrivaVia.Tests.Common
{
    public class CaseRulesTests
    {
        [Fact]
        public void A_sent_requisition_cannot_be_updated_once_accepted_or_while_the_dossier_is_locked()
        {
            var accepted = new RequisitionDTO { SentDate = DateTime.Today, SeenDate = DateTime.Today };
            var args = new SeeUpdateRequisitionArgs();

            // The same accepted requisition gets the lock message when the second argument is
            // true, so the lock check runs before the accepted check.
            Assert.Contains("locked", args.CanUpdate(accepted, true).Message);
            Assert.Contains("accepted", args.CanUpdate(accepted, false).Message);
            // A requisition with no SentDate is refused as not sent.
            Assert.Contains("not been sent", args.CanUpdate(new RequisitionDTO(), false).Message);
        }

        [Fact]
        public void An_endorsement_is_refused_on_a_locked_closed_or_private_dossier_with_the_lock_reported_first()
        {
            var open = new F2Dossier { ActiveVersion = true };
            var locked = new F2Dossier { ActiveVersion = true, NodeLockId = 1 };
            var inPrivate = new F2Dossier { ActiveVersion = true, ParentNodeType = 11 };

            Assert.True(new EndorsementSharedBusinessLogic(open).CanAddEndorsement(DossierStatusTypes.InProgress));
            // The locked dossier is also given a closed status, yet the lock is what gets
            // reported, so the lock check comes first.
            Assert.Contains("locked", new EndorsementSharedBusinessLogic(locked).CanAddEndorsementWithResult(DossierStatusTypes.Closed).Message);
            Assert.Contains("closed", new EndorsementSharedBusinessLogic(open).CanAddEndorsementWithResult(DossierStatusTypes.Closed).Message);
            // A ParentNodeType of 11 with an in-progress status is refused with a message that
            // names private.
            Assert.Contains("private", new EndorsementSharedBusinessLogic(inPrivate).CanAddEndorsementWithResult(DossierStatusTypes.InProgress).Message);
        }

        [Fact]
        public void An_approval_step_shows_the_current_approver_without_a_date_and_a_deputys_approval_names_both()
        {
            var decided = new DateTime(2024, 3, 5, 14, 30, 0);

            Assert.Equal("Current approver", ApprovalStepDisplayLogic.GetStatusText(true, true, ApprovalStatus.None, "Ann", null));
            // While a step is current and undecided, GetStatusDate returns null even though a date
            // is passed.
            Assert.Null(ApprovalStepDisplayLogic.GetStatusDate(true, true, ApprovalStatus.None, decided));
            Assert.Equal("Approved by Bob on behalf of Ann", ApprovalStepDisplayLogic.GetStatusText(true, true, ApprovalStatus.Approved, "Ann", "Bob"));
            Assert.Equal(decided, ApprovalStepDisplayLogic.GetStatusDate(true, true, ApprovalStatus.Approved, decided));
            // With both leading flags false, the text is null even though the status is approved.
            Assert.Null(ApprovalStepDisplayLogic.GetStatusText(false, false, ApprovalStatus.Approved, "Ann", null));
        }
    }
}
