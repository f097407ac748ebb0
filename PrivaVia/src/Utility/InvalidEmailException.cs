/*
 * An ArgumentException for a bad e-mail address; the protected constructor rebuilds it during
 * deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace PrivaVia.Utility
{
	[Serializable]
	public class InvalidEmailException : ArgumentException
	{
		public InvalidEmailException(string message) : base(message)
		{
		}

		protected InvalidEmailException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
