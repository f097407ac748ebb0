/*
 * Reply keyed by SagId returning the case-creation URL and a failure flag.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class GetCreateF2CaseUrlSucceeded : IHasError
    {
        public Guid SagId { get; set; }
        public string CreateCaseUrl { get; set; }

        public bool HasError { get; set; }
    }
}
