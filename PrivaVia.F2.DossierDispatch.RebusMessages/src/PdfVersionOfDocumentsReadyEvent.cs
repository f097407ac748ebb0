/*
 * Message type carrying one settable long dossier node identifier.
 */
namespace PrivaVia.F2.DossierDispatch.RebusMessages
{
    public class PdfVersionOfDocumentsReadyEvent
    {
        public long DossierNodeId { get; set; }
    }
}
