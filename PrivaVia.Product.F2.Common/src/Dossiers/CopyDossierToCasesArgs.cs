using System.Collections.Generic;
using static PrivaVia.Product.F2.Common.Versions;

namespace PrivaVia.Product.F2.Common.Dossiers
{
    /// <summary>
    /// Batch request that copies one dossier into several cases; both lists start empty rather than
    /// null.
    /// </summary>
    public class CopyDossierToCasesArgs
    {
        public string DossierTitle { get; set; }

        public long DossierNodeId { get; set; }

        /// <summary>
        /// 0-based index of document from an <see cref="DocumentListRequest"/>.
        /// </summary>
        public long DocumentNumber { get; set; }

        public List<CopyDossierToCaseArgs> CopyArgs { get; set; }

        /// <summary>
        /// F2 node ids of the cases where we should not check for previous copies. These are cases explicitly selected by the user.
        /// </summary>
        public List<long> IgnorePreviousCopyCases { get; set; }

        public CopyDossierToCasesArgs()
        {
            CopyArgs = new List<CopyDossierToCaseArgs>();
            IgnorePreviousCopyCases = new List<long>();
        }
    }
}
