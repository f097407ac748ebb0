/*
 * Send request for a dossier: whether to close it, the default attachment format, a
 * metadata-removed flag, and optional send-with-check arguments.
 */
using PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Product.F2.Common.Dossiers
{
    public class SendDossierArgs
    {
        public long DossierNodeId { get; set; }
        public bool CloseDossier { get; set; }
        public DocumentAttachmentFormat DefaultAttachmentFormat { get; set; }
        public bool MetadataHaveBeenRemoved { get; set; }

        public SendWithCheckArgs OptionalArgs { get; set; }
    }
}
