/*
 * Tells whether unsaved autosave changes belong to a dossier document or to an approval document.
 */
namespace PrivaVia.Product.F2.Common.Autosave
{
    public enum UnsavedChangesType
    {
        DossierDocument,

        ApprovalDocument
    }
}
