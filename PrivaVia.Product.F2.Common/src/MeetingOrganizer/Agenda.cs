/*
 * Holds the agenda of a meeting as a meeting component with its list of agenda items. Either
 * constructor tags the component as an agenda and starts with an empty item list, so AgendaItems
 * is never null after construction.
 */
using System.Collections.Generic;
using PrivaVia.Database.Generic;

namespace PrivaVia.Product.F2.Common.MeetingOrganizer
{
    [Relation]
    public class Agenda : MeetingComponent
    {
        public Agenda()
        {
            this.ComponentType = MeetingComponentType.Agenda;
            AgendaItems = new List<AgendaItem>();
        }

        public Agenda(MeetingComponent meetingComponent)
            : base(meetingComponent)
        {
            this.ComponentType = MeetingComponentType.Agenda;
            AgendaItems = new List<AgendaItem>();
        }

        /// <summary>
        /// The list is excluded from the field mapping, so its items have to be filled and stored
        /// separately from the agenda itself.
        /// </summary>
        [Mapping(Field.Ignored)]
        public List<AgendaItem> AgendaItems { get; set; }
    }
}
