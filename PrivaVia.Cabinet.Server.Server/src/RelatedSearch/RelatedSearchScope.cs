/*
 * Related search scope; CaseOrDossier is 0, so it is the default value.
 */
namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{
    public enum RelatedSearchScope
    {
        CaseOrDossier,
        Dossier,
        Case
    }
}
