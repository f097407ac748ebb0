/*
 * Describes an authority's support for distributed requisitions: its name, a feature version
 * number and whether it accepts requisitions.
 */
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.DistributedRequisitions
{
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class FeatureSet
    {
        public string AuthorityName { get; set; }

        public int FeatureVersion { get; set; }

        public bool AcceptsRequisitions { get; set; }
    }
}
