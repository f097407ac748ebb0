namespace PrivaVia.Product.F2.Common.Impersonation
{
    /// <summary>
    /// The right to handle approvals on behalf of the user with UserId (staff StaffId).
    /// </summary>
    public class OnBehalfOfApprovalsAccessRight
    {
        public int StaffId { get; }
        public int UserId { get; }

        public OnBehalfOfApprovalsAccessRight(int staffId, int userId)
        {
            StaffId = staffId;
            UserId = userId;
        }
    }
}
