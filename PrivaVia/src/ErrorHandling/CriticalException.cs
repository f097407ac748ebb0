using System;
using System.Runtime.Serialization;

namespace PrivaVia.ErrorHandling
{
    /// <summary>
    /// An error that the program cannot recover from, such as data of an unexpected shape.
    /// </summary>
    [Serializable]
    public class CriticalException : ApplicationException
    {
        public CriticalException(string msg) : base(msg) { }

        protected CriticalException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
