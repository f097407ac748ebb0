/*
 * Carries a flattened view of an agenda item (id, title, meeting id, number and its documents);
 * the constructor starts Documents as an empty list so it is never null on creation.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.MeetingOrganizer
{
    public class AgendaItemRestResource
    {
        public long Id { get; set; }
        public string Title { get; set; }
        public long MeetingId { get; set; }
        public int Number { get; set; }
        public List<Document> Documents { get; set; }

        public AgendaItemRestResource()
        {
            Documents = new List<Document>();
        }
    }
}
