/*
 * Implements IPartyCreatingAndMatchingService by forwarding every argument to the static
 * EsdhPartyHandler.AddEmailPartiesAndPerformDomainMatching, keeping no state and adding no logic
 * of its own.
 */
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.F2.Services
{
    public class EmailPartiesCreatingAndMatchingService : IPartyCreatingAndMatchingService
    {
        public void AddEmailPartiesAndPerformDomainMatching(F2Dossier dossier, SimpleEmail simpleEmail, string senderMail, string senderName, EsdhPartyHandler.UpdateDossierNodeAccesAction updateDossierNodeAccesAction, EsdhUserInfo uinf)
        {
            EsdhPartyHandler.AddEmailPartiesAndPerformDomainMatching(dossier, simpleEmail, senderMail, senderName, updateDossierNodeAccesAction, uinf);
        }
    }
}
