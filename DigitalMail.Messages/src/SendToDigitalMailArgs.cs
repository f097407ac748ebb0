/*
 * Holds four identifiers as settable properties, with a checked constructor for code and an empty
 * constructor for serializers; ToString renders all four values on one line.
 */
using System;

namespace DigitalMail.Messages
{
	public class SendToDigitalMailArgs
	{
		/// <summary>
		/// For serialization only.
		/// </summary>
		[Obsolete("For serialization only")]
		public SendToDigitalMailArgs()
		{ }

		/// <summary>
		/// Constructor.
		/// </summary>
		public SendToDigitalMailArgs(long dossierNodeId, string dispatchId, int systemId, string dialogThreadId)
		{
			DossierNodeId = dossierNodeId;
			// Only the dispatch id is null-checked here; the dialog thread id may be null, and the
			// public setters skip this check.
			DispatchId = dispatchId ?? throw new ArgumentNullException(nameof(dispatchId));
			SystemId = systemId;
			DialogThreadId = dialogThreadId;
		}

		public long DossierNodeId { get; set; }

		public string DispatchId { get; set; }

		public int SystemId { get; set; }

		public string DialogThreadId { get; set; }

		public override string ToString() => $"SendToDigitalMailArgs: DossierNodeId - {DossierNodeId}, DispatchId - {DispatchId}, SystemId - {SystemId}, DialogThreadId - {DialogThreadId}";
	}
}
