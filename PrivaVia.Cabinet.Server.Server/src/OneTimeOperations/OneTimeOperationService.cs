using PrivaVia.Database;
using PrivaVia.Database.Generic;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace PrivaVia.Cabinet.Server.Server.OneTimeOperations
{
	/// <summary>
	/// Guards operations so each transaction id runs to completion at most once, and purges old
	/// records.
	/// </summary>
	public class OneTimeOperationService
	{
		#region Data

		static private readonly ILog Logger = LogManager.GetLogger(typeof(OneTimeOperationService));

		#endregion

		#region Properties

		protected GenericHandler<OneTimeOperation> OneTimeOperationHandler { get; set; }

		#endregion

		#region Constructors

		public OneTimeOperationService()
			: this(new DBHandler())
		{
			// Do nothing.
		}

		public OneTimeOperationService(DBHandler db)
		{
			this.OneTimeOperationHandler = new GenericHandler<OneTimeOperation>(null, null, db);
		}

		#endregion

		#region Publics

		/// <summary>
		/// Creates a new unique transaction id.
		/// 
		/// You can use the same transaction id for multiple calls to
		/// methods that take a "transactionId"-parameter.
		/// </summary>
		public string NewTransactionId()
		{
			return Guid.NewGuid().ToString();
		}

		/// <summary>
		/// Attempts to acquire a lock for executing the operation associated with the transactionId.
		/// </summary>
		/// <param name="transactionId">The id of the transaction.</param>
		/// <param name="correlationId">The id of the operation the transactionId is associated with; null if "true" is return.</param>
		/// <returns>true = a lock was acquired, false = the operation is already completed or is currently being completed.</returns>
		public bool AcquireOperationLock(
			string transactionId,
			out string correlationId)
		{
			// Inserts nothing, but holds the key range locked until the caller's transaction ends,
			// so a second caller with the same id waits and then sees the committed row.
			var item = this.OneTimeOperationHandler.ReadFromRawSql("select * from [OneTimeOperation] with (updlock, holdlock) where [TransactionId] = @param1", new AnsiString(transactionId)).SingleOrDefault();

			correlationId = item?.CorrelationId;

			return item == null;
		}

		/// <summary>
		/// Mark the operation as completed.
		/// </summary>
		/// <param name="transactionId">The id of the transaction.</param>
		/// <param name="correlationId">The id of the operation the transactionId is associated with.</param>
		/// <param name="now">An optional timestamp that if passed will be used instead of DateTime.Now.</param>
		public void Commit(
			string transactionId,
			string correlationId,
			DateTime? now = null)
		{
			// Call this only after the operation has succeeded, in the transaction that acquired the
			// lock; without the row, AcquireOperationLock returns true again once that transaction ends.
			var otItem = new OneTimeOperation(transactionId, correlationId, now);

			this.OneTimeOperationHandler.Create(otItem);
		}

		/// <summary>
		/// Removes expired entries from the database.
		/// </summary>
		/// <param name="now">An optional timestamp that if passed will be used instead of DateTime.Now.</param>
		public void Cleanup(DateTime? now = null, TimeSpan? lifetime = null)
		{
			Logger.Debug("Starting OneTimeOperation cleanup.");

			// The ids are read in one unit of work and each one is deleted in its own, so a failed
			// delete does not stop the rest.
			var transactionIdList = this.RetrieveExpiredTransactionIds(now, lifetime);
			foreach (string transactionId in transactionIdList)
			{
				this.DeleteOneTimeOperation(transactionId);
			}
		}

		#endregion

		#region Privates

		private IEnumerable<string> RetrieveExpiredTransactionIds(DateTime? now = null, TimeSpan? lifetime = null)
		{
			Logger.Debug("Retrieving expired OneTimeOperations.");

			#region Figure out what timestamp to use.

			if (now == null)
				now = DateTime.Now;

			if (lifetime == null)
				lifetime = TimeSpan.FromDays(5);

			var commitTimestamp = now.Value.Subtract(lifetime.Value);

			#endregion

			var result = new List<string>();

			using (var db = new DBHandlerUnitOfWork())
			{
				try
				{
					var command = db.DB.NewCommand();
					command.CommandText = "select [TransactionId] from [OneTimeOperation] where [CommitDate] < @param1";
					command.Parameters.AddWithValue("@param1", commitTimestamp);

					using (var reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							result.Add(reader.GetString(0));
						}
					}
				}
				catch (Exception ex)
				{
					Logger.Warn("The retrieval of expired OneTimeOperations failed with the error: " + ex.Message);
				}

				// Complete runs even after a caught error, so the unit of work still ends
				// normally.
				db.Complete();
			}

			return result;
		}

		private void DeleteOneTimeOperation(string transactionId)
		{
			Logger.Debug($"Removing expired OneTimeOperation with TransactionId = '{transactionId}'");

			using (var db = new DBHandlerUnitOfWork())
			{
				try
				{
					var command = db.DB.NewCommand();
					command.CommandText = "delete from [OneTimeOperation] with (updlock, holdlock) where [TransactionId] = @param1 ";
					// The VarChar(255) type matches the AnsiString lookup in AcquireOperationLock.
					command.Parameters.Add("@param1", SqlDbType.VarChar, 255).Value = transactionId;
					command.ExecuteNonQuery();
				}
				catch (Exception ex)
				{
					Logger.Warn($"Removal of the expired OneTimeOperation with TransactionId = '{transactionId}' failed with the error: " + ex.Message);
				}

				db.Complete();
			}
		}

		#endregion
	}
}
