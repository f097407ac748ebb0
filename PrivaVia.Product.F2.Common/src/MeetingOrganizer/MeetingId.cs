/*
 * Gives a meeting id its own type by deriving from Identity<long>.
 */
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.MeetingOrganizer
{
    public class MeetingId : Identity<long>
    {
        public MeetingId(long id) : base(id)
        {
        }
    }
}
