/*
 * Carries the flag that selects forums for administration.
 */
namespace PrivaVia.Product.F2.Common.MeetingOrganizer
{
    public class GetMeetingForumsArgs
    {
        public bool ForAdministration;
    }
}
