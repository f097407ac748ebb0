/*
 * Reply keyed by SagId returning the open-case URL and a failure flag.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class GetOpenCaseUrlSucceeded : IHasError
    {
        public Guid SagId { get; set; }
        public string OpenCaseUrl { get; set; }

        public bool HasError { get; set; }
    }
}
