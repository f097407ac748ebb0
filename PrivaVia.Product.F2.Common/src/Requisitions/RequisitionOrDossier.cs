/*
 * Two-way choice telling whether an item is a requisition or a dossier.
 */
namespace PrivaVia.Product.F2.Common.Requisitions
{
    public enum RequisitionOrDossier
    {
        Requisition,
        Dossier
    }
}
