/*
 * Holds the single shared/not-shared answer for a dossier query.
 */
namespace PrivaVia.Product.F2.Common.Dossiers
{
    public class IsDossierSharedResult
    {
        public bool IsShared { get; set; }
    }
}
