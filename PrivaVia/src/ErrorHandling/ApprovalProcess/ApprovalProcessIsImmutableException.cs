/*
 * Exception carrying a caller-supplied message. Its protected constructor rebuilds it from
 * serialized data, so it can cross serialization boundaries.
 */
using System;
using System.Runtime.Serialization;

namespace PrivaVia.ErrorHandling.ApprovalProcess
{
	[Serializable]
	public class ApprovalProcessIsImmutableException : ApplicationException, ISerializable
	{
		protected ApprovalProcessIsImmutableException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public ApprovalProcessIsImmutableException(string message)
			: base(message)
		{
		}
	}
}
