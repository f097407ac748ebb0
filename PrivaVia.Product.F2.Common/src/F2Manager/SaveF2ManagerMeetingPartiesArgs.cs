/*
 * Request to save the four party lists of one meeting on a case: participants, stakeholders,
 * external stakeholders and absentees, each a list of EsdhParty.
 */
namespace PrivaVia.Product.F2.Common.F2Manager
{
    public class SaveF2ManagerMeetingPartiesArgs
    {
        public long MeetingId { get; set; }
        public long CaseNodeId { get; set; }
        public System.Collections.Generic.List<EsdhParty> Participants { get; set; }
        public System.Collections.Generic.List<EsdhParty> Stakeholders { get; set; }
        public System.Collections.Generic.List<EsdhParty> ExternalStakeholders { get; set; }
        public System.Collections.Generic.List<EsdhParty> Absentees { get; set; }
    }
}
