using System;
using PrivaVia.ErrorHandling;

namespace PrivaVia.Utility
{
    /// <summary>
    /// Answer to a "can this be done?" check: Can, or Cannot with a message for the user and an
    /// optional reason that callers compare against a known ErrorReason.
    /// </summary>
    [Serializable]
    public class CanResult
    {
        public bool Can { get; set; }
        public bool Cannot => !Can;
        public string Message { get; set; }
        public ErrorReason Reason { get; set; }

        /// <summary>
        /// Throws when the result is a failure: the exception the failure's factory makes, or else a
        /// ValidationException with the message and reason.
        /// </summary>
        public void ThrowIfCannot()
        {
            if (Cannot)
                throw _exceptionFactory?.Invoke() ?? new ValidationException(Reason, Message);
        }

        public static CanResult Success => new CanResult { Can = true };
        public static CanResult Fail => new CanResult { Can = false };

        /// <summary>
        /// reason is the ExternalId of an ErrorReason; null leaves Reason unset.
        /// </summary>
        public static CanResult Failure(string message, string reason = null)
        {
            return new CanResult { Can = false, Message = message, Reason = reason == null ? null : new ErrorReason(reason) };
        }

        [NonSerialized]
        private Func<Exception> _exceptionFactory;

        /// <summary>
        /// A failure that ThrowIfCannot raises as the exception the factory makes.
        /// </summary>
        public static CanResult Failure(string message, Func<Exception> exceptionFactory)
        {
            return new CanResult { Can = false, Message = message, _exceptionFactory = exceptionFactory };
        }

        public static implicit operator bool(CanResult result) => result.Can;

        public static implicit operator CanResult(bool can) => new CanResult { Can = can };
    }
}
