namespace PrivaVia.Product.F2.Common.Party
{
    /// <summary>
    /// Party DTO used for returing the new/updated organization.
    /// </summary>
    public class UndeleteOrReactivateOrganizationDTO
    {
        /// <summary>
        /// True - if the action succeeded
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// The undeleted/activated organization
        /// </summary>
        public EsdhParty UpdatedOrganization { get; set; }
    }
}
