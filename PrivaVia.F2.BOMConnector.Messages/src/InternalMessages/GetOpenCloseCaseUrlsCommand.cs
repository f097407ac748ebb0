/*
 * Command pairing a case id with a case URL, for open and close URLs.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class GetOpenCloseCaseUrlsCommand
    {
        public Guid SagId { get; set; }
        public string CaseUrl { get; set; }
    }
}
