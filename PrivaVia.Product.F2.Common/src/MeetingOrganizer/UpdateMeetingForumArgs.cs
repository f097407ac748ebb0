/*
 * Wraps the meeting forum passed to an update call.
 */
namespace PrivaVia.Product.F2.Common.MeetingOrganizer
{
    public class UpdateMeetingForumArgs
    {
        public MeetingForum MeetingForum;
    }
}
