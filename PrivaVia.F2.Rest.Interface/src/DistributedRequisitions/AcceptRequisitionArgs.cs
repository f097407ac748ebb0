/*
 * Request body for accepting a requisition, serialized as an Accept element with the acceptance
 * time and an update version number.
 */
using System;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.DistributedRequisitions
{
    [XmlRoot(ElementName = "Accept", Namespace = "http://privavia.com/casefile/schema/")]
    public class AcceptRequisitionArgs
    {
        public DateTime AcceptedDate { get; set; }

        public int UpdateVersion { get; set; }
    }
}
