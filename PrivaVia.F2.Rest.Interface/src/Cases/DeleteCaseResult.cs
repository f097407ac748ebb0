/*
 * Outcome of deleting a case: per-matter results, whether the case itself was deleted, and
 * separate flags and messages for deletion and report errors.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Ramone.MediaTypes.Atom;

namespace PrivaVia.F2.Rest.Interface.Cases
{
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class DeleteCaseResult
    {
        [XmlArrayItem("MatterResult")]
        public List<DeleteCaseMatterResult> MatterResults { get; set; }
        public bool CaseDeleted { get; set; }
        public string DeleteErrorMessage { get; set; }
        public bool ReportFailed { get; set; }
        public string ReportErrorMessage { get; set; }
        /// <summary>
        /// The property initializer gives an empty list rather than null.
        /// </summary>
        [XmlElement("Link")]
        public AtomLinkList Links { get; set; } = new AtomLinkList();
    }
}
