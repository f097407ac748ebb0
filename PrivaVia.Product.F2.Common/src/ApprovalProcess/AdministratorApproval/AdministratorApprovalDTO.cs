/*
 * Defines the data exchanged around administrator approval: a named template, the results of
 * linking templates to units, roles or privileges, and controlled memberships.
 * ControlledMembership wraps a MembershipObject. Each of its two subclasses supplies the template
 * id set on it, localized title and body texts for the approval dossier, and the exception to
 * throw for that kind of control. The result classes wrap lists and implement the matching
 * IContain interfaces. Their public constructors reject null lists but accept empty ones.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval.Interfaces;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval
{
    public sealed class AdministratorApprovalTemplateDTO
    {
        public long Id { get; set; }
        public string Name { get; set; }

        [Obsolete("For serialization only!")]
        public AdministratorApprovalTemplateDTO() { }

        public AdministratorApprovalTemplateDTO(long id, string name)
        {
            Id = id;
            // Name must not be null, but Id is not checked; the obsolete constructor leaves Name
            // null, so ToString then returns null.
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public override string ToString() => Name;
    }

    /// <summary>
    /// XmlInclude registers both subclasses so XmlSerializer can write and read them where a
    /// ControlledMembership is expected.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ControlledRoleMembership))]
    [XmlInclude(typeof(ControlledUnitMembership))]
    public abstract class ControlledMembership
    {
        /// <summary>
        /// Set by the constructor or a serializer; the subclasses' dossier texts dereference it, so
        /// it must be non-null before they are called.
        /// </summary>
        public MembershipObject Membership { get; set; }
        public abstract long GetApprovalProcessTemplateId();
        public abstract void ThrowException(MembershipObject membership);
        public abstract string ApprovalDossierTitle(string userName);
        public abstract string ApprovalDossierText(string userName, string currentUser);

        /// <summary>
        /// Parameterless constructors here and in the subclasses let serializers create instances
        /// before setting Membership.
        /// </summary>
        public ControlledMembership() { }

        public ControlledMembership(MembershipObject membership)
        {
            Membership = membership;
        }
    }

    [Serializable]
    public partial class ControlledRoleMembership : ControlledMembership
    {
        /// <summary>
        /// Each use of _ reads FileLocalizer.Default anew and invokes its Localize with a format
        /// string and arguments.
        /// </summary>
        private static LocalizeFormatDelegate _ => FileLocalizer.Default.Localize;

        public ControlledRoleMembership() : base()
        {
        }

        public ControlledRoleMembership(MembershipObject membership) : base(membership)
        {
        }

        /// <summary>
        /// The template of the role under control, set by the server when it finds the role controlled.
        /// </summary>
        public long ApprovalProcessTemplateId { get; set; }

        public override long GetApprovalProcessTemplateId() => ApprovalProcessTemplateId;

        /// <summary>
        /// Arguments map as {0} current user, {1} trust name, {2} user name and {3} organization
        /// title; {1} appears twice, so for trust 'Clerk' both mentions read 'Clerk'.
        /// </summary>
        public override string ApprovalDossierText(string userName, string currentUser) =>
            _("The administrator '{0}' wishes to add the role '{1}' to '{2}' in the unit '{3}'. Adding the role '{1}' to a user requires an approval. The role will be added upon final approval.",
                        currentUser, Membership.TrustName, userName, Membership.OrganizationTitle);

        public override string ApprovalDossierTitle(string userName) =>
            _("Approval of the role '{0}' for '{1}'", Membership.TrustName, userName);

        /// <summary>
        /// Throws for the membership passed in, not for the Membership property.
        /// </summary>
        public override void ThrowException(MembershipObject membership) => throw new RoleUnderControlException(membership);
    }

    [Serializable]
    public partial class ControlledUnitMembership : ControlledMembership
    {
        private static LocalizeFormatDelegate _ => FileLocalizer.Default.Localize;

        public ControlledUnitMembership() : base()
        {
        }

        public ControlledUnitMembership(MembershipObject membership) : base(membership)
        {
        }

        /// <summary>
        /// The template of the unit under control, set by the server when it finds the unit controlled.
        /// </summary>
        public long ApprovalProcessTemplateId { get; set; }

        public override long GetApprovalProcessTemplateId() => ApprovalProcessTemplateId;

        public override string ApprovalDossierText(string userName, string currentUser) =>
            _("The administrator '{0}' wishes to add the role '{1}' to '{2}' in the unit {3}. Adding a role in '{3}' requires an approval. The role will be added upon final approval.",
                        currentUser, Membership.TrustName, userName, Membership.OrganizationTitle);

        /// <summary>
        /// Unlike the role variant, the title names the organization rather than the trust.
        /// </summary>
        public override string ApprovalDossierTitle(string userName) =>
            _("Approval of role in the unit '{0}' for '{1}'", Membership.OrganizationTitle, userName);

        /// <summary>
        /// Signals a controlled unit with JobUnitUnderControlException, where the role variant uses
        /// RoleUnderControlException.
        /// </summary>
        public override void ThrowException(MembershipObject membership) => throw new JobUnitUnderControlException(membership);
    }

    /// <summary>
    /// The constructor throws ArgumentNullException on a null list, but the public setter accepts
    /// any value afterwards.
    /// </summary>
    public sealed class AddAdministratorApprovalTemplateForUnitResult : IContainUnitsWithAdministatorApproval
    {
        public List<UnitWithAdministratorApprovalTemplateDTO> Units { get; set; }

        [Obsolete("For serialization only!")]
        public AddAdministratorApprovalTemplateForUnitResult() { }

        public AddAdministratorApprovalTemplateForUnitResult(List<UnitWithAdministratorApprovalTemplateDTO> units) =>
            Units = units ?? throw new ArgumentNullException(nameof(units));
    }

    public sealed class AddAdministratorApprovalTemplateForRoleResult : IContainRolesWithAdministratorApproval
    {
        public List<RoleWithAdministratorApprovalTemplateDTO> Roles { get; set; }

        [Obsolete("For serialization only!")]
        public AddAdministratorApprovalTemplateForRoleResult() { }

        public AddAdministratorApprovalTemplateForRoleResult(List<RoleWithAdministratorApprovalTemplateDTO> roles) =>
            Roles = roles ?? throw new ArgumentNullException(nameof(roles));
    }

    public sealed class AddAdministratorApprovalTemplateForPrivilegeResult : IContainPrivilegesWithAdministratorApproval
    {
        public List<PrivilegeWithAdministratorApprovalTemplateDTO> Privileges { get; set; }

        [Obsolete("For serialization only!")]
        public AddAdministratorApprovalTemplateForPrivilegeResult() { }

        public AddAdministratorApprovalTemplateForPrivilegeResult(List<PrivilegeWithAdministratorApprovalTemplateDTO> privileges) =>
            Privileges = privileges ?? throw new ArgumentNullException(nameof(privileges));
    }
}
