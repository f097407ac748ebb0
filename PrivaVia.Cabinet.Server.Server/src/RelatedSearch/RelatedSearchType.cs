/*
 * Kinds of item a related search targets, numbered 0 to 3.
 */
namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{
    public enum RelatedSearchType
    {
        Dossier,
        Case,
        Document,
        Requsition
    }
}
