/*
 * Send contract split into separate calls: updating a dossier from dispatch arguments, checking
 * whether it can be sent cleaned or as PDF, and sending it asynchronously.
 */
using System.Threading.Tasks;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.Dossier.DossierSend
{
    public interface IStepwiseDispatchService : ISendDossierServiceBase
    {
        void UpdateBeforeSend(SendWithCheckArgs dispatchArgs, F2Dossier dossier);
        CanResult CanSendAsCleaned(F2Dossier dossier);

        CanResult CanSendAsPdf(F2Dossier dossier);

        Task Send(F2Dossier dossier);
    }
}
