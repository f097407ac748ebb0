/*
 * Feedback text, contact consent, current membership id and attachment ids to send as feedback.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.QuickMail
{
	public class SendFeedbackInformation
	{
		public string Text { get; set; }
		public bool AllowFurtherContact { get; set; }
		public int CurrentMembershipId { get; set; }
		public List<long> AttachedDocumentNodeIds { get; set; }

		[Obsolete("For serialization only")]
		public SendFeedbackInformation() { }

		/// <summary>
		/// Keeps the caller's list reference, so later changes to that list show here too.
		/// </summary>
		public SendFeedbackInformation(string text, bool allowFurtherContact, int currentMembershipId, List<long> attachedDocumentNodeIds)
		{
			Text = text;
			AllowFurtherContact = allowFurtherContact;
			CurrentMembershipId = currentMembershipId;
			AttachedDocumentNodeIds = attachedDocumentNodeIds;
		}
	}
}
