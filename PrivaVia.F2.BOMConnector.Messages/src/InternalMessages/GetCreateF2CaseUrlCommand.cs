/*
 * Command asking for the case-creation URL for one case id.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class GetCreateF2CaseUrlCommand
    {
        public Guid SagId { get; set; }
    }
}
