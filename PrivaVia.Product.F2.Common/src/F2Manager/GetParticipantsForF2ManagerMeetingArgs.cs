/*
 * Identifies the case whose meeting participants are requested.
 */
namespace PrivaVia.Product.F2.Common.F2Manager
{
    public class GetParticipantsForF2ManagerMeetingArgs
    {
        public long CaseNodeId { get; set; }
    }
}
