using System;

namespace PrivaVia.ErrorHandling
{
    /// <summary>
    /// Wrapper class for Exceptions. Stores all relevant information about an Exception.
    /// </summary>
    /// <remarks>This class is serializable in contrast to the .Net Exception class.</remarks>
    [Serializable]
    public class ExceptionInfo
    {
        /// <summary>
        /// Message
        /// </summary>
        /// <value>Gets/sets the Exception message</value>
        public string Message { get; set; }
        /// <summary>
        /// StackTrace
        /// </summary>
        /// <value>Gets/sets the Exception StackTrace</value>
        public string StackTrace { get; set; }
        /// <summary>
        /// FullMessage
        /// </summary>
        /// <value>Gets/sets the full Exception report - equals Exception.ToString()</value>
        public string FullMessage { get; set; }
        /// <summary>
        /// ExceptionTypeName
        /// </summary>
        /// <value>The name (namespace+class name) of the contained .Net Exception</value>
        public string ExceptionTypeName { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        private ExceptionInfo() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="exception">The Exception that this ExceptionInfo class wraps</param>
        public ExceptionInfo(Exception exception)
        {
            // All values are captured as strings when the object is constructed, so no live
            // Exception object is kept or serialized.
            Message = exception.Message;
            // StackTrace is null for an exception that was never thrown; FullMessage still holds
            // ToString().
            StackTrace = exception.StackTrace;
            FullMessage = exception.ToString();
            ExceptionTypeName = exception.GetType().FullName;
        }

        public override string ToString()
        {
            return FullMessage;
        }
    }
}
