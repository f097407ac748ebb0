/*
 * Command pairing a case id with the URL used to create the F2 case.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class CreateF2CaseCommand
    {
        public Guid SagId { get; set; }
        public string CreateCaseUrl { get; set; }
    }
}
