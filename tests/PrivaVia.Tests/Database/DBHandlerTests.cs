/*
 * Tests DBHandler without a reachable SQL Server. One test races per-thread connections across
 * many threads. Another checks that ExecuteInTransaction fails with the SqlException and skips its
 * work when no ExceptionConverter is set. A third checks how the typed scalar read handles DBNull.
 * The race test runs inside a StatementRecorder so a connection string is set. The transaction
 * test passes its own connection string and restores the static converter afterwards.
 */
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using PrivaVia.Database;
using Xunit;

namespace PrivaVia.Tests.Database
{
    public class DBHandlerTests
    {
        [Fact]
        public void Threads_that_start_their_thread_connections_at_once_each_keep_their_own()
        {
            using (new StatementRecorder())
            {
                var failed = 0;
                // Twenty rounds of 64 threads, each doing 10 start/close cycles, give 12,800
                // cycles of StartThreadConnection and CloseThreadConnection.
                for (var round = 0; round < 20; round++)
                {
                    // Every thread blocks on this event until it is set after all have started, so
                    // their calls to StartThreadConnection overlap as closely as possible.
                    var start = new ManualResetEventSlim();
                    var threads = Enumerable.Range(0, 64).Select(_ => new Thread(() =>
                    {
                        start.Wait();
                        try
                        {
                            for (var i = 0; i < 10; i++)
                            {
                                DBHandler.StartThreadConnection();
                                // Two separate DBHandler instances on one thread must get the same
                                // connection object once the thread connection is started;
                                // different objects mean this thread's entry was lost or another
                                // thread's was picked up.
                                if (!ReferenceEquals(new DBHandler().myConnection, new DBHandler().myConnection))
                                    Interlocked.Increment(ref failed);
                                DBHandler.CloseThreadConnection();
                            }
                        }
                        catch
                        {
                            // An exception is counted as a failure instead of leaving the thread,
                            // so a crash inside the shared state fails the test at the end.
                            Interlocked.Increment(ref failed);
                        }
                    }) { IsBackground = true }).ToList();
                    threads.ForEach(t => t.Start());
                    start.Set();
                    // A corrupted dictionary may also loop for ever.
                    Assert.All(threads, t => Assert.True(t.Join(30000)));
                }
                // Failures from all threads and rounds are added with Interlocked and checked
                // once, after every thread of every round has joined.
                Assert.Equal(0, failed);
            }
        }

        [Fact]
        public void Without_an_exception_converter_a_transaction_that_cannot_begin_fails_with_its_sql_error_and_runs_nothing()
        {
            // ExceptionConverter is static and shared by every test, so it is saved here and put
            // back in the finally block even when the assertion fails.
            var converter = DBHandler.ExceptionConverter;
            DBHandler.ExceptionConverter = null;
            try
            {
                var ran = false;
                // No SQL Server here: opening the connection fails.
                Assert.Throws<SqlException>(() => new DBHandler("Data Source=localhost;Initial Catalog=F2;Connect Timeout=1").ExecuteInTransaction(() => { ran = true; }));
                // The flag stays false, so the action is never called when the transaction cannot
                // begin.
                Assert.False(ran);
            }
            finally
            {
                DBHandler.ExceptionConverter = converter;
            }
        }

        [Fact]
        public void A_typed_scalar_query_whose_value_is_sql_null_gives_no_value()
        {
            // The overridden ExecuteScalar returns DBNull without running the query, so this
            // checks only that ExecuteScalarWithTypeCheck<int> turns DBNull into null rather than
            // failing the int type check.
            Assert.Null(new NullScalarDBHandler().ExecuteScalarWithTypeCheck<int>("SELECT MAX(staffId) FROM Employees WHERE login = @param1", "nobody"));
        }

        /// <summary>The value that SQL Server gives for an aggregate over no rows.</summary>
        private sealed class NullScalarDBHandler : DBHandler
        {
            public override object ExecuteScalar(string sql, params object[] parameters) => System.DBNull.Value;
        }
    }
}
