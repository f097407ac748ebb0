/*
 * Wraps the meeting forum passed to a create call.
 */
namespace PrivaVia.Product.F2.Common.MeetingOrganizer
{
    public class CreateMeetingForumArgs
    {
        public MeetingForum MeetingForum;
    }
}
