/*
 * Serializable validation failure built on UIApplicationException that can carry a list of Error
 * values besides its main text. Message merges the two: the main text followed by the joined
 * errors in parentheses, or the errors alone when there is no main text. MainMessage returns the
 * main text by itself.
 */
using System;
using System.Runtime.Serialization;
using PrivaVia.StringUtility;
using PrivaVia.Utility;

namespace PrivaVia.ErrorHandling
{
    [Serializable]
    public class ValidationException : UIApplicationException
    {
        /// <summary>
        /// The cast selects the string-taking base constructor, leaving the main text null.
        /// </summary>
        public ValidationException() : base((string)null) { }

        public ValidationException(string msg) : base(msg) { }
        public ValidationException(string msg, Exception innerException) : base(msg, innerException) { }

        public ValidationException(string msg, params object[] p) : base(msg, p) { }

        public ValidationException(ErrorReason reason, string msg) : base(reason, msg) { }
        public ValidationException(ErrorReason reason, string msg, params object[] p) : base(reason, msg, p) { }

        public ValidationException(FormatedString msg, StatusCode code)
            : base(msg, code)
        {
            // Takes the status code's error list so that Message appends those errors.
            Errors = code.Errors;
        }

        public ValidationException(PropertyError pe) : base(pe) { }

        public ValidationException(Error e) : base(e) { }

        protected ValidationException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        override public string Message {
            get {
                // Example: main text "Invalid input" with joined errors "Name required, Email
                // required" yields "Invalid input (Name required, Email required)".
                string s = base.Message != null ? base.Message.ToString() : "";
                string err = StringUtility.Utility.Join(", ", Errors);
                if (err.Length > 0)
                {
                    if (s.Length > 0)
                        s += " (" + err + ")";
                    else
                        s = err;
                }
                return s;
            }
        }

        public string MainMessage
        {
            get
            {
                return base.Message;
            }
        }        


        public override string ToString()
        {
            return Message;
        }
    }
}
