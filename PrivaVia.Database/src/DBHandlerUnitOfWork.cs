/*
 * Wraps a DBHandler in a transaction that starts in the constructor and ends in Dispose. The
 * transaction is committed if Complete was called and rolled back otherwise, and the connection is
 * closed either way.
 */
using System;
using System.Data;

namespace PrivaVia.Database
{
  public class DBHandlerUnitOfWork : IDisposable
  {
    public DBHandler DB { get; protected set; }

    public bool IsComplete { get; protected set; }

    private bool IsDisposed = false;

    public DBHandlerUnitOfWork(IsolationLevel? iso = null)
    {
      DB = new DBHandler(true);
      Start(iso);
    }

    public DBHandlerUnitOfWork(string strConnectionString, bool initiallyOpen = false)
    {
      DB = new DBHandler(strConnectionString, initiallyOpen, true);
      Start();
    }

    private void Start(IsolationLevel? iso = null)
    {
      if (iso.HasValue)
        DB.StartTransaction(iso.Value);
      else
        DB.StartTransaction();
    }

    public void Complete()
    {
      IsComplete = true;
    }

    public void Dispose()
    {
      // IsDisposed is set only after commit or rollback returns, so a Dispose that threw can run
      // again.
      if (IsDisposed)
        return;
      try
      {
        if (IsComplete)
          DB.Commit();
        else
          DB.Rollback();
      }
      finally
      {
        DB.Close();
      }
      IsDisposed = true;
    }
  }
}
