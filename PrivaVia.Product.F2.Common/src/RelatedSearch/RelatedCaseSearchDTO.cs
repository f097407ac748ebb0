/*
 * Node search for cases that adds nothing to its base class.
 */
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.RelatedSearch
{
	public class RelatedCaseSearchDTO : RelatedNodeSearchBaseDTO
	{
		public RelatedCaseSearchDTO() {}
	}
}
