using System;
using System.Runtime.Serialization;
using PrivaVia.StringUtility;
using PrivaVia.Utility;

namespace PrivaVia.ErrorHandling
{
    /// <summary>
    /// Thrown when the client browser is not supported; both constructors run the message through
    /// FileLocalizer.
    /// </summary>
    [Serializable]
	public class BrowserNotSupportedException : ApplicationException
	{
		/// <summary>
		/// Constructs a BrowserNotSupportedException using the default message
		/// </summary>
		public BrowserNotSupportedException() : base(
            FileLocalizer.Default.Localize("Den benyttede browser er ikke understøttet"))
        {
        }

        /// <summary>
        /// This is needed so the exception can be deserialized.
        /// </summary>
        protected BrowserNotSupportedException(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }

        /// <summary>
		/// Constructs a BrowserNotSupportedException using the supplied message msg
		/// </summary>
		/// <param name="msg">The wanted error message</param>
		public BrowserNotSupportedException(string msg) : base(FileLocalizer.Default.Localize(msg))
        {
        }
	}
}
