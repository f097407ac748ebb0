/*
 * Lists the dossier node ids to move to the bin, through the multi-operation arguments interface.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Dossiers
{
    public class PutDossiersInBinArgs : IDossierMultiOperationArgs
    {
        public List<long> DossierNodeIds { get; set; }
    }
}
