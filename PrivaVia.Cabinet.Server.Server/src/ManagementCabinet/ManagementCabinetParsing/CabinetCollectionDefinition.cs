using PrivaVia.Product.F2.Common.ManagementCabinet.DTOs;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.ManagementCabinet.ManagementCabinetParsing
{
	/// <summary>
	/// One cabinet from configuration, with its main layout, named alternatives, and shared
	/// conditions that shelves can refer to by key.
	/// </summary>
	public class CabinetCollectionDefinition
	{
        /// <summary>
        /// Former Id-attribute with specification  - xsd:NCName -  which should be unique across everything
        /// </summary>
        [XmlAttribute("Key")]
        public string Key { get; set; }

        /// <summary>
        /// used to defined how to group cabinets in the selection dialog
        /// </summary>
        [XmlAttribute("Group")]
        public string Group { get; set; }

		/// <summary>
		/// Each cabinet should have a title which is used in the selection dialog for cabinet.  This could be a
		/// simple text or could refer to a phrase in the database with a syntax of @{An->Explanation}@
		/// </summary>
		/// <value>The title.</value>
		[XmlAttribute("Title")]
		public string Title { get; set; }

		/// <summary>
		/// Each cabinet should have a description which is used in the selection dialog for cabinet.   This could be a
		/// simple text or could refer to a phrase in the database with a syntax of @{An->Here}@
		/// </summary>
		/// <value>The description.</value>
		[XmlAttribute("Description")]
		public string Description { get; set; }

		/// <summary>
		/// The layout file used for the search criteria of the cabinet; "DefaultManCabSC" is used when none is given.
		/// </summary>
		/// <value>The search criteria layout file.</value>
		[XmlAttribute("SearchCriteriaLayoutFile")]
		public string SearchCriteriaLayoutFile { get; set; }

        /// <summary>
        /// Marks a cabinet meant for the demo licence.
        /// </summary>
        [XmlAttribute("DemoCabinet")]
        public bool DemoCabinet { get; set; }

        /// <summary>
        /// Used whenever no alternative is requested or the requested one is not found.
        /// </summary>
        [XmlElement("Main")]
		public CabinetDefinition Main { get; set; } // required

		[XmlElement("Alternative")]
		public List<CabinetDefinition> Alternatives { get; set; }

		/// <summary>
		/// Shelf condition keys are looked up here first, before the parser's own conditions.
		/// </summary>
		[XmlArray("Conditions")]
		[XmlArrayItem("Condition")]
		public List<ConditionDefinition> Conditions { get; set; }
	}
}
