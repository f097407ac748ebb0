namespace PrivaVia.Product.F2.Common.SecurityGroups
{
    /// <summary>
    /// The result returned by the CreateSecurityGroup function
    /// </summary>
    public class CreateSecurityGroupResult
    {
        /// <summary>
        /// the esdh party created for the security group.
        /// </summary>
        public EsdhParty GroupAsEsdhParty { get; set; }

        /// <summary>
        /// The id of the security group.
        /// </summary>
        public int GroupDocId => GroupAsEsdhParty.DocId.Value;

        /// <summary>
        /// The id of the access group only, as
        /// each group is one access group.
        /// </summary>
        public int AccessGroupId { get; set; }

        /// <summary>
        /// The ID of the trust.
        /// </summary>
        public int TrustId { get; set; }

        /// <summary>
        /// Prevent creation with default parameters.
        /// </summary>
        private CreateSecurityGroupResult()
        {
        }

        /// <summary>
        /// Initializes the argument.
        /// </summary>
        public CreateSecurityGroupResult(EsdhParty groupAsEsdhParty, int accessGroupId, int trustId)
        {
            // GroupDocId reads GroupAsEsdhParty.DocId.Value, so a null party or a party without a
            // DocId makes that getter throw.
            GroupAsEsdhParty = groupAsEsdhParty;
            AccessGroupId = accessGroupId;
            TrustId = trustId;
        }
    }
}
