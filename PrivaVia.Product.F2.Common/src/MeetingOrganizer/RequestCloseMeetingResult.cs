/*
 * Returns the optional mass operation id from a request to close a meeting.
 */
namespace PrivaVia.Product.F2.Common.MeetingOrganizer
{
    public class RequestCloseMeetingResult
    {
        public long? MassOperationId { get; set; }
    }
}
