namespace PrivaVia.Product.F2.Common.Navigation
{
    /// <summary>
    /// Options choosing which organizations the navigation returns.
    /// </summary>
    public class NavigationOrganizationsArgs
    {

        /// <summary>
        /// Indicates whether to return organizations for SubTreeReferenceOrgId instead of organizations for the logged in user.
        /// </summary>
        public bool OnlyCurrentUnitAndSubUnits { get; set; }

        /// <summary>
        /// Should organizations for the authorityorganization for the current selected organization be returned or not is indicated here.
        /// The authority organization for the selected organization is the authoritica organization for the current user, if the logged in person is an employee.
        /// </summary>
        public bool IncludeOwnAuthority { get; set; }

        /// <summary>
        /// Should organizations for the selected organization be included or not.
        /// </summary>
        public bool IncludeSelectedAuthority { get; set; }

        /// <summary>
        /// Indicates whether organizations for other authorityorganizations should be returned or not, 
        /// for instance if the logged in person represents more than one authortitative organization
        /// </summary>
        public bool IncludeOtherAuthorities { get; set; }

        /// <summary>
        /// IncludeExternal, IncludePrivate and IncludeInactive filter the kinds of organization
        /// returned.
        /// </summary>
        public bool IncludeExternal { get; set; }
        public bool IncludePrivate { get; set; }
        public bool IncludeInactive { get; set; }

        /// <summary>
        /// Reference organization used when OnlyCurrentUnitAndSubUnits is true.
        /// </summary>
        public int? SubTreeReferenceOrgId { get; set; }

        /// <summary>
        /// Indicates whether the user has the right to define new parties (new organizations) in the UI
        /// </summary>
        public bool AllowCreateNewParty { get; set; }

        /// <summary>
        /// Defaults: the user's own, other, external and private organizations are included;
        /// inactive ones and the selected authority are not, and creating new parties is allowed.
        /// </summary>
        public NavigationOrganizationsArgs()
        {
            OnlyCurrentUnitAndSubUnits = false;
            IncludeExternal = true;
            IncludePrivate = true;
            IncludeOwnAuthority = true;
            IncludeSelectedAuthority = false;
            IncludeOtherAuthorities = true;
            IncludeInactive = false;
            AllowCreateNewParty = true;
        }
    }
}
