using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Party
{
	public class DeleteOrDeactivateOrganizationResult
	{
		/// <summary>
		/// Returns whether delete or deacivate organization was successfull
		/// </summary>
		public DeleteOrDeactivateResultEnum ResultCode { get; set; }

		/// <summary>
		/// Names of the organization units that couldn't be deleted or inactivated.
		/// </summary>
		public List<string> SubPartyNames { get; set; }

		/// <summary>
		/// Whether more party names exist besides the ones listed in SubPartyNames.
		/// </summary>
		public bool MaxSubPartiesExceeded { get; set; }

		/// <summary>
		/// The updated party. Should replace the existing party when not null. Deactivating an organization takes some time, so we
		/// update the GUI as soon as possible when this field is not null.
		/// </summary>
		public EsdhParty UpdatedParty { get; set; }
	}
}
