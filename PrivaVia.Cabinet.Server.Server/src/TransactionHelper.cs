using System;
using PrivaVia.Database;

namespace PrivaVia.Cabinet.Server.Server
{
    /// <summary>
    /// Runs work in a database transaction of the current connection: committed when the work
    /// returns, rolled back when it throws.
    /// </summary>
    public class TransactionHelper
    {
        public void RunInTransactionHelper(Action action)
        {
            new DBHandler().ExecuteInTransaction(() => action());
        }
    }
}
