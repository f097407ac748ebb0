/*
 * Contract that adds parties taken from an email to a dossier and matches them by domain, taking
 * sender details, a node access update action and user info.
 */
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.F2.Services
{
    public interface IPartyCreatingAndMatchingService
    {
        void AddEmailPartiesAndPerformDomainMatching(
            F2Dossier dossier,
            SimpleEmail simpleEmail,
            string senderMail,
            string senderName,
            EsdhPartyHandler.UpdateDossierNodeAccesAction updateDossierNodeAccesAction,
            EsdhUserInfo uinf);
    }
}
