/*
 * Result of starting an approval process: a success flag plus any warnings as one string, under
 * the casefile namespace.
 */
using Ramone;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Approvals
{
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class ApprovalProcessStartedResult : IContextContainer
    {
        public bool Success { get; set; }
        public string Warnings { get; set; }
    }
}
