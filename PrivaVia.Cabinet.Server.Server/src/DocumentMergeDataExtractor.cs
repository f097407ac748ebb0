using System.Collections;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.MergeFields;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server
{
	/// <summary>
	/// Turns a Document into the nested Hashtable that template merge fields read from.
	/// </summary>
	public class DocumentMergeDataExtractor
	{

		/// <summary>
		/// Returns a Hashtable with all data meant to be mergeable to text in a word-template
		/// The hashtable has keys for nested objects, that can itself drill further down.
		/// E.g. doc.Sender can be extracted with sender["name"]
		/// </summary>
		public Hashtable ExtractMergeData(Document doc, bool htmlEscapeMergefields = false)
		{
			// Keys are rooted at the Document merge-field key with an empty postfix; values are
			// formatted, and HTML-escaped only when asked.
			var extractedData = HashtableUtil.ConvertObjectToHashtable(doc, true, false, true,
				MergeFieldConstants.Document, "", true, htmlEscapeMergefields);
			return extractedData;
		}

	}

}
