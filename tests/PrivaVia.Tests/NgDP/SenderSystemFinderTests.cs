/*
 * Checks that SenderSystemFinder answers a party flagged as a team with a failure result, not a
 * sender system id, and that the message names the type 'Team'.
 */
using PrivaVia.Cabinet.Server.Server.NgDP;
using PrivaVia.Product.F2.Common;
using Xunit;

namespace PrivaVia.Tests.NgDP
{
    public class SenderSystemFinderTests
    {
        [Fact]
        public void A_sender_that_is_neither_a_unit_nor_a_member_gets_a_failed_result_that_names_its_type()
        {
            var result = new SenderSystemFinder().GetSenderSystemId(new EsdhParty { DocId = 7, IsTeam = true });

            Assert.True(result.IsFailure);
            Assert.Equal("Sender of type: 'Team' is not valid for this operation.", result.Error.Message);
        }
    }
}
