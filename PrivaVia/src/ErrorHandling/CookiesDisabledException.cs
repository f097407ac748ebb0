using System;
using System.Runtime.Serialization;
using PrivaVia.StringUtility;
using PrivaVia.Utility;

namespace PrivaVia.ErrorHandling
{
	/// <summary>
	/// Specifies that cookies must be enabled to use the requested functionality.
	/// </summary>
    [Serializable]
	public class CookiesDisabledException : ApplicationException
	{
		/// <summary>
		/// Constructs a CookiesDisabledException using the default message
		/// </summary>
		public CookiesDisabledException() : base(
            FileLocalizer.Default.Localize("Du skal slå cookies til for at benytte denne funktionalitet"))
        {
        }

        /// <summary>
        /// This is required so the [Serializable] exception can be rebuilt when it is deserialized.
        /// </summary>
        protected CookiesDisabledException(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }

        /// <summary>
		/// Constructs a CookiesDisabledException using the supplied message msg
		/// </summary>
		/// <param name="msg">The wanted error message</param>
		public CookiesDisabledException(string msg) : base(FileLocalizer.Default.Localize(msg))
        {
        }
	}
}
