using System;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Tests.Database;
using Xunit;

namespace PrivaVia.Tests.CabinetServer.Dossiers
{
    public class DossierLastModifiedHandlerTests
    {
        [Fact]
        public void A_dossier_without_modified_rows_was_last_modified_at_the_minimum_time()
        {
            using (var recorder = new StatementRecorder())
            {
                // Nothing runs, so no value comes back, as for a dossier that the view has no rows for.
                Assert.Equal(DateTime.MinValue, new DossierLastModifiedHandler().GetLastModified(42));
                Assert.Contains("SELECT MAX(LastModified) FROM DossierModifiedView WHERE DossierNodeId = @DossierNodeId", Assert.Single(recorder.Statements));
            }
        }
    }
}
