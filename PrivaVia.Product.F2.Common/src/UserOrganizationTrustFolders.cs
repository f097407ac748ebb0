/*
 * Groups a user document id with a list of organization trust folders; the list is null until
 * assigned.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common
{
	public class UserOrganizationTrustFolders
	{
		public UserOrganizationTrustFolders()
		{
		}
		public int UserDocId { get; set; }
		public List<OrganizationTrustFolder> OrganizationTrustFolders { get; set; }
	}
}
