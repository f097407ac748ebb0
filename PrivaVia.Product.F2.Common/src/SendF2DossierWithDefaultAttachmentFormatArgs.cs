/*
 * Plain settable argument bag: the dossier node id, a close flag, the attachment format and an
 * external-requisition flag.
 */
using PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Product.F2.Common
{
    public class SendF2DossierWithDefaultAttachmentFormatArgs
    {
        public long DossierNodeId { get; set; }
        public bool CloseDossier { get; set; }
        public DocumentAttachmentFormat DocumentAttachmentFormat { get; set; }
        public bool ExternalRequisition { get; set; }
    }
}
