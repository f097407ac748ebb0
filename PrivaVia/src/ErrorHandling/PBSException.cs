/*
 * Plain exception with an optional message and a protected constructor for deserialization. It
 * carries no extra data.
 */
using System;
using System.Runtime.Serialization;

namespace PrivaVia.ErrorHandling
{
    [Serializable]
    // ReSharper disable once InconsistentNaming
    public class PBSException : ApplicationException
    {
		public PBSException()
			: base()
		{
		}

		public PBSException(string msg)
			: base(msg)
		{
		}

        protected PBSException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
