using System;

namespace PrivaVia.Product.F2.Common.RequisitionsNew.DomainLogic
{
	public static class RequisitionStatusesExtensions
	{
		/// <summary>
		/// Ended and retracted count as before acceptance. Any status not listed
		/// throws, so a new enum member must be added to one group.
		/// </summary>
		public static bool IsBeforeReceiverAcceptance(this RequisitionStatuses status)
		{
			switch (status)
			{
				case RequisitionStatuses.Created:
				case RequisitionStatuses.Sent:
				case RequisitionStatuses.Ended:
				case RequisitionStatuses.Retracted:
					return true;
				case RequisitionStatuses.Forwarded:
				case RequisitionStatuses.Accepted:
				case RequisitionStatuses.Rejected:
				case RequisitionStatuses.ReplyDossierCreated:
				case RequisitionStatuses.AcceptedWithComment:
				case RequisitionStatuses.Completed:
					return false;
				default:
					throw new InvalidOperationException(string.Format("Unknown {0} value encountered: {1}", nameof (RequisitionStatuses), status));
			}
		}
	}
}
