/*
 * Checks the SQL behind a dossier's location status without a database. The call throws for lack
 * of rows, and the single recorded statement is checked for its unread filter, its location lookup
 * and its three parameters.
 */
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Product.F2.Common.SharedServices;
using PrivaVia.Tests.Database;
using Xunit;

namespace PrivaVia.Tests.CabinetServer.Dossiers
{
    public class DossierLocationStatusTests
    {
        [Fact]
        public void A_dossiers_status_counts_the_unread_dossiers_of_each_of_the_users_locations_that_hold_it_one_past_the_limit()
        {
            using (var recorder = new StatementRecorder())
            {
                // Nothing runs, so the rows are missing.
                Assert.ThrowsAny<IndexOutOfRangeException>(() => new DossierLocationHandler().GetDossiersLocationStatus(new DossierLocationStatusArgs { DossierNodeId = 42 }, 7));

                var sql = Assert.Single(recorder.Statements);
                // An unread dossier is counted only when an F2DossierUnread row for the same docId
                // has unread = 1.
                Assert.Contains("exists (select 1 from F2DossierUnread u where u.dossierId = o.nodeId and u.docId = @docId and u.unread = 1)", sql);
                Assert.Contains("from DossierLocation l where l.nodeId = @nodeId and l.docId = @docId", sql);
                // @nodeId is the args' DossierNodeId (42), @docId the second argument (7), and
                // @limit is set to 100 by the handler itself.
                Assert.EndsWith("@limit : Int32 = 100; @docId : Int32 = 7; @nodeId : Int64 = 42", sql);
            }
        }
    }
}
