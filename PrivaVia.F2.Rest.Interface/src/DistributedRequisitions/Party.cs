/*
 * A named e-mail contact, used in the requisition payloads as sender, receiver, return address,
 * executor or contributor.
 */
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.DistributedRequisitions
{
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class Party
    {
        public string Name { get; set; }

        public string EMail { get; set; }
    }
}
