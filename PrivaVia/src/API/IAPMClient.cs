/*
 * Declares an APM client that runs an async transaction by name and type, runs a synchronous span
 * with its statement and parameters, and records client commands.
 */
using System;
using System.Threading.Tasks;

namespace PrivaVia.API
{
   public interface IAPMClient
   {
      Task ExecuteAsyncTransaction(string name, string type, Func<Task> asyncExecuter);
      /// <summary>
      /// ExecuteSpan returns void, so the int that the executer produces is not handed back to the
      /// caller.
      /// </summary>
      void ExecuteSpan(string statement, string parameters, Func<int> executer);
      void AddClientTransaction(IAPMClientCommand command);
   }
}
