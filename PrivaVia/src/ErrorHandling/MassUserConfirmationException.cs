using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace PrivaVia.ErrorHandling
{
    /// <summary>
    /// An exception to be thrown when a mass operation is requested but requires confirmation of special cases.
    /// </summary>
    /// <typeparam name="T">The type of key to use for dictionary that's used to separate the UserConfirmationExceptions</typeparam>
    [Serializable]
    public class MassUserConfirmationException<T> : UserConfirmationException
    {
        /// <summary>
        /// A dictionary containing the exceptions that each need to be confirmed by the user before the mass operation can proceed.
        /// </summary>
        public Dictionary<T, UserConfirmationException> UserConfirmationExceptions { get; set; }

        /// <summary>
        /// Constructs an instance of the MassUserConfirmationException class
        /// </summary>
        /// <param name="askUserCaption">The caption to use when asking the user for confirmation</param>
        /// <param name="userConfirmationExceptions">The exceptions that need user confirmation</param>
        public MassUserConfirmationException(string askUserCaption, Dictionary<T, UserConfirmationException> userConfirmationExceptions) :
            base(GenerateMessage(userConfirmationExceptions), askUserCaption)
        {
            // The same dictionary instance is kept, not copied.
            UserConfirmationExceptions = userConfirmationExceptions;
        }

        private static string GenerateMessage(Dictionary<T, UserConfirmationException> userConfirmationExceptions)
        {
            // Each entry becomes "key:\nmessage", with entries separated by blank lines. For
            // example, keys 1 and 2 give "1:\nA\n\n2:\nB". Order follows dictionary enumeration.
            return string.Join("\n\n", userConfirmationExceptions
                .Select(e => string.Format("{0}:\n{1}", e.Key, e.Value.AskUserMessage)));
        }

        #region Serialization Methods

        protected MassUserConfirmationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // T must itself be serializable for this dictionary to round-trip.
            UserConfirmationExceptions = (Dictionary<T, UserConfirmationException>)info.GetValue("UserConfirmationExceptions", typeof(Dictionary<T, UserConfirmationException>));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("UserConfirmationExceptions", UserConfirmationExceptions);
        }

        #endregion
    }
}
