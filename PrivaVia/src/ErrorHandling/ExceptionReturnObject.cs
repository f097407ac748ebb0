/*
 * Carries an exception's type name, message and stack trace as plain string properties, or just a
 * bare error message.
 */
using System;


namespace PrivaVia.ErrorHandling
{
    /// <summary>
    /// Class for restoring exceptions.
    /// </summary>
    public class ExceptionReturnObject
    {
        public string ErrorMessage { get; set; }
        public string ErrorTypeName { get; set; }
        public string StackTrace { get; set; }

        private ExceptionReturnObject()
        {
        }

        public ExceptionReturnObject(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public ExceptionReturnObject(string prefix, Exception ex)
        {
            this.ErrorTypeName = ex.GetType().FullName;
            // A non-null prefix goes directly before the quoted message: prefix "Failed: " and
            // message "x" give "Failed: 'x'".
            this.ErrorMessage = prefix != null ? prefix + "'" + ex.Message + "'" : ex.Message;
            // An exception that was never thrown has a null StackTrace, so its full ToString text
            // is kept instead.
            this.StackTrace = ex.StackTrace ?? ex.ToString();
        }
    }
}
