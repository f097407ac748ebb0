/*
 * Translates a raw exception into one of the application's SQL exception types, logging each
 * SqlException it examines. Reflection wrappers are unwrapped first, then the deadlock, timeout
 * and connection-failure checks run in that order. Null is returned when no conversion applies,
 * which includes an unrecognised SqlException and any non-SQL exception.
 */
using PrivaVia.ErrorHandling;
using PrivaVia.Log;
using PrivaVia.Utility;
using System;
using System.Data.SqlClient;
using System.Reflection;

namespace PrivaVia.Database
{
  public class DBHandlerExceptionConverter : IExceptionConverter
  {
    protected readonly ILog Logger;

    public DBHandlerExceptionConverter(ILog logger)
    {
      Logger = logger;
    }

    public virtual Exception ConvertException(Exception ex)
    {
      // An invoked method's failure arrives wrapped in TargetInvocationException, so recursing on
      // the inner exception classifies the real error.
      if (ex is TargetInvocationException && ex.InnerException != null) 
      { 
        return ConvertException(ex.InnerException); 
      }
      else if (ex is SqlException)
      {
        if (DBHandler.IsDeadlockException(ex))
        {
          Logger.Error("Deadlock detected", ex);
          return new SqlDeadlockException(DBHandler.DeadlockExceptionErrorMessageLocalized, ex);
        }
        else if (DBHandler.IsTimeoutExpiredException(ex))
        {
          Logger.Error("Database timeout detected", ex);
          return new SqlTimeoutException(DBHandler.TimeoutExceptionErrorMessageLocalized, ex);
        }
        else if (DBHandler.IsConnectionFailedException(ex))
        {
          Logger.Error($"Could not connect to database. Sql Error number = {((SqlException)ex).Number}", ex);
          return new SQLConnectionFailedException(DBHandler.ConnectionFailedErrorMessageLocalized, ex);
        }
        else
        {
          Logger.Error($"Unknown Sql Error. Number = {((SqlException)ex).Number}", ex);
        }
      }

      return null;
    }
  }
}
