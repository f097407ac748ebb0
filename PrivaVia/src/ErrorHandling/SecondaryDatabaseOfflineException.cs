/*
 * Exception reporting that older document content is unavailable while part of the database is
 * being recovered. It offers a general message or one naming a specific document.
 */
using System;
using PrivaVia.Utility;

namespace PrivaVia.ErrorHandling
{
	[Serializable]
	public class SecondaryDatabaseOfflineException : System.ApplicationException
	{
		public SecondaryDatabaseOfflineException()
			: base(_("Part of the database containing content of older documents are being recovered.  This can take several hours. Try again later."))
		{
		}

		/// <summary>
		/// The document name and id fill {0} and {1} of the localized format string.
		/// </summary>
		public SecondaryDatabaseOfflineException(string documentName, long documentId)
			: base(_("The document content of {0} (Internal Document id: {1}), is unavailble because part of the database, containing old documents are beeing recovered. This can take several hours. Try again later.", documentName, documentId))
		{
		}

		private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
	}
}
