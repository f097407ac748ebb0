/*
 * Reply keyed by AnsoegningId returning two creation URLs, one for submission matters and one for
 * response matters, plus a failure flag.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class GetCreateF2MatterUrlSucceeded : IHasError
    {
        public Guid AnsoegningId { get; set; }
        public string CreateSubmissionMatterUrl { get; set; }
        public string CreateResponseMatterUrl { get; set; }

        public bool HasError { get; set; }
    }
}
