/*
 * Groups meetings under an optional year and starts with an empty meeting list.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.MeetingOrganizer
{
    public class MeetingYear
    {
        public int? Year { get; set; }

        public List<Meeting> Meetings { get; set; }

        public MeetingYear()
        {
            Meetings = new List<Meeting>();
        }
    }
}
