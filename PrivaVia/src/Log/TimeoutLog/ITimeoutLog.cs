/*
 * An ILog that adds an Info entry for a query on an object type.
 */
using System.Diagnostics.CodeAnalysis;

namespace PrivaVia.Log.TimeoutLog
{
   public interface ITimeoutLog : ILog
   {
      void Info(string ObjectTypeName, string query, bool useLock, bool isListSearch);
   }
}
