/*
 * Abstract base of the related search kinds, holding only a title. XmlInclude lets XmlSerializer
 * handle subclasses through base-typed references such as RelatedSearchesDTO.Searches, so a new
 * subclass must be listed here.
 */
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.RelatedSearch
{
	[XmlInclude(typeof(RelatedPartySearchDTO))]
	[XmlInclude(typeof(RelatedPartyWebSearchDTO))]
	[XmlInclude(typeof(RelatedDossierSearchDTO))]
	[XmlInclude(typeof(RelatedDossierWebSearchDTO))]
	[XmlInclude(typeof(RelatedCaseSearchDTO))]
	[XmlInclude(typeof(RelatedCaseWebSearchDTO))]
	[XmlInclude(typeof(RelatedCaseCopySearchDTO))]
	[XmlInclude(typeof(F2pPartyOpenFirstMatchDTO))]
	[XmlInclude(typeof(F2pPartyCaseSearchDTO))]
	[XmlInclude(typeof(F2pPartySearchDTO))]
	public abstract class RelatedSearchBaseDTO
	{
		public string Title { get; set; }
	}
}
