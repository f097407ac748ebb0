/*
 * Two dossier location operations: remove a dossier from the user's own outbox, and read a
 * dossier's location status.
 */
using PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Product.F2.Common.SharedServices
{
    public interface IDossierLocationService
    {
        void RemoveDossierFromMyOutbox(RemoveDossierFromMyOutboxArgs args);

        DossierLocationStatusDTO GetDossierLocationStatus(DossierLocationStatusArgs args);
    }
}
