/*
 * Wraps SqlClient access so that many DBHandler instances can share one SqlConnection and
 * SqlTransaction, and runs queries and delegates inside transactions. The connection is chosen in
 * this order: a per-thread connection registered by StartThreadConnection, then the static global
 * connection when UseGlobalConnection is set, then a Hashtable in the IDBHandlerContext keyed by
 * connection string, and otherwise a new connection. UsePrivateConnection skips every shared slot,
 * and transactions are stored by the same rules. The context also holds the transaction start
 * ticks, a transaction-scoped cache that is cleared on commit and rollback, and a cached database
 * time. Commit and Rollback dereference Transaction, so a transaction must have been started
 * first.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using PrivaVia.API;
using PrivaVia.ErrorHandling;
using PrivaVia.Log;
using PrivaVia.Tasks;
using PrivaVia.Utility;

namespace PrivaVia.Database
{
	public class DBHandler
	{
		/// <summary>
		/// Accessor to the logger for the DBHandler class.
		/// </summary>
		private static ILog logger = LogManager.GetLogger(typeof(DBHandler));

		/// <summary>
		/// When true, every non-private handler in the process shares _myGlobalConnection and
		/// _myGlobalTransaction, across threads.
		/// </summary>
		private static bool useGlobalConnection = false;

		/// <summary>
		/// Stays null until set or first read; the getter then falls back to
		/// DefaultConnectionString.
		/// </summary>
		private string _connectionString = null;
		/// <summary>
		/// Cached on first resolution in myConnection, so later reads return the same object unless
		/// a thread connection or UseTransactionConnection takes over.
		/// </summary>
		private SqlConnection _myConnection = null;
		private static SqlConnection _myGlobalConnection = null;

		private SqlTransaction _myTransaction = null;
		private static SqlTransaction _myGlobalTransaction = null;

		/// <summary>
		/// Keyed by ManagedThreadId. CloseThreadConnection stores null under the key rather than
		/// removing it, and the getters treat a null value the same as a missing key.
		/// </summary>
		private static ConcurrentDictionary<int, SqlConnection> myThreadConnections = new ConcurrentDictionary<int, SqlConnection>();
		private static ConcurrentDictionary<int, SqlTransaction> myThreadTransactions = new ConcurrentDictionary<int, SqlTransaction>();

		/// <summary>
		/// Invoked by NewCommand and BuildCommand, and therefore by every query helper, after the
		/// connection and transaction are attached, so subscribers see each command fully bound.
		/// </summary>
		public EventHandler<EventArgs<SqlCommand>> CommandCreated;

		/// <summary>
		/// All three argument types carry the ClientConnectionId of the transaction's connection,
		/// not an id unique to the transaction, so two transactions on one connection report the
		/// same Guid.
		/// </summary>
		public class TransactionStartEventArgs : EventArgs
		{
			public Guid TransactionId { get; set; }

			/// <summary>
			/// Creates the event arguments.
			/// </summary>
			/// <param name="txId"></param>
			public TransactionStartEventArgs(Guid txId)
			{
				this.TransactionId = txId;
			}
		}

		public class TransactionCommitEventArgs : EventArgs
		{
			public Guid TransactionId { get; set; }

			/// <summary>
			/// Creates the event arguments.
			/// </summary>
			/// <param name="txId"></param>
			public TransactionCommitEventArgs(Guid txId)
			{
				this.TransactionId = txId;
			}
		}

		public class TransactionRollbackEventArgs : EventArgs
		{
			public Guid TransactionId { get; set; }

			/// <summary>
			/// Creates the event arguments.
			/// </summary>
			/// <param name="txId"></param>
			public TransactionRollbackEventArgs(Guid txId)
			{
				this.TransactionId = txId;
			}
		}

		/// <summary>
		/// Static, so subscribers hear about transactions from every handler instance, private ones
		/// included.
		/// </summary>
		public static event EventHandler<TransactionStartEventArgs> TransactionStarted;
		public static event EventHandler<TransactionCommitEventArgs> TransactionCommitted;
		public static event EventHandler<TransactionRollbackEventArgs> TransactionRolledback;

		/// <summary>
		/// Consulted in ExecuteAsyncInTransaction; a null result from ConvertException means the
		/// original exception is rethrown unchanged.
		/// </summary>
		public static IExceptionConverter ExceptionConverter { get; set; } = new DBHandlerExceptionConverter(logger);

		public static bool UseGlobalConnection
		{
			get
			{
				return useGlobalConnection;
			}
			set
			{
				useGlobalConnection = value;
			}
		}

		/// <summary>
		/// Tried first by GetContext; a factory that returns null falls through to the built-in
		/// contexts.
		/// </summary>
		public static Func<IDBHandlerContext> DBHandlerContextFactory { get; set; }
		public static IAPMClient APMClient { get; set; }

		/// <summary>
		/// Written into connection strings by AppendAppName, both for strings assigned to
		/// ConnectionString and for the app-setting default, but not for the hard-coded default.
		/// </summary>
		public static string ApplicationName { get; set; }
		/// <summary>
		/// Suppresses only the warning that ExecuteAsyncInTransaction logs before rolling back; the
		/// exception is still thrown.
		/// </summary>
		public static bool SkipLoggingOfExceptions = false;
		public static Base64EncodedAppSetting ConnectionStringSetting = new Base64EncodedAppSetting("connectionString");


		/// <summary>
		/// Setting null makes the next read fall back to the default again, because AppendAppName
		/// passes null through unchanged.
		/// </summary>
		public string ConnectionString
		{
			get
			{
				if (_connectionString == null)
				{
					_connectionString = DefaultConnectionString;
				}
				return _connectionString;
			}
			set
			{
				_connectionString = AppendAppName(value);
			}
		}

		/// <summary>
		/// Not cached, so the app settings are read again on every call. The override applies only
		/// when the setting is exactly "true". A null or empty result from either source throws
		/// InvalidOperationException.
		/// </summary>
		private static string DefaultConnectionString
		{
			get
			{
				string connectionString;
				if (ConfigurationManager.AppSettings["overrideDefaultConnectionString"] == "true")
				{
					HardCodedDefaultConnectionString hardCodedDefaultConnectionString = new HardCodedDefaultConnectionString();
					connectionString = hardCodedDefaultConnectionString.ConnectionString;
				}
				else
				{
					connectionString = AppendAppName(ConnectionStringSetting);
				}

				if (string.IsNullOrEmpty(connectionString)) throw new InvalidOperationException("No database connection string found.");
				return connectionString;
			}
		}

		public SqlConnection myConnection
		{
			get
			{
				// A thread connection is returned without being stored in _myConnection, so it
				// wins on every read, even when this handler had already cached another
				// connection.
				if(!UsePrivateConnection && myThreadConnection != null)
				{
					return myThreadConnection;
				}

				// Reapplied on every read, so the handler follows whichever connection the
				// currently stored transaction belongs to.
				if (UseTransactionConnection && Transaction != null) _myConnection = Transaction.Connection;

				if (_myConnection == null)
				{
					var c = GetContext();

					if (useGlobalConnection)
					{
						// The first non-private handler creates the global connection and
						// publishes it; private handlers get their own connection, which is never
						// published.
						if (_myGlobalConnection == null || UsePrivateConnection)
						{
							_myConnection = new SqlConnection(ConnectionString);
							if (!UsePrivateConnection) _myGlobalConnection = _myConnection;
						}
						else
							_myConnection = _myGlobalConnection;
					}
					else if (myThreadConnection != null && !UsePrivateConnection)
					{
						_myConnection = myThreadConnection;
					}
					else if (c != null && !UsePrivateConnection)
					{
						// Handlers in the same context with the same connection string share one
						// connection. For example, two DBHandler() instances both resolve to the
						// entry for the default string, while a handler with a different string
						// gets a separate entry.
						Hashtable currentSqlConnection = new Hashtable();
						if (c["SqlConnection"] == null)
							_myConnection = new SqlConnection(ConnectionString);
						else
						{
							currentSqlConnection = (Hashtable)c["SqlConnection"];
							if (currentSqlConnection.ContainsKey(ConnectionString))
								_myConnection = (SqlConnection)currentSqlConnection[ConnectionString];
							else
								_myConnection = new SqlConnection(ConnectionString);
						}

						// Written back on every path, so a newly created connection or a newly
						// created Hashtable is registered for the next handler.
						currentSqlConnection[ConnectionString] = _myConnection;
						c["SqlConnection"] = currentSqlConnection;

					}
					else
					{
						_myConnection = new SqlConnection(ConnectionString);
					}
				}

				return _myConnection;
			}
		}

		private static SqlConnection myThreadConnection
		{
			get
			{
				return myThreadConnections.ContainsKey(Thread.CurrentThread.ManagedThreadId) ? myThreadConnections[Thread.CurrentThread.ManagedThreadId] : null;
			}
			set
			{
				myThreadConnections[Thread.CurrentThread.ManagedThreadId] = value;
			}
		}
		protected static SqlTransaction myThreadTransaction
		{
			get
			{
				return myThreadTransactions.ContainsKey(Thread.CurrentThread.ManagedThreadId) ? myThreadTransactions[Thread.CurrentThread.ManagedThreadId] : null;
			}
			set
			{
				myThreadTransactions[Thread.CurrentThread.ManagedThreadId] = value;
			}
		}

		/// <summary>
		/// Creates the connection but does not open it, and always uses DefaultConnectionString
		/// rather than any instance's ConnectionString. From then on, non-private handlers on this
		/// thread use it ahead of the global and context connections.
		/// </summary>
		public static void StartThreadConnection()
		{
			if (myThreadConnection == null)
				myThreadConnection = new SqlConnection(DefaultConnectionString);
		}

		/// <summary>
		/// The string is parsed with SqlConnectionStringBuilder, and any existing Application Name
		/// is overwritten. The input is returned unchanged when either the string or
		/// ApplicationName is null or empty.
		/// </summary>
		private static string AppendAppName(string connectionString)
		{
			if (!string.IsNullOrEmpty(connectionString) && !string.IsNullOrEmpty(ApplicationName))
			{
				var builder = new SqlConnectionStringBuilder(connectionString);
				builder.ApplicationName = ApplicationName;
				return builder.ConnectionString;
			}
			return connectionString;
		}

		/// <summary>
		/// Closes the connection only if it is open, then empties this thread's slot. The thread's
		/// transaction slot is not changed.
		/// </summary>
		public static void CloseThreadConnection()
		{
			if (myThreadConnection != null)
			{
				if (myThreadConnection.State == ConnectionState.Open)
					myThreadConnection.Close();
				myThreadConnection = null;
			}
		}

		/// <summary>
		/// The storage slot is picked in the same priority as the connection: the thread slot, then
		/// the global static, then the context key "SqlTransaction", then the instance field. A
		/// private handler always reads and writes _myTransaction.
		/// </summary>
		public virtual SqlTransaction Transaction
		{
			get
			{
				SqlTransaction tran;

				if (myThreadConnection != null && !UsePrivateConnection)
				{
					tran = myThreadTransaction;
				}
				else if (useGlobalConnection && !UsePrivateConnection)
				{
					tran = _myGlobalTransaction;
				}
				else
				{
					var c = GetContext();

					if (c == null || UsePrivateConnection)
					{
						tran = _myTransaction;
					}
					else
					{
						tran = (SqlTransaction)c["SqlTransaction"];
					}
				}

				return tran;
			}
			set
			{

				if (myThreadConnection != null && !UsePrivateConnection)
				{
					myThreadTransaction = value;
				}
				else if (useGlobalConnection && !UsePrivateConnection)
				{
					// The instance field is also set, so this handler keeps the transaction even
					// if global mode is switched off later.
					_myGlobalTransaction = value;
					_myTransaction = value;
				}
				else
				{
					var c = GetContext();

					if (c == null || UsePrivateConnection)
					{
						_myTransaction = value;
					}
					else
					{
						// Changing the context transaction drops any items cached for the previous
						// one.
						c["SqlTransaction"] = value;
						ClearTransactionCache();
					}
				}
			}
		}

		/// <summary>
		/// Should be set before myConnection is first read, because a cached _myConnection is not
		/// replaced when this changes.
		/// </summary>
		public bool UsePrivateConnection = false;
		public bool UseTransactionConnection = false;

		public DBHandler() { }
		public DBHandler(bool usePrivateConnection)
		{
			UsePrivateConnection = usePrivateConnection;
		}

		/// <summary>
		/// The connection string is assigned before UsePrivateConnection, but both are set before
		/// myConnection is read. initiallyOpen therefore opens the resolved connection, which may
		/// be a shared one.
		/// </summary>
		public DBHandler(string strConnectionString, bool initiallyOpen = false, bool usePrivateConnection = false)
		{
			ConnectionString = strConnectionString;
			UsePrivateConnection = usePrivateConnection;
			if (initiallyOpen) myConnection.Open();
		}

		public SqlCommand NewCommand()
		{
			var cmd = new SqlCommand();
			cmd.Connection = myConnection;
			cmd.Transaction = Transaction;
			CommandCreated?.Invoke(this, new EventArgs<SqlCommand>(cmd));
			return cmd;
		}
		public SqlCommand BuildCommand(string sql)
		{
			var command = new SqlCommand(sql, myConnection);
			command.Transaction = Transaction;
			CommandCreated?.Invoke(this, new EventArgs<SqlCommand>(command));
			return command;
		}

		public SqlCommand BuildMacroCommand(string sql)
		{
			// The macro will be replaced with a string.

			// Replace HasAccess with AccessJoinFunc.
			string pattern = @"HasAccess\s*\(\s*([^,)]*)\s*,\s*([^,)]*)\s*\)";
			string replacement =
			@"EXISTS (SELECT * 
              FROM AccessJoinFunc2(@userId,$2,@isLoggedIn) 
              WHERE accessGroupId = $1)";
			sql = Regex.Replace(sql, pattern, replacement);

			// Replace IsAdministrator with UserDetails.
			pattern = @"IsAdministrator\s*\(\s*\)";
			replacement = @"(SELECT COUNT(*) FROM UserDetails WHERE userId = @userId AND userIsAdministrator != 0) > 0";
			sql = Regex.Replace(sql, pattern, replacement);

			logger.Debug("SQL Macro\r\n" + sql);
			return BuildCommand(sql);
		}

		/// <summary>
		/// The bulk copy joins the current transaction when there is one; otherwise Transaction is
		/// null and it runs without one.
		/// </summary>
		public SqlBulkCopy NewBulkCopy()
		{
			return NewBulkCopy(SqlBulkCopyOptions.Default);
		}

		public SqlBulkCopy NewBulkCopy(SqlBulkCopyOptions options)
		{
			return new SqlBulkCopy(myConnection, options, Transaction);
		}

		public bool HasTransaction()
		{
			return Transaction != null;
		}

		public void Open()
		{
			if (myConnection.State == ConnectionState.Closed)
				myConnection.Open();
		}

		/// <summary>
		/// Any outstanding transaction is rolled back first, so Close after Commit only closes. On
		/// a shared connection this closes it for every handler using it.
		/// </summary>
		public void Close()
		{
			if (Transaction != null)
				Rollback(); //close connection, and rollback any tran.

				if (myConnection.State != ConnectionState.Closed)
				myConnection.Close();
		}

		/// <summary>
		/// Clears the static reference so that the next global-mode handler creates a new
		/// connection; this instance still holds the closed one.
		/// </summary>
		public void CloseGlobalConnection()
		{
			Close();
			_myGlobalConnection = null;
		}

		public DataSet SqlQuery(string SQLString, params object[] parameters)
		{
			var command = BuildCommand(SQLString);
			Utility.AddSQLParametersVar(command, parameters);
			return SqlQuery(command);
		}
		public DataSet SqlQuery(SqlCommand cmd)
		{
			SqlDataAdapter adapter = new SqlDataAdapter();
			adapter.SelectCommand = cmd;
			return SqlQuery(adapter);
		}
		public DataSet SqlQuery(SqlCommand cmd, string DataSetId)
		{
			SqlDataAdapter adapter = new SqlDataAdapter();
			adapter.SelectCommand = cmd;
			return SqlQuery(adapter, DataSetId);
		}
		string mkParamString(SqlCommand cmd)
		{
			string pstr = "";

			for (int i = 0; i < cmd.Parameters.Count; i++)
			{
				if (pstr.Length > 0)
					pstr += "; ";
				var p = cmd.Parameters[i];

				pstr += string.Format("{0} : {1} = {2}", p.ParameterName, p.DbType, p.Value);
			}

			return pstr;
		}

		/// <summary>
		/// SqlDataAdapter.Fill opens a closed connection and closes it again afterwards, so the
		/// query works with or without a prior Open. A SqlException is logged at debug level and
		/// rethrown with its stack intact.
		/// </summary>
		public DataSet SqlQuery(SqlDataAdapter adapter, string DataSetId)
		{
			DataSet ds = new DataSet();

			if (APMClient != null)
			{
				// The span's return value is the row count of the first table, or 0 when the
				// statement returns no result set.
				APMClient.ExecuteSpan(adapter.SelectCommand.CommandText, mkParamString(adapter.SelectCommand), () =>
				{
					try
					{
						adapter.Fill(ds, DataSetId);
					}
					catch (SqlException ex)
					{
						logger.Debug($"SqlException thrown on adapter.Fill with sql: {adapter.SelectCommand.CommandText}", ex);
						throw;
					}

					return ds.Tables.Count == 0 ? 0 : ds.Tables[0].Rows.Count;
				});
			}
			else
			{
				try
				{
					adapter.Fill(ds, DataSetId);
				}
				catch (SqlException ex)
				{
					logger.Debug($"SqlException thrown on adapter.Fill with sql: {adapter.SelectCommand.CommandText}", ex);
					throw;
				}
			}
			return ds;
		}

		/// <summary>
		/// Results land in a table named "Document" unless an overload with an explicit name is
		/// used.
		/// </summary>
		public DataSet SqlQuery(SqlDataAdapter adapter)
		{
			return SqlQuery(adapter, "Document");

		}

		public SqlTransaction StartTransaction()
		{
			return StartTransaction(GetCurrentIsolationLevel());
		}

		/// <summary>
		/// The transaction is stored through the Transaction setter, which picks the shared or
		/// private slot. The return value is read back through the getter. The start time uses
		/// local DateTime.Now ticks.
		/// </summary>
		public SqlTransaction StartTransaction(IsolationLevel iso)
		{
			Open();
			SqlTransaction transaction;
			Transaction = transaction = myConnection.BeginTransaction(iso);

			// Set start time.
			var c = GetContext(false);
			if (c != null)
				c["TransactionStartTicks"] = DateTime.Now.Ticks;

			TransactionStarted?.Invoke(this, new TransactionStartEventArgs(transaction.Connection.ClientConnectionId));

			return Transaction;
		}

		/// <summary>
		/// Returns null when there is no context, when no transaction has started in it, or after
		/// Commit or Rollback has cleared the value.
		/// </summary>
		public static long? GetTransactionStartTicks()
		{
			var c = GetContext(false);
			if (c == null) return null;
			if (!c.ContainsKey("TransactionStartTicks")) return null;
			return c["TransactionStartTicks"] as long?;
		}

		private void ClearTransactionStartTicks()
		{
			var c = GetContext(false);
			if (c == null) return;

			c["TransactionStartTicks"] = null;
		}

		public SqlTransaction StartTransactionWithCurrentIsolationLevel()
		{
			return StartTransaction(GetCurrentIsolationLevel());
		}

		/// <summary>
		/// The connection id is captured before Commit because a completed SqlTransaction no longer
		/// reports its Connection. A private handler leaves the context's start ticks and cache
		/// alone, so an independent commit does not disturb the shared transaction's state.
		/// </summary>
		public void Commit()
		{
			var transactionId = this.Transaction.Connection.ClientConnectionId;
			Transaction.Commit();
			Transaction.Dispose();
			if (useGlobalConnection && !UsePrivateConnection && myThreadConnection == null) _myGlobalTransaction = null;
			Transaction = null;
			if (!UsePrivateConnection)
			{
				ClearTransactionStartTicks();
				ClearTransactionCache();
			}

			if (TransactionCommitted != null)
				TransactionCommitted.Invoke(this, new TransactionCommitEventArgs(transactionId));
		}

		/// <summary>
		/// The null-conditional is used because the transaction may already be completed, which
		/// leaves Connection null. A failed rollback is only logged. The finally block always
		/// disposes and clears the transaction, and unlike Commit it does so even for private
		/// handlers. Exceptions from event handlers are logged and rethrown.
		/// </summary>
		public void Rollback()
		{
			var transactionId = this.Transaction.Connection?.ClientConnectionId;

			try
			{
				try
				{
					Transaction.Rollback();
				}
				catch (Exception ex)
				{
					logger.Warn("Rollback failed", ex);
				}
			}
			finally
			{
				Transaction.Dispose();
				if (useGlobalConnection && !UsePrivateConnection && myThreadConnection == null) _myGlobalTransaction = null;
				Transaction = null;
				ClearTransactionStartTicks();
				ClearTransactionCache();

				if (transactionId != null)
				{
					try
					{
						if (TransactionRolledback != null)
							TransactionRolledback.Invoke(this, new TransactionRollbackEventArgs(transactionId.Value));
					}
					catch (Exception ex)
					{
						logger.Error("Failed to invoke rollback event handlers", ex);
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Does nothing without a transaction. The name is cast to varbinary(128) and stored as the
		/// session's CONTEXT_INFO, where other statements on that connection can read it.
		/// ExecuteAsyncInTransaction passes "" to reset it.
		/// </summary>
		public void SetSessionContextInfo(string transactionName)
		{
			if (HasTransaction())
			{
				var cmd = NewCommand();

				cmd.CommandText = $@"
DECLARE @BinVar varbinary(128);  
SET @BinVar = CAST(@TransactionName AS varbinary(128) );  
SET CONTEXT_INFO @BinVar;";

				cmd.Parameters.Add("@TransactionName", SqlDbType.VarChar).Value = transactionName;

				cmd.ExecuteNonQuery();
			}
		}

		public delegate void TransactionExecuter();
		public delegate T TransactionExecuter<T>();

		/// <summary>
		/// The overloads chain down to ExecuteAsyncInTransaction with these defaults: commit on
		/// success, a transaction is used, and the isolation level comes from configuration.
		/// </summary>
		public void ExecuteInTransaction(TransactionExecuter e, string transactionName = null, string transactionType = null)
		{

			ExecuteInTransaction(e, false, transactionName, transactionType);
		}

		/// <summary>
		/// The result is captured in the closure; if the delegate throws, the exception propagates
		/// and no value is returned.
		/// </summary>
		public T ExecuteInTransaction<T>(TransactionExecuter<T> e, string transactionName = null, string transactionType = null)
		{
			var t = default(T);

			ExecuteInTransaction(() =>
			{
				t = e();
			}, transactionName, transactionType);

			return t;
		}

		/// <summary>
		/// Opens no database transaction; it only wraps the delegate in an APM transaction and
		/// blocks until that finishes.
		/// </summary>
		public void ExecuteInAPMTransaction(TransactionExecuter e, string transactionName = null, string transactionType = null)
		{
			if (APMClient != null)
			{
				Func<Task> action = () =>
				{

					e();

					return Task.CompletedTask;
				};

				APMClient.ExecuteAsyncTransaction(transactionName, transactionType, action).GetAwaiter().GetResult();
			}
			else
				e();
		}

		/// <summary>
		/// The setting "1" selects Snapshot; a missing setting or any other value selects
		/// ReadCommitted.
		/// </summary>
		public IsolationLevel GetCurrentIsolationLevel()
		{
			if (ConfigurationManager.AppSettings["DBHandlerUseSnapshot"] != null && ConfigurationManager.AppSettings["DBHandlerUseSnapshot"] == "1")
				return IsolationLevel.Snapshot;
			else
				return IsolationLevel.ReadCommitted;
		}

		public void ExecuteInTransaction(TransactionExecuter e, bool rollbackOnSuccess, string transactionName = null, string transactionType = null)
		{
			ExecuteInTransaction(e, rollbackOnSuccess, GetCurrentIsolationLevel(), transactionName, transactionType);
		}

		public void ExecuteInTransaction(TransactionExecuter e, bool rollbackOnSuccess, IsolationLevel iso, string transactionName = null, string transactionType = null)
		{
			ExecuteInTransaction(e, rollbackOnSuccess, true, iso, transactionName, transactionType);
		}

		public void ExecuteInTransaction(TransactionExecuter e, bool rollbackOnSuccess, bool useTransaction, string transactionName = null, string transactionType = null)
		{
			ExecuteInTransaction(e, rollbackOnSuccess, useTransaction, GetCurrentIsolationLevel(), transactionName, transactionType);
		}

		/// <summary>
		/// Because the wrapper returns an already completed task, blocking on the async method here
		/// completes synchronously.
		/// </summary>
		public void ExecuteInTransaction(TransactionExecuter e, bool rollbackOnSuccess, bool useTransaction, IsolationLevel iso, string transactionName = null, string transactionType = null)
		{
			Func<Task> wrapper = () =>
			{
				e();

				return Task.CompletedTask;
			};

			ExecuteAsyncInTransaction(wrapper, rollbackOnSuccess, useTransaction, iso, transactionName, transactionType).GetAwaiter().GetResult();
		}

		public async Task ExecuteAsyncInTransaction(Func<Task> asyncExecutor, bool rollbackOnSuccess, bool useTransaction, IsolationLevel iso, string transactionName = null, string transactionType = null)
		{
			// With useTransaction false, the executor runs against whatever connection and
			// transaction the handler already resolves, and nothing is committed, rolled back or
			// closed.
			if (!useTransaction)
			{
				await asyncExecutor();
			}
			else
			{
				try
				{
					StartTransaction(iso);
				}
				catch (SqlException ex)
				{
					// Without a converter, a failure while starting the transaction is thrown as it
					// is, so the executor never runs without its transaction.
					if (ExceptionConverter != null)
					{
						var convertedException = ExceptionConverter.ConvertException(ex);
						if (convertedException == null) throw;
						throw convertedException;
					}
					throw;
				}

				// One try block covers the context info, the executor, the commit and the close,
				// so a failure in any of them triggers the rollback path.
				try
				{
					if (!string.IsNullOrEmpty(transactionName))
						SetSessionContextInfo(transactionName);

					if (APMClient != null)
					{
						await APMClient.ExecuteAsyncTransaction(transactionName, transactionType, asyncExecutor);
					}
					else
					{
						await asyncExecutor();
					}

					if (!string.IsNullOrEmpty(transactionName))
						SetSessionContextInfo("");
					// With rollbackOnSuccess, all changes are discarded even when the executor
					// succeeds.
					if (rollbackOnSuccess)
						Rollback();
					else
						Commit();
					// Closes the connection after the commit, which also affects any handler
					// sharing it.
					Close();
				}
				catch (Exception ex)
				{
					if (!SkipLoggingOfExceptions)
						logger.Warn(ex);
					// Rollback and Close failures are only logged, so the executor's exception is
					// the one that reaches the caller.
					try
					{
						Rollback();
					}
					catch (Exception txEx)
					{
						logger.Warn(txEx);
					}
					try
					{
						Close();
					}
					catch (Exception closeEx)
					{
						logger.Warn(closeEx);
					}

					// A registered converter takes precedence, so the deadlock mapping below
					// applies only when ExceptionConverter is null.
					if (ExceptionConverter != null)
					{
						var convertedException = ExceptionConverter.ConvertException(ex);
						if (convertedException == null) throw;
						throw convertedException;
					}

					if (ex is SqlException)
					{
						SqlException sqlex = ex as SqlException;
						// Deadlocks are rethrown as SqlDeadlockException with the localized
						// message and the original as inner exception; other SqlExceptions are
						// rethrown unchanged.
						if (IsDeadlockException(ex))
						{
							logger.Debug("Deadlock detected", ex);
							throw new ErrorHandling.SqlDeadlockException(DeadlockExceptionErrorMessageLocalized, ex);
						}
						else
							throw;
					}

					throw;
				}
			}
		}

		/// <summary>
		/// Rebinds a command built earlier, for example before StartTransaction, to the handler's
		/// current transaction and connection.
		/// </summary>
		public void EnsureCommandState(SqlCommand cmd)
		{
			cmd.Transaction = Transaction;
			cmd.Connection = myConnection;
		}

		private void ClearTransactionCache()
		{
			var c = GetContext(false);
			if (c == null) return;

			c["DBHandler.TransactionCache"] = null;
		}

		public static bool TransactionCacheContainsKey(string key)
		{
			var c = GetContext(false);
			if (c == null)
				return false;

			var cache = c["DBHandler.TransactionCache"] as Hashtable;
			return cache != null && cache.ContainsKey(key);
		}

		public static void RemoveTransactionCacheItem(string key)
		{
			var c = GetContext(false);
			if (c == null) return;

			var cache = c["DBHandler.TransactionCache"] as Hashtable;
			if (cache != null && cache.ContainsKey(key))
				cache.Remove(key);
		}

		/// <summary>
		/// Callers receive a clone, while the original stays cached until commit, rollback or a
		/// change of the context transaction. Without a context, the factory runs on every call and
		/// nothing is cached. A null item comes back as null.
		/// </summary>
		public static TItem GetOrAddTransactionCacheItem<TItem>(string key, Func<TItem> factory)
			where TItem : ICloneable
		{
			var c = GetContext();

			if (c == null)
				return factory();

			var cache = c["DBHandler.TransactionCache"] as Hashtable;
			if (cache != null && cache.ContainsKey(key))
			{
				var item = (TItem)cache[key];
				return (TItem)item?.Clone();
			}

			var n = factory();
			// The cache is read again after the factory runs, because the factory may itself have
			// created or cleared the Hashtable.
			var cache2 = c["DBHandler.TransactionCache"] as Hashtable;
			if (cache2 != null)
				cache2[key] = n;
			else
				c["DBHandler.TransactionCache"] = new Hashtable() { { key, n } };
			return (TItem)n?.Clone();
		}

		/// <summary>
		/// The first read in a context queries the server, and later reads return that same instant
		/// until ClearNow. For example, two reads a second apart in one context return identical
		/// values.
		/// </summary>
		public DateTime Now
		{
			get
			{
				var c = GetContext();

				// Get from context if any.
				if (c != null)
				{
					if (c["DBHandler.Now"] is DateTime)
						return (DateTime)c["DBHandler.Now"];
				}

				var now = GetDatabaseTime();

				// Write to context if any.
				if (c != null)
				{
					c["DBHandler.Now"] = now;
				}

				return now;
			}
		}

		/// <summary>
		/// Returns the server's GETDATE() value. The command joins the current transaction, and the
		/// connection is opened only if it is closed.
		/// </summary>
		public DateTime GetDatabaseTime()
		{
			var cmd = BuildCommand("SELECT GETDATE()");
			Open();

			return (DateTime)cmd.ExecuteScalar();
		}

		public void ClearNow()
		{
			var c = GetContext();
			if (c != null) c["DBHandler.Now"] = null;
		}

		/// <summary>
		/// Returns the rows-affected count from SqlCommand. When an APM client is set, Open happens
		/// inside the span, so connecting time is counted in it.
		/// </summary>
		public int ExecuteNonQuery(SqlCommand cmd)
		{

			int res = -1;

			if (APMClient != null)
			{
				APMClient.ExecuteSpan(cmd.CommandText, mkParamString(cmd), () =>
				{
					Open();
					res = cmd.ExecuteNonQuery();
					return res;
				});
			}
			else
			{
				Open();
				res = cmd.ExecuteNonQuery();
			}

			return res;
		}
		public virtual void ExecuteNonQuery(string sql, params object[] parameters)
		{

			var command = BuildCommand(sql);
			Utility.AddSQLParametersVar(command, parameters);
			ExecuteNonQuery(command);
		}

		/// <summary>
		/// The boxed result must be exactly T, and no numeric conversion is made. For example,
		/// SELECT COUNT(*) yields an int, so T = long throws InvalidOperationException, whereas
		/// NULL or no rows yields null.
		/// </summary>
		public virtual T? ExecuteScalarWithTypeCheck<T>(string sql, params object[] parameters)
			where T : struct
		{
			var res = ExecuteScalar(sql, parameters);

			if (res == null || res is DBNull) return null;

			if (res is T) return new T?((T)res);

			throw new InvalidOperationException($"Could convert scalar result from {res.GetType()} to {typeof(T)}");
		}

		public virtual object ExecuteScalar(string sql, params object[] parameters)
		{
			var command = BuildCommand(sql);
			Utility.AddSQLParametersVar(command, parameters);
			return ExecuteScalar(command);
		}

		public object ExecuteScalar(SqlCommand cmd)
		{
			object res = null;

			if (APMClient != null)
			{
				// The span reports a fixed count of 1, since a scalar query yields a single value.
				APMClient.ExecuteSpan(cmd.CommandText, mkParamString(cmd), () =>
				{
					Open();

					res = cmd.ExecuteScalar();

					return 1;
				});
			}
			else
			{
				Open();
				res = cmd.ExecuteScalar();
			}

			return res;
		}

		/// <summary>
		/// The caller owns the returned reader and must dispose it; the connection is left open.
		/// </summary>
		public SqlDataReader ExecuteReader(SqlCommand cmd)
		{
			Open();
			return cmd.ExecuteReader();
		}

		/// <summary>
		/// In global mode the handler is not private, so e runs on the shared global connection and
		/// any transaction already stored there, with no commit or rollback here. Otherwise a
		/// private handler gets its own connection and transaction, commits on success, rolls back
		/// on failure and always closes.
		/// </summary>
		public static void ExecuteInSeperateTransaction(Action<DBHandler> e)
		{
			var db = new DBHandler(!UseGlobalConnection);

			// Get a transaction, and continue.
			if (UseGlobalConnection)
			{
				e(db);
			}
			else
			{
				db.StartTransactionWithCurrentIsolationLevel();

				try
				{
					e(db);

					// If all is ok, then write to the DB.
					db.Commit();
				}
				catch (Exception)
				{
					db.Rollback();
					throw;
				}
				finally
				{
					db.Close();
				}
			}
		}

		/// <summary>
		/// Connections are closed but left in the context's Hashtable, so later handlers in the
		/// same context reuse and reopen them. The context transaction is not rolled back.
		/// </summary>
		public static void CloseContextConnections()
		{
			var c = GetContext(false);

			if (c != null)
			{
				if (c["SqlConnection"] != null)
				{
					var currentSqlConnection = (Hashtable)c["SqlConnection"];
					foreach (SqlConnection t in currentSqlConnection.Values)
					{
						if (t.State == ConnectionState.Open)
							t.Close();
					}
				}
			}
		}

		/// <summary>
		/// Determines whether the exception signals a deadlock.
		/// </summary>
		/// <param name="ex"></param>
		/// <returns></returns>
		public static bool IsDeadlockException(Exception ex)
		{

			// Checks the listed SqlException numbers, the SqlDeadlockException type, and the inner
			// exception of a UIApplicationException, recursively. Null and any other wrapper type
			// return false.
			if (ex is SqlException)
			{

				SqlException sqlex = (SqlException)ex;
				switch (sqlex.Number)
				{
					case 1205:
					case 3960:
					case 3961:
						return true;
				}
			}
			else if (ex is SqlDeadlockException)
			{
				return true;
			}
			else if (ex is UIApplicationException)
			{
				return IsDeadlockException(((UIApplicationException)ex).InnerException);
			}

			return false;
		}

		public static bool IsXmlException(Exception ex)
		{
			// Matches SqlException numbers against the listed values and ranges; any other
			// exception type returns false.
			if (ex is SqlException)
			{
				SqlException sqlex = (SqlException)ex;
				if (
					sqlex.Number == 6603
					|| sqlex.Number == 6604
					|| (sqlex.Number >= 9400 && sqlex.Number <= 9403)
					|| (sqlex.Number >= 9410 && sqlex.Number <= 9467)
					|| (sqlex.Number >= 9338 && sqlex.Number <= 9480)
					|| sqlex.Number == 9480
				)
					return true;
			}

			return false;
		}

		public static string DeadlockExceptionErrorMessageLocalized => FileLocalizer.Default.Localize("The operation could not be completed, because a shared resource has been locked by another user. Please try again.");

		public static string TimeoutExceptionErrorMessageLocalized => FileLocalizer.Default.Localize("The operation could not be completed, because the operation timed out. Please try again.");

		public static string ConnectionFailedErrorMessageLocalized => FileLocalizer.Default.Localize("The operation could not be completed, because the server was unable to establish a connection to the database. Please try again. Contact the system administrator if the problem persists.");

		public static bool IsViolationOfAnyDuplicateConstraint(Exception ex, bool checkInner = true)
		{
			// With checkInner set, the inner-exception chain is walked down to the first
			// SqlException. With checkInner false, only ex itself is tested.
			var sqlex = ex as SqlException;
			if (checkInner && sqlex == null && ex.InnerException != null)
				return IsViolationOfAnyDuplicateConstraint(ex.InnerException, true);

			if (sqlex != null)
			{
				return sqlex.Number == 2627 || sqlex.Number == 2601;
			}

			return false;
		}

		[Obsolete("Use IsViolationOfAnyDuplicateConstraint instead")]
		public static bool IsViolationOfPrimaryKeyConstraint(Exception ex)
		{
			var sqlex = ex as SqlException;
			if (sqlex != null)
			{
				return sqlex.Number == 2627;
			}

			return false;
		}

		public static bool IsTimeoutExpiredException(Exception ex)
		{
			// True for SqlTimeoutException or for a SqlException whose number is listed;
			// everything else is false, and inner exceptions are not examined.
			if (ex is SqlTimeoutException)
				return true;

			var sqlex = ex as SqlException;
			if (sqlex != null)
			{
				switch (sqlex.Number)
				{
					case -2:
					case 30053:
						return true;
					default:
						return false;
				}
			}
			return false;
		}

		public static bool IsConnectionFailedException(Exception ex)
		{
			// Only SqlException numbers in the listed set count; no inner exceptions are examined.
			var sqlex = ex as SqlException;
			if (sqlex != null)
			{
				switch (sqlex.Number)
				{
					case -1: // A connection was successfully established with the server, but then an error occurred during the login process. (provider: SSL Provider, error: 0 - Der zugrunde liegende Verbindungsschließung wurde unerwartet geschlossen.)
					case 2: // A connection was successfully established with the server, but then an error occurred during the login process. (provider: Named Pipes Provider, error: 40 - Could not open a connection to SQL Server)
					case 53: // on sql dev server
						   // errors during connection initialization
					case 1060:
					case 1061:
						// db unavailabe, e.g. service not started
					case 4060:
						// connection within login timeout but executing query inside timeout expired
					case 9754: // ALTER DATABASE or DROP DATABASE must be the first Transact-SQL statement in a query batch. Run the statement again without it
					case 11001: // no such host
						// errors during azure initial database connection
					case 17187:
					case 17188:
					case 17189:
					case 17197:
					case 17198:
					case 17803:
					case 17806:
					case 17809:
					case 17829:
					case 17889:
					case 18312:
						return true;
				}
			}
			return false;
		}

		public static IDBHandlerContext GetContext(bool useAsyncContextIfNoFactoryRegistered = false)
		{
			if (DBHandlerContextFactory != null)
			{
				var c = DBHandlerContextFactory();
				if (c != null)
					return c;
			}

			// Without a factory result, a new context object is created on each call, choosing
			// DBHandlerAsyncContext when asked for one or when TaskUtils.IsSynchronousContext is
			// true.
			if (useAsyncContextIfNoFactoryRegistered || TaskUtils.IsSynchronousContext)
				return new DBHandlerAsyncContext();
			else
				return new DBHandlerThreadStaticContext();


		}

		public static String DropTempTableIfExistsSQL(String tempTableName)
		{
			// The name is inserted directly into the SQL text. For example, "#tmp" yields "IF
			// OBJECT_ID('tempdb..#tmp') IS NOT NULL drop table #tmp".
			String SQL = String.Format(@"
IF OBJECT_ID('tempdb..{0}') IS NOT NULL
  drop table {0}
", tempTableName);
			return SQL;
		}

		public string debugSqlParams(SqlCommand cmd)
		{
			string debug = "";
			foreach (var param in cmd.Parameters)
			{
				var sqlDbType = ((SqlParameter)param).SqlDbType.ToString();
				string value = "";
				if (((SqlParameter)param).SqlValue is SqlBoolean)
				{
					value = string.Format("{0}", ((SqlBoolean)((SqlParameter)param).SqlValue).Value ? 1 : 0);
				}
				else if (((SqlParameter)param).SqlValue is SqlDateTime)
				{
					value = string.Format("'{0:yyyy-MM-dd HH:mm:ss.fff}'", ((SqlDateTime)((SqlParameter)param).SqlValue).Value);
				}
				else if (((SqlParameter)param).SqlValue is SqlString)
				{
					if (sqlDbType == "VarChar")
						sqlDbType += "(255)";
					var isNull = ((SqlParameter)param).SqlValue == System.DBNull.Value || ((SqlString)((SqlParameter)param).SqlValue).IsNull;
					if (isNull)
						value = "NULL";
					else
						value = string.Format("'{0}'", ((SqlString)((SqlParameter)param).SqlValue).Value);
				}
				else
				{
					value = ((SqlParameter)param).SqlValue.ToString();
				}

				debug += "\r\nDECLARE " + ((SqlParameter)param).ParameterName + " AS " + sqlDbType + "; SET " + ((SqlParameter)param).ParameterName + "=" + value + ";";
			}

			debug += "\r\n" + cmd.CommandText;

			return debug;
		}

	}
}
