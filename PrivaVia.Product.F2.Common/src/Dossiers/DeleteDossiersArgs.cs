/*
 * Lists the node ids of the dossiers to delete in one multi-dossier operation.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Dossiers
{
    public class DeleteDossiersArgs : IDossierMultiOperationArgs
    {
        public List<long> DossierNodeIds { get; set; }
    }
}
