/*
 * A title and numeric code pair, listed in ReceiverAssessmentTypes.
 */
namespace PrivaVia.F2.Messages.DistributedRequisitions {
    public class Enumeration {
        public string Title { get; set; }
        public int Code { get; set; }
    }
}
