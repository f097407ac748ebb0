/*
 * Request to read one application, identified only by its AnsoegningId.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.BOMMessages
{
    public class BOMLaesAnsoegningRequest
    {
        public Guid AnsoegningId { get; set; }
    }
}
