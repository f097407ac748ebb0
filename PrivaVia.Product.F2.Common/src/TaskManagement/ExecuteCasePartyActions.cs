/*
 * Lists case-party execution actions; members have no explicit values, so they number from zero
 * and Default is 0.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public enum ExecuteCasePartyActions
    {
        Default,
        GiveMoreInfo,
        GetAssignedParties,

        // Input forced definitions
        ExecuteOne,
        ContinueWithSelectedParty,
        CancelSelectingParties
    }
}
