/*
 * Names the dossiers to attach, the node id of the dossier they go into, and whether only a
 * metadata PDF is wanted.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Dossiers
{
    public class AttachDossiersToF2DossierArgs
    {
        public List<DossierMassOperationArgs> DossiersToAttach { get; set; }

        public long AttachToDossierNodeId { get; set; }

        public bool OnlyMetadataPdf { get; set; }
    }
}
