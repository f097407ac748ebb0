/*
 * Exception with no message, or with a message built by string.Format from a template and
 * arguments. It has a protected constructor for deserialization.
 */
using System;
using System.Runtime.Serialization;
using System.Security.AccessControl;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;

namespace PrivaVia.ErrorHandling
{
	[Serializable]
// ReSharper disable once InconsistentNaming
	public class SessionTimedOutException : ApplicationException
	{
		public SessionTimedOutException()
			: base()
		{
		}

		public SessionTimedOutException(string msg, params object[] p)
			: base(string.Format(msg, p))
		{
		}

		protected SessionTimedOutException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
