/*
 * Carries a meeting's id, title and start time together with a list of party document ids.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.F2Manager
{
   public class MeetingPushInfoDTO
    {
        public long MeetingId { get; set; }
        public string MeetingTitle { get; set; }
        public System.DateTime MeetingStartTime { get; set; }

        public List<int> MeetingPartyDocIdList { get; set; }
    }
}
