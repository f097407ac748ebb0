/*
 * Carries the id of the one meeting forum to fetch.
 */
namespace PrivaVia.Product.F2.Common.MeetingOrganizer
{
    public class GetMeetingForumArgs
    {
        public long Id;
    }
}
