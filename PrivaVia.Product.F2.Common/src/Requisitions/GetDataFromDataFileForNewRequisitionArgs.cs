/*
 * Carries one dossier node id; the parameterless constructor is marked obsolete and kept for
 * serializers.
 */
using System;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    public class GetDataFromDataFileForNewRequisitionArgs
    {
        public long DossierNodeId { get; set; }

        [Obsolete("For serialization only")]
        public GetDataFromDataFileForNewRequisitionArgs()
        {
        }

        public GetDataFromDataFileForNewRequisitionArgs(long dossierNodeId)
        {
            DossierNodeId = dossierNodeId;
        }
    }
}
