/*
 * Class with only an empty parameterless constructor and no members.
 */
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.TaskManagement;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
	public class RelatedFormUpdates
	{
		public RelatedFormUpdates()
		{
		}
	}
}
