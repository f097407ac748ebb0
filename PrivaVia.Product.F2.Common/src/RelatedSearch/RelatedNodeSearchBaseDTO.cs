/*
 * Abstract base for node searches, adding AllParties and InvolvedParties flags to the title.
 */
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.RelatedSearch
{
	public abstract class RelatedNodeSearchBaseDTO : RelatedSearchBaseDTO
	{
		public bool AllParties { get; set; }
		public bool InvolvedParties { get; set; }
	}
}
