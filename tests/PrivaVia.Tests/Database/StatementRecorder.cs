using System.Collections.Generic;
using System.Threading.Tasks;
using PrivaVia.API;
using PrivaVia.Database;

namespace PrivaVia.Tests.Database
{
    /// <summary>
    /// The database's statement hook (DBHandler's APM client), which sees each query with its parameters before it runs:
    /// here it records them and runs nothing, so a query comes back without its table (no SQL Server here).
    /// </summary>
    internal sealed class StatementRecorder : IAPMClient, IDisposable
    {
        private readonly IAPMClient previous = DBHandler.APMClient;
        public readonly List<string> Statements = new List<string>();

        public StatementRecorder()
        {
            DBHandler.ConnectionStringSetting.OverrideWithValue("Data Source=localhost;Initial Catalog=F2");
            DBHandler.APMClient = this;
        }

        public void ExecuteSpan(string statement, string parameters, Func<int> executer) => Statements.Add(statement + "\n" + parameters);
        public Task ExecuteAsyncTransaction(string name, string type, Func<Task> asyncExecuter) => asyncExecuter();
        public void AddClientTransaction(IAPMClientCommand command) { }

        public void Dispose()
        {
            DBHandler.APMClient = previous;
            DBHandler.ConnectionStringSetting.OverrideWithValue(null);
        }
    }
}
