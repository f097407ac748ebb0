/*
 * Reports that adding a role needs approval, keeping the membership in the base exception's Data.
 * The static constructor sets the localizer delegate once, before any instance constructor uses
 * it, so the user message can be localized while the base message stays unlocalized.
 */
using System.Runtime.Serialization;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;

/// <summary>
/// Exception to report that the membership is under control.
/// </summary>
[System.Serializable]
public class RoleUnderControlException : MembershipUnderControlException
{
    protected static LocalizeFormatDelegate _;

    static RoleUnderControlException()
    {
        _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);
    }

    public RoleUnderControlException(MembershipObject membership)
        : base(string.Format("Adding the role '{0}' needs approval", membership.TrustName), membership)
    {
        // The trust name is inserted as is, while PrivilegeUnderControlException also passes its
        // trust name through the localizer.
        this.MessageForUsers = _("Adding the role '{0}' needs approval", membership.TrustName);
    }

    /// <summary>
    /// Constructor for deserialization
    /// </summary>
    /// <param name="info"></param>
    /// <param name="context"></param>
    public RoleUnderControlException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
}
