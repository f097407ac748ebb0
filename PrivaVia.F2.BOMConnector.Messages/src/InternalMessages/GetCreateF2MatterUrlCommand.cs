/*
 * Command asking for matter-creation URLs for one application, from a given URL.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class GetCreateF2MatterUrlCommand
    {
        public Guid AnsoegningId { get; set; }
        public string CreateMatterUrl { get; set; }
    }
}
