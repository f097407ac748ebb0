using PrivaVia.Cabinet.Server.Server.OutputManager;
using PrivaVia.Tests.Database;
using Xunit;

namespace PrivaVia.Tests.OutputManager
{
    // The event log of an output manager dispatch item, as the server reads it back.
    public class OutputManagerEventLogHandlerTests
    {
        [Fact]
        public void The_entries_of_a_dispatch_item_are_read_by_its_id()
        {
            using (var recorder = new StatementRecorder())
            {
                // Nothing runs, so the rows are missing.
                Assert.ThrowsAny<IndexOutOfRangeException>(() => new OutputManagerEventLogHandler().Read(42));

                var sql = Assert.Single(recorder.Statements);
                Assert.Contains("WHERE DispatchItemId = @param1", sql);
                Assert.EndsWith("@param1 : Int64 = 42", sql);
            }
        }
    }
}
