/*
 * Result of sending feedback, holding a dossier node id that may be null.
 */
using System;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.QuickMail
{
	public class SendFeedbackResult
	{
		public long? DossierNodeId { get; set; }

		[Obsolete("For serialization only")]
		public SendFeedbackResult() { }

		public SendFeedbackResult(long? dossierNodeId)
		{
			DossierNodeId = dossierNodeId;
		}
	}
}
