/*
 * Carries a case's parties with its node id and last update time; the constructor starts Parties
 * as an empty list rather than null.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Cases
{
    public class CaseInvolvedPartiesDTO
    {
        public List<EsdhParty> Parties { get; set; }

        public DateTime LastUpdated { get; set; }

        public long CaseNodeId { get; set; }

        public CaseInvolvedPartiesDTO()
        {
            Parties = new List<EsdhParty>();
        }
    }
}
