/*
 * Holds one dossier node id and the cases to check for copies of it.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Dossiers
{
    public class CheckCasesForExistingCopiesArgs
    {
        public long DossierNodeId { get; set; }
        public List<SimpleCase> Cases { get; set; }
    }
}
