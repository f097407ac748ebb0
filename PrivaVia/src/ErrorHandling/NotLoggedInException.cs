/*
 * Exception whose message always passes through the default file localizer. It uses a fixed
 * login-required text by default, or the caller's text otherwise.
 */
using System;
using System.Runtime.Serialization;
using System.Security.AccessControl;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;

namespace PrivaVia.ErrorHandling
{
	[Serializable]
// ReSharper disable once InconsistentNaming
	public class NotLoggedInException : ApplicationException
	{
		public NotLoggedInException()
			: base(FileLocalizer.Default.Localize("You must be logged in to use this functionality."))
		{
		}

		/// <summary>
		/// The caller's text is localized here, so it should be passed in unlocalized.
		/// </summary>
		public NotLoggedInException(string msg)
			: base(FileLocalizer.Default.Localize(msg))
		{
		}

		protected NotLoggedInException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
