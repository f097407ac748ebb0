using System;
using PrivaVia.Cabinet.Server.Server.IdentityReferences;
using PrivaVia.Product.F2.Common.IdentityReferences;
using PrivaVia.Tests.Database;
using Xunit;

namespace PrivaVia.Tests.CabinetServer
{
    // The case template dialog's search of identity references by kind.
    public class IdentityReferencesInstanceHandlersTests
    {
        [Fact]
        public void A_search_for_blank_access_groups_reads_the_access_groups()
        {
            using (var recorder = new StatementRecorder())
            {
                // Nothing runs, so the rows are missing.
                Assert.ThrowsAny<IndexOutOfRangeException>(() => new IdentityReferencesInstanceHandlers().Search(IdentityReferenceItemType.AccessGroupBlank, "Ab", 10));

                Assert.Contains("[IdentityReferenceAccessGroup]", Assert.Single(recorder.Statements));
            }
        }
    }
}
