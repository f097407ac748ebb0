/*
 * Adds nothing to the general external link result; it gives the dossier case its own type.
 */
namespace PrivaVia.Product.F2.Common.Dossiers
{
    public class GetExternalDossierLinkResult : Links.GetExternalLinkResult
    {
    }
}
