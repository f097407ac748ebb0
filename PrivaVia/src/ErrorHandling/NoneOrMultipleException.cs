/*
 * Exception with an optional message and a protected constructor for deserialization. It adds no
 * data of its own, so the base class serialization covers it completely.
 */
using System;
using System.Runtime.Serialization;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;

namespace PrivaVia.ErrorHandling
{
    [Serializable]
    // ReSharper disable once InconsistentNaming
    public class NoneOrMultipleException : ApplicationException
    {
        public NoneOrMultipleException()
        {
        }

        public NoneOrMultipleException(string msg)
            : base(msg)
        {
        }

        protected NoneOrMultipleException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
