using System;
using Macaroons;
using PrivaVia.Cabinet.Server.Server;
using PrivaVia.Cabinet.Server.Server.Requisition;
using PrivaVia.ErrorHandling;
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
            public SentRequisition()
            {
                DistributedRequisitionType = DistributedRequisitionType.Outgoing;
                SenderAuthorityName = "North";
                ReceiverAuthorityName = "South";
                MySecret = "c2VjcmV0";
                UpdateVersion = 2;
                SentDate = new DateTime(2024, 3, 1);
            }
        }

        [Fact]
        public void The_other_side_accepts_once_with_this_sides_token_and_a_current_version()
        {
            var requisition = new SentRequisition();
            var token = new MacaroonCredentials(requisition.GetAuthorizationToken("North", "South", null, null), new Macaroon[0]);
            var foreignToken = new MacaroonCredentials(requisition.GetAuthorizationToken("South", "North", null, null), new Macaroon[0]);
            var seen = new DateTime(2024, 3, 2);

            Assert.Contains("does not exist", Assert.Throws<ValidationException>(() => requisition.Accept(
                new RequisitionService.AcceptOutgoingDistributedRequisitionArgs { Token = foreignToken, VersionNo = 2 }, false)).Message);
            Assert.Contains("another user", Assert.Throws<ValidationException>(() => requisition.Accept(
                new RequisitionService.AcceptOutgoingDistributedRequisitionArgs { Token = token, VersionNo = 1 }, false)).Message);
            Assert.Contains("locked", Assert.Throws<ValidationException>(() => requisition.Accept(
                new RequisitionService.AcceptOutgoingDistributedRequisitionArgs { Token = token, VersionNo = 2 }, true)).Message);

            requisition.Accept(new RequisitionService.AcceptOutgoingDistributedRequisitionArgs { Token = token, VersionNo = 2, SeenDate = seen }, false);
            Assert.Equal(seen, requisition.SeenDate);
            Assert.Equal(seen, requisition.LastUpdatedDateTime);

            Assert.Contains("already accepted", Assert.Throws<ValidationException>(() => requisition.Accept(
                new RequisitionService.AcceptOutgoingDistributedRequisitionArgs { Token = token, VersionNo = 2 }, false)).Message);
        }
    }
}
