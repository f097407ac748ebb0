/*
 * Serializes as a NewRequisition element carrying every Requisition property plus an authorization
 * token string.
 */
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.DistributedRequisitions
{
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class NewRequisition : Requisition
    {
        public string AuthorizationToken { get; set; }
    }
}
