/*
 * Carries the dossier node ids that an extraction returns, as longs.
 */
using System.Collections.Generic;

namespace PrivaVia.F2.CSearch.Common
{
    public class ExtractedDossierNodeIdsDTO
    {
        public List<long> Dossiers { get; set; }
    }
}
