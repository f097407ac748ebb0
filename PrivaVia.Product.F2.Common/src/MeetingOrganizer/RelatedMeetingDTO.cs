/*
 * Identifies a related meeting by id and meeting type.
 */
namespace PrivaVia.Product.F2.Common.MeetingOrganizer
{
    public class RelatedMeetingDTO
    {
        public long MeetingId { get; set; }

        public MeetingType MeetingType { get; set; }
    }
}
