/*
 * Reports the restored dossier node ids and the error messages, and can merge in another result of
 * the same kind.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Dossiers
{
    public class RestoreDossiersFromBinResult : IDossierMultiOperationResult
    {
        public List<long> AffectedDossierNodeIds { get; set; }
        public List<string> ErrorMessages { get; set; }

        /// <summary>
        /// Appends the other result's lists to this one's. All four lists must be non-null, and the
        /// other result itself is left unchanged.
        /// </summary>
        public void Combine(RestoreDossiersFromBinResult other)
        {
            AffectedDossierNodeIds.AddRange(other.AffectedDossierNodeIds);
            ErrorMessages.AddRange(other.ErrorMessages);
        }
    }
}
