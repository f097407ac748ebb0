/*
 * Exception that records the numeric id of a locked object with its message, and writes and reads
 * that id under a fixed key during serialization.
 */
using System;
using System.Runtime.Serialization;

namespace PrivaVia.ErrorHandling
{
	[Serializable]
	public class ObjectLockedException : ApplicationException
	{
		public long Id { get; set; }

		private ObjectLockedException()
		{
		}

		public ObjectLockedException(long id, string msg)
			: base(msg)
		{
			Id = id;
		}

		protected ObjectLockedException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// This key must match the one written in GetObjectData.
			Id = info.GetInt64("ObjectLockedException.Id");
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("ObjectLockedException.Id", Id);
		}
	}
}
