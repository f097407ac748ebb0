/*
 * Command to register a responsible party and organization, both optional numbers, on a matter URL
 * for one application.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class RegisterResponsibleCommand
    {
        public Guid AnsoegningId { get; set; }
        public string MatterUrl { get; set; }
        public int? ResponsiblePartyNo { get; set; }
        public int? ResponsibleOrganizationNo { get; set; }
    }
}
