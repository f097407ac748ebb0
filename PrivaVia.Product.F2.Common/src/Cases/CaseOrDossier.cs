/*
 * Distinguishes a Dossier (0) from a Case (1).
 */
namespace PrivaVia.Product.F2.Common.Cases
{
    public enum CaseOrDossier
    {
        Dossier,
        Case
    }
}
