/*
 * Checks the F2 REST codecs on a Ramone session against a stub. The stub returns canned case-file
 * XML for a party and a service index, and echoes any other request body back with the case-file
 * media type. The party GET checks polymorphic reading into a User, and the POST checks writing an
 * External and reading the echo back. The service index part checks URL templates taken from
 * links. Two small tests cover SetValue equality and PartyReference construction.
 */
using PrivaVia.F2.Rest.Interface;
using PrivaVia.F2.Rest.Interface.Extensions;
using PrivaVia.F2.Rest.Interface.Parties;
using Ramone;
using Xunit;

namespace PrivaVia.Tests.Web
{
    public class RestCodecTests
    {
        private const string CaseFile = "application/vnd.privavia.casefile+xml";

        [Fact]
        public void Parties_and_the_service_index_are_read_and_written_as_the_API_s_XML()
        {
            using (var server = new LocalServer((r, body) =>
            {
                switch (r.Url.AbsolutePath)
                {
                    case "/parties/7":
                        return (CaseFile, @"<User xmlns=""http://privavia.com/casefile/schema/""><Id>7</Id><Name>Jens</Name>
  <Link rel=""self"" href=""/parties/7""/><Initials>JJ</Initials></User>");
                    case "/distributed-requisitions":
                        return (CaseFile, @"<ServiceIndex xmlns=""http://privavia.com/casefile/schema/"">
  <Link rel=""http://privavia.com/casefile/rel/distributed-requisition-by-id"" href=""http://dr.example/requisitions/{id}""/></ServiceIndex>");
                    default:
                        // Echoing the request body lets the POST test read back exactly what the
                        // writer produced.
                        return (CaseFile, body);
                }
            }))
            {
                var session = RamoneConfiguration.NewSession(new Uri(server.BaseUrl));
                // The codecs are registered on this session's manager before the typed requests
                // below, which read and write through them.
                F2RestService.RegisterCodecs(session.Service.CodecManager);

                // Get<Party> asks for the base type, and the test expects the XML root element to
                // decide the concrete type, here User.
                using (var response = session.Bind("parties/{id}", new { id = 7 }).Accept(RestConstants.CaseFileMediaType).Get<Party>())
                {
                    var user = Assert.IsType<User>(response.Body);
                    Assert.Equal("JJ", user.Initials);
                    Assert.Equal("self", user.Links.Single().RelationType);
                }

                using (var response = session.Bind("parties").Post<Party>(new External { Name = "Acme", CVRCPR = "12345678" }))
                {
                    Assert.Equal(CaseFile, server.LastContentType);
                    Assert.Contains("<External", server.LastBody);
                    Assert.Equal("12345678", Assert.IsType<External>(response.Body).CVRCPR);
                }

                DistributedRequisitionsServiceIndex.Initialize(new Uri(server.BaseUrl));
                Assert.Equal("http://dr.example/requisitions/{id}", DistributedRequisitionsServiceIndex.DistributedRequisitionLookupByIdUrlTemplate);
                // The index held no link for creating requisitions, so the test expects that
                // property to throw InvalidOperationException rather than return null.
                Assert.Throws<InvalidOperationException>(() => DistributedRequisitionsServiceIndex.CreateDistributedRequisitionUrl);
            }
        }

        [Fact]
        public void Set_values_with_the_same_elements_in_another_order_are_one_key()
        {
            var sets = new HashSet<SetValue> { new SetValue("Colors;red, blue") };

            // The two values list the same elements in opposite order, so equality and hashing
            // must both ignore element order.
            Assert.Contains(new SetValue("Colors;blue, red"), sets);
        }

        [Fact]
        public void A_party_reference_by_long_numbers_leaves_a_missing_organization_unset()
        {
            // The casts select the long? overloads. With or without the type text, a null
            // organization must leave OrganizationNo unset.
            Assert.Null(PartyReference.FromPartyNumber(7L, (long?)null).OrganizationNo);
            Assert.Null(PartyReference.FromPartyNumber(7L, (long?)null, "Person").OrganizationNo);
        }
    }
}
