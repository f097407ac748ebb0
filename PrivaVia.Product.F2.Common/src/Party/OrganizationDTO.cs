/*
 * Holds an organization's identity, parent link, status flags and contact data. The copy
 * constructor takes each of this class's own properties from another instance. Anything inherited
 * from GenericBase is not copied by it.
 */
namespace PrivaVia.Product.F2.Common.Party
{
    public class OrganizationDTO : GenericBase
    {
        public string Title { get; set; }

        public long? ParentId { get; set; }

        public long Id { get; set; }

        public string CVRCPR { get; set; }

        public bool IsActive { get; set; }

        public string Email { get; set; }

        public bool IsAuthority { get; set; }

        public bool IsTopOrganization { get; set; }

        public string Synchronizationkey { get; set; }

        public bool HasItems { get; set; }

        public OrganizationDTO() { }

        /// <summary>
        /// The source must not be null; values are assigned as they are, so string references are
        /// shared with it.
        /// </summary>
        public OrganizationDTO(OrganizationDTO copy)
        {
            Title = copy.Title;
            ParentId = copy.ParentId;
            Id = copy.Id;
            CVRCPR = copy.CVRCPR;
            IsActive = copy.IsActive;
            IsAuthority = copy.IsAuthority;
            IsTopOrganization = copy.IsTopOrganization;
            Email = copy.Email;
            Synchronizationkey = copy.Synchronizationkey;
            HasItems = copy.HasItems;
        }
    }
}
