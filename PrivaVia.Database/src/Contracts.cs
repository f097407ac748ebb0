/*
 * Declares shared contracts: a lock mode enum, a string-keyed context, a row read by column name,
 * disposable transactions with their provider, and a settable version number.
 */
using System;

namespace PrivaVia.Database
{
	public enum LockMode { None, Read, Write, Upgrade }

	public interface IDBHandlerContext
	{
		object this[string key] { get; set; }
		bool ContainsKey(string key);
	}

	public interface IDataRow
	{
		bool TryGetValue(string column, out object value);
		object this[string column] { get; }
	}

	public interface ITransaction : IDisposable
	{
		void Commit();
		void Rollback();
	}

	public interface ITransactionProvider
	{
		ITransaction BeginTransaction();
	}

	public interface IHaveVersionNumber
	{
		int Version { get; set; }
	}
}
