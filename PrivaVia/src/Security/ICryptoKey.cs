/*
 * Disposable holder that exposes the type of its key and the key as an untyped object.
 */
using System;

namespace PrivaVia.Security
{
	public interface ICryptoKey : IDisposable
	{
		CryptoKeyType Type { get; }

		object Key { get; }
	}
}
