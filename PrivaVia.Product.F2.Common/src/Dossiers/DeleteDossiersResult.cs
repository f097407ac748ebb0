/*
 * Reports which dossier node ids a multi-dossier delete affected, plus any error messages as text.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Dossiers
{
    public class DeleteDossiersResult : IDossierMultiOperationResult
    {
        public List<long> AffectedDossierNodeIds { get; set; }

        public List<string> ErrorMessages { get; set; }
    }
}
