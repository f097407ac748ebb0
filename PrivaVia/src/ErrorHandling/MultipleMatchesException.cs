using System;
using System.Runtime.Serialization;

namespace PrivaVia.ErrorHandling
{
    /// <summary>
    /// A lookup that should find at most one match found several.
    /// </summary>
    [Serializable]
    public class MultipleMatchesException : ApplicationException
    {
        public MultipleMatchesException(string msg) : base(msg) { }

        protected MultipleMatchesException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
