/*
 * Row type for the OneTimeOperation table, keyed by a transaction id the caller supplies rather
 * than one the database generates; the full constructor fills all three columns, while the
 * parameterless one leaves them unset.
 */
using PrivaVia.Database.Generic;
using CuttingEdge.Conditions;
using System;

namespace PrivaVia.Cabinet.Server.Server.OneTimeOperations
{
	/// <summary>
	/// Represents a persisted OneTimeOperation.
	/// </summary>
	[Relation("OneTimeOperation")]
	public class OneTimeOperation
	{
		[Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = false)]
		/// <summary>Gets the TransactionId.</summary>
		public string TransactionId { get; protected set; }

		/// <summary>Gets the CommitDate.</summary>
		public DateTime? CommitDate { get; protected set; }
		
		/// <summary>Gets the CorrelationId.</summary>
		public string CorrelationId { get; protected set; }
		
		public OneTimeOperation() { }

		public OneTimeOperation(
			string transactionId,
			string correlationId,
			DateTime? now = null)
		{
			// A null or empty id throws before any property is set.
			Condition.Requires(transactionId, "transactionId").IsNotNullOrEmpty();

			this.TransactionId = transactionId;
			this.CorrelationId = correlationId;

			// Without a timestamp, local time is stored.
			this.CommitDate = now ?? DateTime.Now;
		}
	}
}
