/*
 * Versioned step whose Initials summarize its approvers: an empty string for none, the count for
 * several (three gives "3"), and otherwise the single approver's initials.
 */
namespace PrivaVia.Product.F2.Common.ApprovalProcess.Versions
{
	public class ApprovalStepVersionDTO : ApprovalStepBaseDTO
	{
		public long ApprovalProcessVersion_Id { get; set; }

		public string Initials
		{
			get
			{
				if( Approvers == null || Approvers.Count == 0 )
					return "";

				if( Approvers.Count > 1 )
					return Approvers.Count.ToString();

				return ( ( ApproverVersionDTO ) Approvers[0] ).Initials;
			}
		}
	}
}
