/*
 * Command pairing a case id with the URL of the F2 case to update.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class UpdateF2CaseCommand
    {
        public Guid SagId { get; set; }
        public string CaseUrl { get; set; }
    }
}
