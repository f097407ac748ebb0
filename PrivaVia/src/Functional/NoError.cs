using System;

namespace PrivaVia.Functional
{
    /// <summary>
    /// Represents an absence of error
    /// </summary>
    public struct NoError : IError
    {
        /// <summary>
        /// Callers must check IsAnError before reading Message.
        /// </summary>
        public string Message => throw new InvalidOperationException("Attempted to read Message on a NoError");
        public bool IsAnError => false;
    }
}
