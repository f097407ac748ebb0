/*
 * Filters agenda items down to those marked open; the result is a new list and the input list is
 * not changed.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Utility;
using PrivaVia.Database.Generic;

namespace PrivaVia.Product.F2.Common.MeetingOrganizer
{
    public class MeetingHelper
    {
        public static List<AgendaItem> GetOpenAgendaItems(List<AgendaItem> allAgendaItems)
        {
            return allAgendaItems.Where(item => item.ConfidentialityType == AgendaItemConfidentiality.Open).ToList();
        }
    }
}
