/*
 * Reports which dossier node ids were moved to the bin and the error messages that were collected.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Dossiers
{
    public class PutDossiersInBinResult : IDossierMultiOperationResult
    {
        public List<long> AffectedDossierNodeIds { get; set; }
        public List<string> ErrorMessages { get; set; }
    }
}
