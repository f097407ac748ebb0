namespace PrivaVia.Product.F2.Common.NgDP
{
    /// <summary>
    /// Request asking whether a sender may send digital mail as mandatory.
    /// </summary>
    public class GetSendAsMandatoryAllowedArgs
    {
        public int SenderDocId { get; set; }

        // Needed to find unit in which employee is employed, if the sender is an employee.
        public int? SenderMembershipId { get; set; }

        [System.Obsolete("For serialization only!")]
        public GetSendAsMandatoryAllowedArgs()
        {
            // Needed for serialization! Do not use...
        }

        /// <summary>
        /// The second argument is stored in SenderMembershipId; it may be null when the sender is
        /// not an employee.
        /// </summary>
        public GetSendAsMandatoryAllowedArgs(int senderDocId, int? senderOrganizationId)
        {
            SenderDocId = senderDocId;
            SenderMembershipId = senderOrganizationId;
        }
    }
}
