/*
 * Result of a publish: the recipient parties and a share id. The constructor starts Recipients as
 * an empty list, so callers can add to it without a null check.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.F2Manager
{
    public class F2ManagerPublishResult
    {
        public List<EsdhParty> Recipients { get; set; }
        public long CShareId { get; set; }

        public F2ManagerPublishResult()
        {
            Recipients = new List<EsdhParty>();
        }
    }
}
