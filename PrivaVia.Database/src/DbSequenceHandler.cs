/*
 * Hands out counters kept as rows in sequenceTable, one row per entity and sequence name, with
 * each database step run in its own transaction through DBHandler.ExecuteInSeperateTransaction.
 * AllocateSequenceNumber reads and increments the row under an update lock and throws
 * DBSequenceNotExisting when the row is missing. AllocateWithCreateSequenceNumber catches that
 * exception, inserts a row starting at zero and retries once.
 */
using System;
using System.Data.SqlTypes;

namespace PrivaVia.Database
{
  public static class DbSequenceHandler
  {
    public static void CreateSequence(long entityId, string sequenceName)
    {
      DBHandler.ExecuteInSeperateTransaction(db =>
      {
        string insQuery =
          "insert into sequenceTable (entityId, sequenceName, sequenceNumber) values (@entityId, @sequenceName, 0)";
        var insertCmd = db.BuildCommand(insQuery);
        insertCmd.Parameters.AddWithValue("@entityId", entityId);
        insertCmd.Parameters.AddWithValue("@sequenceName", sequenceName);
        db.ExecuteNonQuery(insertCmd);
      });
    }

    public static long AllocateWithCreateSequenceNumber(long entityId, string sequenceName)
    {
      try
      {
        return AllocateSequenceNumber(entityId, sequenceName);
      }
      catch (DBSequenceNotExisting)
      {
        // The new row starts at 0, so the retried allocation returns 1.
        CreateSequence(entityId, sequenceName);
        return AllocateSequenceNumber(entityId, sequenceName);
      }
    }

    public static long AllocateSequenceNumber(long entityId, string sequenceName)
    {
      long sequenceNumber = -1;
      DBHandler.ExecuteInSeperateTransaction(db =>
      {
        string selQuery =
          "select sequenceNumber from sequenceTable WITH (UPDLOCK, HOLDLOCK) where entityId=@entityId and sequenceName=@sequenceName";
        var selectCmd = db.BuildCommand(selQuery);
        selectCmd.Parameters.AddWithValue("@entityId", entityId);
        selectCmd.Parameters.AddWithValue("@sequenceName", sequenceName);

        object res = db.ExecuteScalar(selectCmd);
        if ((res == null) || (res == DBNull.Value))
        {
          throw new DBSequenceNotExisting("Sequence do not exists: id=" + entityId.ToString() + " sequenceName=" +
                                          sequenceName);
        }

        sequenceNumber = (long)res;

        string updQuery =
          "update sequenceTable WITH (UPDLOCK, HOLDLOCK) set sequenceNumber=sequenceNumber+1 where entityId=@entityId and sequenceName=@sequenceName";
        var updCmd = db.BuildCommand(updQuery);
        updCmd.Parameters.AddWithValue("@entityId", entityId);
        updCmd.Parameters.AddWithValue("@sequenceName", sequenceName);
        db.ExecuteNonQuery(updCmd);
      });
      // Returns the value after the increment: a stored 4 becomes 5 in the table, and 5 is
      // returned.
      return sequenceNumber + 1;
    }

    public class DBSequenceNotExisting : Exception
    {
      public DBSequenceNotExisting(string message) : base(message)
      {
      }
    }
  }
}
