/*
 * Checks an outgoing distributed requisition's own rules, with no database: sending needs a
 * selected receiver, retracting needs the creating unit, and the other side's accept needs this
 * side's token, the current version and no lock, and succeeds only once.
 */
using System;
using System.Collections.Generic;
using Macaroons;
using PrivaVia.Cabinet.Server.Server;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.Requisition;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Product.F2.Common.Requisitions;
using Xunit;

namespace PrivaVia.Tests.Cases
{
    // An outgoing distributed requisition, accepted by the other side through its token.
    public class DistributedRequisitionTests
    {
        // As the requisition is read from the database: sent, with the secret of its tokens.
        private class SentRequisition : DistributedRequisition
        {
            /// <summary>
            /// Sets the fields an accept depends on. The authority names fix which token is this
            /// side's, MySecret is what the tokens are made from, and UpdateVersion is the version
            /// an accept must name.
            /// </summary>
            public SentRequisition()
            {
                DistributedRequisitionType = DistributedRequisitionType.Outgoing;
                SenderAuthorityName = "North";
                ReceiverAuthorityName = "South";
                MySecret = "c2VjcmV0";
                // An accept naming version 1 is refused as someone else's change. Only version 2
                // passes.
                UpdateVersion = 2;
                SentDate = new DateTime(2024, 3, 1);
            }
        }

        // Made in unit 30 and not yet sent; the feature set is agreed with the other side.
        private class UnsentRequisition : DistributedRequisition
        {
            /// <summary>
            /// Created by unit 30, so a member of unit 30 may send it. It has no receiver yet.
            /// </summary>
            public UnsentRequisition()
            {
                DistributedRequisitionType = DistributedRequisitionType.Outgoing;
                CreatedByUnitDocId = 30;
                UpdateFeatureSetVersion(1);
            }
        }

        // The server's check before a send, with the args as the client sends them: the receiver's
        // authority is named on them only after this check.
        [Fact]
        public void A_requisition_can_be_sent_once_a_receiver_is_selected_and_not_before()
        {
            var requisition = new UnsentRequisition();
            var args = new SendDistributedRequisitionArgs { RequisitionId = 1 };
            // Anne is a member of unit 30, the requisition's creating unit.
            var member = new EsdhUserInfo(7, "ab", "Anne", 0, new List<MembershipObject> { new MembershipObject { OrgId = 30, TrustCategory = "Job" } });

            using (new CurrentUserImpersonator(member))
            {
                Assert.Contains("does not have a receiver", args.CanSend(requisition, false, false).Message);

                // Choosing receiver 12 is the only change needed, and the same check then passes.
                requisition.ReceiverDocId = 12;
                Assert.True(args.CanSend(requisition, false, false).Can);
            }
        }

        // A requisition the system made has no creating unit.
        [Fact]
        public void Retracting_a_sent_requisition_without_a_creating_unit_is_refused_as_not_in_the_creating_unit()
        {
            // SentRequisition never sets CreatedByUnitDocId, so no user can be in its creating
            // unit.
            var args = new RetractOutgoingDistributedRequisitionArgs { RetractedDate = new DateTime(2024, 3, 2), RetractedByDocId = 7, RetractedByMembershipId = 8 };

            Assert.Contains("not in the creating unit", Assert.Throws<ValidationException>(() => new SentRequisition().Retract(args, false)).Message);
        }

        [Fact]
        public void The_other_side_accepts_once_with_this_sides_token_and_a_current_version()
        {
            var requisition = new SentRequisition();
            // Issued with the sender first and the receiver second, matching SenderAuthorityName
            // and ReceiverAuthorityName.
            var token = new MacaroonCredentials(requisition.GetAuthorizationToken("North", "South", null, null), new Macaroon[0]);
            // Issued with the names swapped, so the requisition does not recognise it and the
            // accept fails with "does not exist".
            var foreignToken = new MacaroonCredentials(requisition.GetAuthorizationToken("South", "North", null, null), new Macaroon[0]);
            var seen = new DateTime(2024, 3, 2);

            Assert.Contains("does not exist", Assert.Throws<ValidationException>(() => requisition.Accept(
                new RequisitionService.AcceptOutgoingDistributedRequisitionArgs { Token = foreignToken, VersionNo = 2 }, false)).Message);
            Assert.Contains("another user", Assert.Throws<ValidationException>(() => requisition.Accept(
                new RequisitionService.AcceptOutgoingDistributedRequisitionArgs { Token = token, VersionNo = 1 }, false)).Message);
            // The token and version are right, but the third argument true makes the accept fail
            // as locked.
            Assert.Contains("locked", Assert.Throws<ValidationException>(() => requisition.Accept(
                new RequisitionService.AcceptOutgoingDistributedRequisitionArgs { Token = token, VersionNo = 2 }, true)).Message);

            // A successful accept sets both SeenDate and LastUpdatedDateTime to the given seen
            // date.
            requisition.Accept(new RequisitionService.AcceptOutgoingDistributedRequisitionArgs { Token = token, VersionNo = 2, SeenDate = seen }, false);
            Assert.Equal(seen, requisition.SeenDate);
            Assert.Equal(seen, requisition.LastUpdatedDateTime);

            // The same valid token and version are refused a second time, so a requisition can be
            // accepted only once.
            Assert.Contains("already accepted", Assert.Throws<ValidationException>(() => requisition.Accept(
                new RequisitionService.AcceptOutgoingDistributedRequisitionArgs { Token = token, VersionNo = 2 }, false)).Message);
        }
    }
}
