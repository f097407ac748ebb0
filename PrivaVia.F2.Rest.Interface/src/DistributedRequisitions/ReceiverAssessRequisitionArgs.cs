/*
 * Body of an Assess element recording a receiver's assessment: the chosen assessment id, which may
 * be left unset, the assessment time, a comment and an update version.
 */
using System;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.DistributedRequisitions
{
    [XmlRoot(ElementName = "Assess", Namespace = "http://privavia.com/casefile/schema/")]
    public class ReceiverAssessRequisitionArgs
    {
        public int? SelectedAssessmentId { get; set; }

        public DateTime AssessedDate { get; set; }
        
        public string Comment { get; set; }

        public int UpdateVersion { get; set; }
    }
}
