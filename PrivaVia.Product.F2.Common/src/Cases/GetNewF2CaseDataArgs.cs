/*
 * Input for fetching new-case data; the current dossier id may be null.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Cases
{
    public class GetNewF2CaseDataArgs
    {
        public long? CurrentDossierNodeId { get; set; }

        public List<int> SenderDocIds { get; set; }
    }
}
