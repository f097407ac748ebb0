using System;
using System.Threading;
using System.Data;
using PrivaVia.Database;

namespace PrivaVia.Database
{
    public class SQLDeadlockGenerator
    {
        public DBHandler db1;
        public DBHandler db2;
        string StatementA;
        string StatementB;
        private Exception WorkerException = null;
        private AutoResetEvent SyncHandle = new AutoResetEvent(false);

        public SQLDeadlockGenerator()
        {
            // make them reliable so they don't auto-close.
            db1 = new DBHandler(true);
            db2 = new DBHandler(true);
        }
        /// <summary>
        /// Generates a deadlock in SQL Server
        /// </summary>
        public void GenerateDeadlock(string table1, string column1, string table2, string column2)
        {
            // Each statement takes update locks held to the end of its transaction; table and
            // column names are formatted straight into the SQL text.
            StatementA = String.Format("SELECT {1} FROM {0} WITH (UPDLOCK, HOLDLOCK)", table1, column1);
            StatementB = String.Format("SELECT {1} FROM {0} WITH (UPDLOCK, HOLDLOCK)", table2, column2);

            Thread t = null;
            try
            {
                // start a new transaction in both clients and lock some tables
                var t1 = db1.StartTransaction(IsolationLevel.Serializable);
                db1.ExecuteNonQuery(StatementA);

                var t2 = db2.StartTransaction(IsolationLevel.Serializable);
                db2.ExecuteNonQuery(StatementB);

                // start a worker thread that will run the deadlock operation on client 1
                t  = new Thread(bw_DoWork);
                t.Start();

                // wait until the worker thread has prepared the deadlock
                SyncHandle.WaitOne();

                // wait four more seconds (to make sure that the SQL query in the thread is submitted before we do our stuff.)
                System.Threading.Thread.Sleep(4* 1000);

                // run another operation on client 2 that depends on a lock held by client 1
                db2.ExecuteNonQuery(StatementA);

                // client 2 got through, so the worker was the victim; let it store its error
                t.Join();
            }
            finally
            {
                // Abort ends the worker if it is still blocked in its query once the main thread
                // leaves, whether by deadlock error or otherwise.
                if (t != null)
                    t.Abort();

                // Each close is wrapped on its own so a failure closing db1 still lets db2 be
                // closed.
                try
                {
                    // try to gracefully close the connections in our lovely DBHandler
                    db1.Close();
                }
                catch (Exception)
                {

                }
                try
                {
                    // try to gracefully close the connections in our lovely DBHandler
                    db2.Close();
                }
                catch (Exception)
                {

                }
            }
            // A deadlock error raised on the worker thread is stored and rethrown here, so the
            // caller sees it whichever connection was chosen as victim.
            if (WorkerException != null) throw WorkerException;
        }

// the following function is executed in parallel within the .NET worker thread
         void bw_DoWork()
        {
            // Any exception, including the deadlock victim error, is caught so it reaches the main
            // thread rather than ending the process.
            try
            {
                // the below operation should now block indefinitely!

                // build the db command
                var cmd = db1.BuildCommand(StatementB);

                // signal the main thread that we're ready to do the deadlock
                SyncHandle.Set(); //this stops the main thread from waiting on me...

                // and run it
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                WorkerException = ex;
            }
        }
    }

}
