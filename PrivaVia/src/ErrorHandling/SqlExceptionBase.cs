/*
 * Abstract serializable base for the SQL failure exceptions, letting one catch block handle
 * deadlock, timeout and connection failures; its constructors only forward the message, inner
 * exception or serialization data to ApplicationException.
 */
using System;
using System.Runtime.Serialization;

namespace PrivaVia.ErrorHandling
{
    [Serializable]
    public abstract class SqlExceptionBase : ApplicationException
    {
        public SqlExceptionBase(string msg) : base(msg)
        {
        }

        public SqlExceptionBase(string msg, Exception innerException) : base(msg, innerException)
        {
        }

        public SqlExceptionBase(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
