/*
 * One item of a polling reply: a case id, an application id and a timestamp.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.Data
{
    public class BOMBesked
    {
        public Guid SagId { get; set; }
        public Guid AnsoegningId { get; set; }
        public DateTime Tidspunkt { get; set; }
    }
}
