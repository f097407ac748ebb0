/*
 * Request for dispatch information, identified only by the dossier node id.
 */
namespace PrivaVia.Product.F2.Common.DigitalMail;
public class DigitalMailGetDispatchInfoArgs
{
    public long DossierNodeId { get; set; }
}
