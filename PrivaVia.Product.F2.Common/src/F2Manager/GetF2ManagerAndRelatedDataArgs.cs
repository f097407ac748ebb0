/*
 * Request for meeting data on a case. Mode is either byMeetingId or mostSuitableForUser, and two
 * flags ask for the pick list and the sync list.
 */
namespace PrivaVia.Product.F2.Common.F2Manager
{
    public class GetF2ManagerAndRelatedDataArgs
    {
        public enum MeetingIdentificationMode
        {
            byMeetingId,
            mostSuitableForUser
        }

        public MeetingIdentificationMode Mode { get; set; }
        public long MeetingId { get; set; }
        public long CaseNodeId { get; set; }
        public bool LoadPickList { get; set; }
        public bool LoadSyncList { get; set; }
    }
}
