/*
 * Carries the input for a mass keyword operation: the keywords to add and a list of further
 * dossier operation arguments they attach to.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.DossierOperations
{
    public class AddDossierKeywordsArgs : DossierMassOperationArgs
    {
        public System.Collections.Generic.List<DossierMassOperationArgs> DossiersToAttach { get; set; }

        public System.Collections.Generic.List<KeyWord> Keywords { get; set; }
    }
}
