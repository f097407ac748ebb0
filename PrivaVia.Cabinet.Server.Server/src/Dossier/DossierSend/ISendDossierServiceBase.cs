/*
 * Shared send contract that exposes a send validation step and the implementation's dossier type.
 */
using PrivaVia.Product.F2.Common;


namespace PrivaVia.Cabinet.Server.Server.Dossier.DossierSend
{
    public interface ISendDossierServiceBase
    {
        void ValidateForSend(ValidateForSendArgs args);

        DossierTypes DossierType { get; }
    }
}
