/*
 * Per-matter results of a deletion dry run, each as a MatterResult element, plus a PreviousReason
 * string.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Cases
{
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class DeleteCaseDryRunResult
    {
        [XmlArrayItem("MatterResult")]
        public List<DeleteCaseMatterResult> MatterResults {get;set;}
        public string PreviousReason { get; set; }
    }
}
