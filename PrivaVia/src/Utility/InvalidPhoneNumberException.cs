/*
 * An ArgumentException subtype for an invalid phone number, with the protected constructor that
 * serialization needs to rebuild it.
 */
using System;
using System.Runtime.Serialization;

namespace PrivaVia.Utility
{
	[Serializable]
	public class InvalidPhoneNumberException : ArgumentException
	{
		public InvalidPhoneNumberException(string message) : base(message)
		{
		}

		protected InvalidPhoneNumberException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
