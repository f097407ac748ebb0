using System;
using System.Runtime.Serialization;

namespace PrivaVia.CSV
{
    /// <summary>
    /// A CSV line that cannot be handled; the message is written next to the line in the output.
    /// </summary>
    [Serializable]
    public class CsvException : ApplicationException
    {
        /// <summary>
        /// msg is a composite format string when args are given.
        /// </summary>
        public CsvException(string msg, params object[] args)
            : base(args == null || args.Length == 0 ? msg : string.Format(msg, args))
        {
        }

        protected CsvException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
