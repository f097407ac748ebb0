/*
 * Sorts OrganizationTrustFolder items by OrganizationName, using that value's own CompareTo
 * ordering.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common
{
	public class OrganizationTrustFolderComparer : IComparer<OrganizationTrustFolder>
	{
		int IComparer<OrganizationTrustFolder>.Compare(OrganizationTrustFolder x, OrganizationTrustFolder y)
		{
			return x.OrganizationName.CompareTo(y.OrganizationName);
		}
	}
}
