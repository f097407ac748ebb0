/*
 * Holds custom queries for XML serialization: repeated Query elements sit directly under the
 * parent with no wrapper element, next to a single Authorization element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using F2ExtensionGenerator.Base.Definitions.Authorization;

namespace F2ExtensionGenerator.Base.Definitions.MyCases
{

    public class CustomQueriesDefinition
    {

        [XmlElement("Query")]
		public List<CustomQueryDefinition> Queries { get; set; }

        [XmlElement("Authorization")]
		public AuthorizationDefinition Authorization { get; set; }

    }

}
