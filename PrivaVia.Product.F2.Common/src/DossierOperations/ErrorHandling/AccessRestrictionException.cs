/*
 * Describes an access-restriction failure. Its details live in the exception's Data dictionary
 * rather than in fields, so each getter reads a key and falls back to a default when the key is
 * absent. The list constructor builds only the message from the errors; it does not store them.
 * The AccessRestrictionErrors setter stores them. Both cap at MaxMessagesPerSoap, so a caller
 * wanting the list on the exception must also assign the property.
 */
using System;
using System.Runtime.Serialization;
using System.Linq;
using System.Collections.Generic;

using PrivaVia.ErrorHandling;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.DossierOperations.ErrorHandling
{
    [Serializable]
    public class AccessRestrictionException : UIApplicationException
    {
        protected static LocalizeFormatDelegate @_;
        private const string AccessRestrictionErrorsKey = "AccessRestrictionErrors";
        private const string MessageIsTruncatedKey = "MessageIsTruncated";
        public const int MaxMessagesPerSoap = 20;
        private const string ErrorCheckSumKey = "ErrorCheckSum";
        private const string UserDoesNotHaveAccessToDossierTitleKey = "UserDoesNotHaveAccessToDossier";
        private const string DossierTitleKey = "DossierTitle";
        private const string DocumentNumberKey = "DocumentNumber";
        public List<AccessRestrictionError> AccessRestrictionErrors
        {
            // When nothing is stored, each call returns a fresh empty list, so items added to that
            // result are not kept; assign a list instead.
            get => Data[AccessRestrictionErrorsKey] as List<AccessRestrictionError> ?? new List<AccessRestrictionError>(0);
            set
            {
                // Example: 25 errors set MessageIsTruncated to true and keep only the first 20; a
                // later shorter list does not clear the flag here.
                if (value.Count > MaxMessagesPerSoap)
                    MessageIsTruncated = true;
                Data[AccessRestrictionErrorsKey] = value.Take(MaxMessagesPerSoap).ToList();
            }
        }
        public string ErrorCheckSum
        {
            get => Data[ErrorCheckSumKey] as string;
            set => Data[ErrorCheckSumKey] = value;
        }
        public bool MessageIsTruncated
        {
            get => Data[MessageIsTruncatedKey] as bool? ?? false;
            set => Data[MessageIsTruncatedKey] = value;
        }

        public bool UserDoesNotHaveAccessToDossier
        {
            get => Data[UserDoesNotHaveAccessToDossierTitleKey] as bool? ?? false;
            set => Data[UserDoesNotHaveAccessToDossierTitleKey] = value;
        }

        public string DossierTitle
        {
            get => Data[DossierTitleKey] as string;
            set => Data[DossierTitleKey] = value;
        }
        public long? DocumentNumber
        {
            // Unlike the other getters this is a direct cast, so a stored value must be a long or
            // null.
            get => (long?)Data[DocumentNumberKey];
            set => Data[DocumentNumberKey] = value;
        }

        static AccessRestrictionException() => @_ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);

        public AccessRestrictionException() : base(@_("An access restriction conflict occured")) { }
        public AccessRestrictionException(string message) : base(message) { }
        public AccessRestrictionException(List<AccessRestrictionError> errors) : base(GetMessage(errors)) { }
        public AccessRestrictionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public AccessRestrictionException(string message, Exception innerException) : base(message, innerException) { }

        private static string GetMessage(List<AccessRestrictionError> errors)
        {
            var truncatedMessage = "";
            // For 25 errors the result is the localized warning, a space, then the first 20
            // messages joined by spaces; an empty list gives an empty string.
            if (errors.Count > MaxMessagesPerSoap)
                truncatedMessage = @_("Warning: message has been truncated.") + " ";
            return truncatedMessage + string.Join(" ", errors.Take(MaxMessagesPerSoap).Select(e => e.Message));
        }
    }
}
