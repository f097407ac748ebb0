/*
 * Matter-creation reply keyed by AnsoegningId: whether the case is closed, the matter URL, the URL
 * for adding documents and a failure flag.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class CreateF2MatterSucceeded : IHasError
    {
        public Guid AnsoegningId { get; set; }
        public bool CaseIsClosed { get; set; }
        public string MatterUrl { get; set; }
        public string CreateDocumentUrl { get; set; }

        public bool HasError { get; set; }
    }
}
