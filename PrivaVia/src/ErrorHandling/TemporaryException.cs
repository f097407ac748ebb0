/*
 * Serializable exception marking a condition as temporary, derived straight from Exception, with
 * only message, parameterless and deserialization constructors.
 */
using System;
using System.Runtime.Serialization;
using PrivaVia.Utility;

namespace PrivaVia.ErrorHandling
{
    [Serializable]
    public class TemporaryException : Exception
    {
        public TemporaryException(string msg) : base(msg)
        {
        }

        public TemporaryException()
        {
        }

        protected TemporaryException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
