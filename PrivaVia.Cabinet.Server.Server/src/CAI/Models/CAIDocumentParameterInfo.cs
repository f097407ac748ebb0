/*
 * Holds a read-only snapshot of a document's node id, title and file extension. It also keeps the
 * extracted text, a truncation flag and a text length, all of which come from the caller.
 */
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.CAI.Models
{
	internal class CAIDocumentParameterInfo
	{
		public long DocumentNodeId { get; }
		public string DocumentTitle { get; }
		public string FileExtension { get;  }
		public string Text { get; }
		public bool Truncated { get; }
		public int TextLength { get; }

		public CAIDocumentParameterInfo(Document document, string text, bool truncated, int textLength)
		{
			DocumentNodeId = document.NodeId;
			DocumentTitle = document.Title;
			FileExtension = document.FileExtension;
			Text = text;
			Truncated = truncated;
			TextLength = textLength;
		}
	}
}
