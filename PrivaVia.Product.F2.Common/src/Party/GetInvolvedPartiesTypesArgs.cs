/*
 * Doc ids of the parties whose involved party types are looked up.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Party
{
    public class GetInvolvedPartiesTypesArgs
    {
        public List<int> PartyDocIds { get; set; }
    }
}
