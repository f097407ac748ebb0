/*
 * An ApplicationException subclass with no members of its own; both constructors pass their
 * arguments straight to the base class.
 */
using System;

namespace PrivaVia.Cabinet.Server.Server.SecurityGroups.Import
{
    public class SecurityGroupImportParserException : ApplicationException
    {
        public SecurityGroupImportParserException(string msg) : base(msg)
        {
        }

        /// <summary>
        /// Keeps the causing exception as InnerException, so its stack trace survives rethrowing.
        /// </summary>
        public SecurityGroupImportParserException(
            string msg,
            Exception innerException) : base(msg, innerException)
        {
        }
    }
}
