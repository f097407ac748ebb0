/*
 * Request payload for creating a dossier from a quick mail file, with reply, forward and send
 * options and a language.
 */
using System;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.QuickMail
{
	public class CreateDossierFromQuickMailArgs
	{
		public byte[] FileGuid { get; set; }
		public bool SendDossier { get; set; }
		public long? ReceivedDossierNodeId { get; set; }
		public bool ReplyAll { get; set; }
		public bool IsForward { get; set; }
		public string Language { get; set; }

		/// <summary>
		/// Direct calls draw a compiler warning; code should use the full constructor.
		/// </summary>
		[Obsolete("For serialization only")]
		public CreateDossierFromQuickMailArgs() { }

		public CreateDossierFromQuickMailArgs(byte[] fileGuid, bool sendDossier, long? receivedDossierNodeId, bool replyAll, bool isForward, string language)
		{
			FileGuid = fileGuid;
			SendDossier = sendDossier;
			ReceivedDossierNodeId = receivedDossierNodeId;
			ReplyAll = replyAll;
			IsForward = isForward;
			Language = language;
		}

		/// <summary>
		/// Not set by either constructor, so it stays false unless assigned.
		/// </summary>
		public bool IsPrivate { get; set; }
	}
}
