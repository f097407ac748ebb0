/*
 * Wraps the meeting forum passed to a delete call.
 */
namespace PrivaVia.Product.F2.Common.MeetingOrganizer
{
    public class DeleteMeetingForumArgs
    {
        public MeetingForum MeetingForum;
    }
}
