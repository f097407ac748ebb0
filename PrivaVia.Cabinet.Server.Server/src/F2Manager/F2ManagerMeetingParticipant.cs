/*
 * Maps one F2ManagerMeetingParticipant row, which links a participant document id and an optional
 * membership id to a case node. The case title and F2 case number are read in by the mapping's
 * subqueries on that case node.
 */
using PrivaVia.Database.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.F2Manager
{
    [Relation("F2ManagerMeetingParticipant")]
    public class F2ManagerMeetingParticipant
    {
        [Mapping(field: Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }
        public long CaseNodeId { get; protected set; }
        public int ParticipantDocId { get; protected set; }
        public int? ParticipantMembershipId { get; protected set; }
        [Mapping(field: Field.Derived, Sql = "SELECT Title from esdhCaseBase where nodeid=caseNodeId")]
        public string CaseTitle { get; protected set; }
        [Mapping(field: Field.Derived, Sql = "SELECT F2CaseNumber from f2case where nodeid=caseNodeId")]
        public string F2CaseNumber { get; protected set; }
      

        public F2ManagerMeetingParticipant()
        {
        }

        /// <summary>
        /// Sets only the three stored fields; Id and the derived title and case number are not set
        /// here.
        /// </summary>
        public F2ManagerMeetingParticipant(long caseNodeId, int participantDocId, int? participantMembershipId = null)
        {
            CaseNodeId = caseNodeId;
            ParticipantDocId = participantDocId;
            ParticipantMembershipId = participantMembershipId;
        }

    }

   


}
