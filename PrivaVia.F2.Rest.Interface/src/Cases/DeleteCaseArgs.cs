/*
 * Input for deleting a case: whether to report the deleted items, and a reason.
 */
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Cases
{
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class DeleteCaseArgs
    {
        public bool GenerateReportForDeletedItems { get; set; }
        public string DeleteReason { get; set; }
    }
}
