using System;
using System.Runtime.Serialization;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;

/// <summary>
/// Exception to report that the privilege is under control.
/// </summary>
[System.Serializable]
public class PrivilegeUnderControlException : UIApplicationException
{
    private const String ControlledPrivilegeKey = "ControlledPrivilege";
    private const String ToBeCreatedTrustNameKey = "ToBeCreatedTrustName";

    protected static LocalizeFormatDelegate _;

    static PrivilegeUnderControlException()
    {
        _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);
    }

    public RolePrivilege ControlledPrivilege
    {
        // Null when the entry is absent or not a RolePrivilege.
        get { return this.Data[ControlledPrivilegeKey] as RolePrivilege; }
        set { this.Data[ControlledPrivilegeKey] = value; }
    }

    /// <summary>
    /// ToBeCreatedTrustName is identifying the ControlledTrust in case the Trust object have not been committed yet.
    /// </summary>
    public string ToBeCreatedTrustName
    {
        get { return this.Data[ToBeCreatedTrustNameKey] as string; }
        set { this.Data[ToBeCreatedTrustNameKey] = value; }
    }

    /// <summary>
    /// Constructor default.
    /// </summary>
    /// <param name="privilege">the privilege that is under control.</param>
    /// <param name="trustCode">The code for the controled trust</param>
    public PrivilegeUnderControlException( RolePrivilege privilege, TrustCodeObject trustCode )
        : base(string.Format("Adding the privilege '{0}' to the role '{1}' needs approval", privilege.PrivilegeType.ToString(), trustCode.TrustName))
    {
        // Message shows the raw enum name, while users see the enum description; the trust name is
        // run through the localizer on its own before insertion.
        this.MessageForUsers = _("Adding the privilege '{0}' to the role '{1}' needs approval", EnumLocalizer.GetEnumDescription(privilege.PrivilegeType, true), _(trustCode.TrustName + "{noext}"));
        // No trust reference is stored here; only the privilege is kept, and ToBeCreatedTrustName
        // stays null.
        this.ControlledPrivilege = privilege;
    }

    /// <summary>
    /// Constructor default.
    /// </summary>
    /// <param name="privilege">the privilege (as a template) that is under control.</param>
    /// <param name="trustName">trustname of the role, that the privilege will be added to</param>
    public PrivilegeUnderControlException(RolePrivilege privilege, string trustName)
        : base(string.Format("Adding the privilege '{0}' to the role '{1}' needs approval", privilege.PrivilegeType.ToString(), trustName))
    {
        this.MessageForUsers = _("Adding the privilege '{0}' to the role '{1}' needs approval",
                                 EnumLocalizer.GetEnumDescription(privilege.PrivilegeType, true), _(trustName + "{noext}"));
        // Only PrivilegeType is copied into a fresh RolePrivilege; every other member of the
        // passed privilege is left at its default.
        this.ControlledPrivilege = new RolePrivilege { PrivilegeType = privilege.PrivilegeType };
        // Only this constructor sets the trust name.
        this.ToBeCreatedTrustName = trustName;
    }

    /// <summary>
    /// Constructor for deserialization
    /// </summary>
    /// <param name="info"></param>
    /// <param name="context"></param>
    public PrivilegeUnderControlException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
}
