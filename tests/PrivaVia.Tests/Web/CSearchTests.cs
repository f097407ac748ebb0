/*
 * Checks the search client against a LocalServer that records the session header and returns one
 * canned JSON hit. The test expects the session id to travel as a header, the arguments to be sent
 * as camel-cased JSON in the body, and the $type value to select the hit class.
 */
using PrivaVia.F2.CSearch.Client;
using PrivaVia.F2.CSearch.Common;
using Xunit;

namespace PrivaVia.Tests.Web
{
    public class CSearchTests
    {
        [Fact]
        public async Task A_search_posts_the_arguments_with_the_session_and_reads_typed_hits()
        {
            var sessionId = Guid.NewGuid();
            string sentSession = null;
            using (var server = new LocalServer((r, body) =>
            {
                sentSession = r.Headers["CSearchSessionId"];
                return ("application/json", @"{""totalNumberOfHits"":1,""hits"":[{""$type"":""document"",""title"":""Budget"",""documentId"":5}]}");
            }))
            {
                var results = await new CSearchServiceClient(server.BaseUrl).SearchAsync(sessionId, new SearchArgs { SearchString = "budget" });

                Assert.Equal(sessionId.ToString(), sentSession);
                Assert.Contains("\"searchString\":\"budget\"", server.LastBody);
                Assert.Equal(1, results.TotalNumberOfHits);
                // Single() fails unless exactly one hit came back, and IsType rejects subclasses,
                // so the $type value must map to exactly DocumentDTO.
                Assert.Equal(5, Assert.IsType<DocumentDTO>(results.Hits.Single()).DocumentId);
            }
        }
    }
}
