/*
 * Versioned snapshot of one approver, linked to its step version and holding its decision date;
 * CanEffectuate is always false.
 */
using System;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.Versions
{
	public class ApproverVersionDTO : ApprovalActorVersionDTO
	{
		public long ApprovalStepVersion_Id { get; set; }

		public long? ApproverNodePartyId { get; set; }
		public DateTime? DecisionDate { get; set; }

		public override bool CanEffectuate => false;

		public string Initials { get; set; }
	}
}
