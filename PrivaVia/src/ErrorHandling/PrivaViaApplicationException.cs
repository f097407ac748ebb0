/*
 * Carries a list of numbered errors beside the usual exception message, plus a Logged flag, and
 * folds the first error's number and description into Message. Constructors that take an error
 * code add one entry with no description, while the list form stores the caller's list as given.
 * The serialization pair writes and reads Errors and Logged under fixed keys.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PrivaVia.ErrorHandling
{
    /// <summary>
    /// Represents errors that are specified in the error dll
    /// </summary>
    [Serializable]
    public class PrivaViaApplicationException : Exception
    {
        /// <summary>
        /// Number and optional description of one error. It is marked Serializable so that the
        /// Errors list can be written by GetObjectData.
        /// </summary>
        [Serializable]
        public class ErrorItem
        {
            public int ErrorNumber { get; set; }
            public string ErrorDescription { get; set; }

            public ErrorItem(int errorNumber, string errorDescription)
            {
                ErrorNumber = errorNumber;
                ErrorDescription = errorDescription;
            }
        }

        /// <summary>
        /// Starts empty for the constructors that add at most one item. The list constructor and
        /// deserialization replace it.
        /// </summary>
        public List<ErrorItem> Errors = new List<ErrorItem>();

        public PrivaViaApplicationException() : base()
        {
        }

        public PrivaViaApplicationException(string message) : base(message)
        {
        }

        public PrivaViaApplicationException(int errorCode) : base()
        {
            Errors.Add(new ErrorItem(errorCode, null));
        }

        public PrivaViaApplicationException(int errorCode, string message) : base(message)
        {
            Errors.Add(new ErrorItem(errorCode, null));
        }

        public PrivaViaApplicationException(int errorCode, string message, Exception innerException) : base(message, innerException)
        {
            Errors.Add(new ErrorItem(errorCode, null));
        }

        public PrivaViaApplicationException(String message, List<ErrorItem> errors, Exception innerException)
            : base(message, innerException)
        {
            Errors = errors;
        }

        /// <summary>
        /// Only stored and serialized in this class; nothing here sets it.
        /// </summary>
        public bool Logged { get; set; }

        #region Serialization Methods
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("PrivaViaApplicationException_Errors", Errors);
            info.AddValue("PrivaViaApplicationException_Logged", Logged);
        }

        /// <summary>
        /// Keys must match those in GetObjectData. Errors and Logged are both read without a
        /// fallback, so a stream missing either key throws.
        /// </summary>
        protected PrivaViaApplicationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            Errors = (List<ErrorItem>)info.GetValue("PrivaViaApplicationException_Errors", typeof(List<ErrorItem>));

            Logged = info.GetBoolean("PrivaViaApplicationException_Logged");
        }
        #endregion

        /// <summary>
        /// Message property to use when exception is thrown, contains error numbers
        /// </summary>
        public override string Message
        {
            get
            {
                string privaViaErrorMsg = null;
                // Only the first error is reported. Code 42 with description "x" gives "privaVia
                // error number: 42 [x]", and with no description just "privaVia error number: 42".
                if (Errors.Count > 0)
                {
                    // Only the first error is reported. For example, code 42 with description "x"
                    // gives "privaVia error number: 42 [x]".
                    privaViaErrorMsg = "privaVia error number: " + Errors[0].ErrorNumber;
                    if (!string.IsNullOrEmpty(Errors[0].ErrorDescription))
                        privaViaErrorMsg += " [" + Errors[0].ErrorDescription + "]";
                }

                // An empty base message yields only the error-number text, which is null when
                // Errors is empty. Otherwise that text follows the base message on a new line.
                if (string.IsNullOrEmpty(base.Message))
                    return privaViaErrorMsg;
                else
                    return base.Message + (privaViaErrorMsg == null ? "" : Environment.NewLine + privaViaErrorMsg);
            }
        }
    }
}
