/*
 * Builds extra SQL filter conditions on organisation type flags. Each flag that has a value adds
 * one "and alias.Flag=1" or "=0" clause, and each null flag adds nothing.
 */
namespace PrivaVia.Product.F2.Common.Party
{
    // These args are based on f2's OrganisationType
    public class OrganizationTypeArgs
    {
        public bool? IsRestricted { get; set; }
        public bool? IsExternal { get; set; }
        public bool? IsPrivate { get; set; }
        public bool? IsContactGroup { get; set; }
        public bool? IsAuthority { get; set; }
        public bool? IsTopOrganizationType { get; set; }
        public bool? IsOperational { get; set; }
        public bool? IsAccessGroup { get; set; }
        public bool? IsTeam { get; set; }
        public bool? IsDecentral { get; set; }

        /// <summary>
        /// Callers pass only flags that have a value, so .Value does not throw here.
        /// </summary>
        private char Bool2Char(bool? b)
        {
            return b.Value ? '1' : '0';
        }

        /// <summary>
        /// For example, orgType "ot" with IsExternal=true and IsTeam=false gives "and
        /// ot.IsExternal=1 and ot.IsTeam=0 ". With all flags null it returns an empty string. The
        /// alias is inserted as given, and the clause order is fixed.
        /// </summary>
        public string AndIsTheRightOrgTypeSqlString(string orgType)
        {
            return (IsRestricted.HasValue ? $"and {orgType}.IsRestricted={Bool2Char(IsRestricted)} " : "") +
                (IsExternal.HasValue ? $"and {orgType}.IsExternal={Bool2Char(IsExternal)} " : "") +
                (IsPrivate.HasValue ? $"and {orgType}.IsPrivate={Bool2Char(IsPrivate)} " : "") +
                (IsContactGroup.HasValue ? $"and {orgType}.IsContactGroup={Bool2Char(IsContactGroup)} " : "") +
                (IsAuthority.HasValue ? $"and {orgType}.IsAuthority={Bool2Char(IsAuthority)} " : "") +
                (IsTopOrganizationType.HasValue ? $"and {orgType}.IsTopOrganizationType={Bool2Char(IsTopOrganizationType)} " : "") +
                (IsOperational.HasValue ? $"and {orgType}.IsOperational={Bool2Char(IsOperational)} " : "") +
                (IsAccessGroup.HasValue ? $"and {orgType}.IsAccessGroup={Bool2Char(IsAccessGroup)} " : "") +
                (IsTeam.HasValue ? $"and {orgType}.IsTeam={Bool2Char(IsTeam)} " : "") +
                (IsDecentral.HasValue ? $"and {orgType}.IsDecentral={Bool2Char(IsDecentral)} " : "");
        }
    }
}
