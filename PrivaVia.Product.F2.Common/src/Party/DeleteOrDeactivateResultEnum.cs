/*
 * Outcome of a delete-or-deactivate request: skipped, deactivated or deleted.
 */
namespace PrivaVia.Product.F2.Common.Party {
    public enum DeleteOrDeactivateResultEnum {
        Skipped,
        Deactivated,
        Deleted
    }
}
