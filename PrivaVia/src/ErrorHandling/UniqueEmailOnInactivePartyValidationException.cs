/*
 * Serializable exception for a failed check of a unique email on an inactive party; it derives
 * from Exception rather than ValidationException, so handlers catching ValidationException do not
 * catch it.
 */
using System;
using System.Runtime.Serialization;

namespace PrivaVia.ErrorHandling
{
    [Serializable]
    public class UniqueEmailOnInactivePartyValidationException : Exception
    {
        public UniqueEmailOnInactivePartyValidationException()
        {
        }

        public UniqueEmailOnInactivePartyValidationException(string message)
            : base(message)
        {
        }

        public UniqueEmailOnInactivePartyValidationException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected UniqueEmailOnInactivePartyValidationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
