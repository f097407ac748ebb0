/*
 * Adds nothing to the general external link arguments; it gives the dossier case its own type.
 */
namespace PrivaVia.Product.F2.Common.Dossiers
{
    public class GetExternalDossierLinkArgs : Links.GetExternalLinkArgs
    {
    }
}
