/*
 * Exception that carries only a message and can be rebuilt by serialization.
 */
using System;
using System.Runtime.Serialization;

namespace PrivaVia.Caching
{
	[Serializable]
	public class CachedTypeMismatchException : Exception
	{
		public CachedTypeMismatchException(string message) : base(message)
		{
		}

		/// <summary>
		/// Deserialization constructor that restores the exception's state.
		/// </summary>
		protected CachedTypeMismatchException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
