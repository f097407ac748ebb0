using System;

namespace PrivaVia.CMail
{
    /// <summary>
    /// Thrown by a session whose error mode is Exception, for a failure that it would otherwise log.
    /// </summary>
    public class CMailUnexpectedException : Exception
    {
        public CMailUnexpectedException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
