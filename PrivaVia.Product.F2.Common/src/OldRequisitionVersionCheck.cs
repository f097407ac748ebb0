/*
 * Result of checking an older requisition version. OK is 0, and each other member names a reason
 * the check failed.
 */
namespace PrivaVia.Product.F2.Common
{
    public enum OldRequisitionVersionCheck
    {
        OK,
        Deleted,
        NewerDossierExists,
        NoAccess,
        NotSeen,
        AlreadyCompleted
    }
}
