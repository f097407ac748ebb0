/*
 * Command pairing a case id with a case URL, to look up its open-case URL.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class GetOpenCaseUrlCommand
    {
        public Guid SagId { get; set; }
        public string CaseUrl { get; set; }
    }
}
