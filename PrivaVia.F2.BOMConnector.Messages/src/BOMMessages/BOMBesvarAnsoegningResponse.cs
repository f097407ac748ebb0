/*
 * Reply keyed by AnsoegningId that returns the new BesvarelseID plus the IHasError failure flag.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.BOMMessages
{
    public class BOMBesvarAnsoegningResponse : IHasError
    {
        public Guid AnsoegningId { get; set; }
        public Guid BesvarelseID { get; set; }

        public bool HasError { get; set; }
    }
}
