/*
 * Reports a document conversion failure of one of a fixed set of kinds. Its text comes from the
 * Description attribute of the chosen enum member rather than from a stored message. Message and
 * LocalizedMessage both ask EnumLocalizer for that description, passing false and true for
 * localization. The kind travels through serialization as an int.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using PrivaVia.Utility;

namespace PrivaVia.ErrorHandling
{
    /// <summary>
	/// Exception that describes problems the user may have uploading files
    /// which cannot be shown in ViewDocument.
	/// </summary>
    [Serializable]
    public class KnownPdfConversionException : System.Exception
    {
        /// <summary>
        /// Values start at 1, so an instance built by the parameterless constructor has ErrorType
        /// 0, which matches no member and no Description.
        /// </summary>
        public enum ErrorTypes
        {
            [Description("The document is password protected")]
            PasswordProtectedDocument = 1,
            [Description("Empty spreadsheet")]
            EmptySpreadsheet = 2,
            [Description("Spreadsheet is very large - upload a PDF manually if needed")]
            XLSpreadsheet = 3,
            [Description("The file is empty")]
            EmptyFile = 4,
            [Description("The presentation is empty")]
            EmptyPresentation = 5,
        }

        private ErrorTypes _errorTypes;
        public ErrorTypes ErrorType { get { return _errorTypes; } set { _errorTypes = value; } }

        public KnownPdfConversionException() { }

        /// <summary>
        /// A null message goes to the base because the overridden Message derives its text from
        /// ErrorType.
        /// </summary>
        public KnownPdfConversionException(ErrorTypes errorType, Exception innerException = null) : base(null, innerException)
        {
            ErrorType = errorType;
        }

        public override string Message
        {
            get { return GetMessage(false); }
        }

        public string LocalizedMessage
        {
            get { return GetMessage(true); }
        }

        private string GetMessage(bool localize)
        {
            return EnumLocalizer.GetEnumDescription(typeof(ErrorTypes), ErrorType, localize);
        }

        #region Serialization Methods

        protected KnownPdfConversionException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
            // Reads the kind back as an int under the same key that GetObjectData writes. The cast
            // succeeds even for numbers outside the enum.
            ErrorType = (ErrorTypes)info.GetInt32("KnownPdfConversionException_ErrorType");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("KnownPdfConversionException_ErrorType", (int)ErrorType);
        }

        #endregion
    }
}
