/*
 * Specialises a meeting component as minutes with an in-memory list of minutes items. Both
 * constructors set ComponentType to Minutes and start with an empty item list.
 */
using System.Collections.Generic;
using PrivaVia.Database.Generic;

namespace PrivaVia.Product.F2.Common.MeetingOrganizer
{
    [Relation(null)]
    public class Minutes : MeetingComponent
    {
        [Mapping(Field.Ignored)]
        public List<MinutesItem> MinutesItems { get; set; }

        public Minutes()
        {
            ComponentType = MeetingComponentType.Minutes;
            MinutesItems = new List<MinutesItem>();
        }

        /// <summary>
        /// ComponentType is set after the base copy, so it is Minutes whatever the source had.
        /// </summary>
        public Minutes(MeetingComponent meetingComponent)
            : base(meetingComponent)
        {
            ComponentType = MeetingComponentType.Minutes;
            MinutesItems = new List<MinutesItem>();
        }
    }
}
