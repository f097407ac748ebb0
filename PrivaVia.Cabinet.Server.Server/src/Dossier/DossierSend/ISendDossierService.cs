/*
 * Extends the base send contract with one call that updates a dossier and sends it to the given
 * sender and receivers.
 */
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.Dossiers;

namespace PrivaVia.Cabinet.Server.Server.Dossier.DossierSend
{
    public interface ISendDossierService : ISendDossierServiceBase
    {
        SendDossierResult UpdateAndSend(SendWithCheckArgs args, F2Dossier dossier, SenderAndReceivers senderAndReceivers);
    }
}
