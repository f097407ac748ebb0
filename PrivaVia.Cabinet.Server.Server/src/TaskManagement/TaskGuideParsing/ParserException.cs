using System;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing
{
    /// <summary>
    /// A configuration file (a task guide, its fields, forms or modules, or another watched file)
    /// that cannot be read or is invalid; the message says which and why.
    /// </summary>
    public class ParserException : ApplicationException
    {
        public ParserException(string message) : base(message)
        {
        }
    }
}
