/*
 * Request payload for sending feedback from a file, with a flag for sending the dossier.
 */
using System;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.QuickMail
{
	public class SendFeedbackArgs
	{
		public byte[] FileGuid { get; set; }
		public bool SendDossier { get; set; }

		[Obsolete("For serialization only")]
		public SendFeedbackArgs() { }

		public SendFeedbackArgs(byte[] fileGuid, bool sendDossier)
		{
			FileGuid = fileGuid;
			SendDossier = sendDossier;
		}
	}
}
