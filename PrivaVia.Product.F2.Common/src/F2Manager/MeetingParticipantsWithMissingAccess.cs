/*
 * Holds entries for meeting participants without read access to the case. The list starts empty,
 * so it is not null after construction.
 */
namespace PrivaVia.Product.F2.Common.F2Manager
{
    using System.Collections.Generic;

    public class MeetingParticipantsWithMissingAccess
    {
        public List<string> MeetingParticipantsWithoutReadAccessToCase { get; set; }

        public MeetingParticipantsWithMissingAccess()
        {
            this.MeetingParticipantsWithoutReadAccessToCase = new List<string>();
        }
    }
}
