/*
 * Case-creation reply keyed by SagId, returning the case URL, the URL for creating matters, the
 * open-case URL, the case number and a failure flag.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class CreateF2CaseSucceeded : IHasError
    {
        public Guid SagId { get; set; }
        public string CaseUrl { get; set; }
        public string CreateMatterUrl { get; set; }
        public string OpenCaseUrl { get; set; }
        public string CaseNumber { get; set; }

        public bool HasError { get; set; }
    }
}
