/*
 * Carries two sets of CPR numbers, one to add and one to delete. The constructor creates both sets
 * empty, so callers can add to them directly, and duplicate numbers are ignored.
 */
#pragma warning restore 1591

using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.CPR
{
    public class CPRNumbersForSubscriptionServiceDTO
    {

        public HashSet<string> CPRNumbersToBeAdded { get; set; }
        public HashSet<string> CPRNumbersToBeDeleted { get; set; }

        public CPRNumbersForSubscriptionServiceDTO()
        {
            CPRNumbersToBeAdded = new HashSet<string>();
            CPRNumbersToBeDeleted = new HashSet<string>();
        }

    }
}
