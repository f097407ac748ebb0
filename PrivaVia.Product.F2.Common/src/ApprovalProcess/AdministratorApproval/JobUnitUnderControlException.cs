using System.Runtime.Serialization;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;

/// <summary>
/// Exception to report that a user is attempting to add a role to a job of a specific unit that is contained in a company with control process.
/// </summary>
[System.Serializable]
public class JobUnitUnderControlException : MembershipUnderControlException
{
    protected static LocalizeFormatDelegate _;

    static JobUnitUnderControlException()
    {
        _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);
    }

    /// <summary>
    /// membership must not be null: OrganizationTitle is read while the base message is built, so
    /// null throws before the base constructor runs.
    /// </summary>
    public JobUnitUnderControlException(MembershipObject membership)
        : base(string.Format("Adding roles in the unit '{0}' needs approval", membership.OrganizationTitle), membership)
    {
        // Message keeps the untranslated text, while MessageForUsers gets the localized form of
        // the same format.
        this.MessageForUsers = _("Adding roles in the unit '{0}' needs approval", membership.OrganizationTitle);
    }

    /// <summary>
    /// Constructor for deserialization
    /// </summary>
    /// <param name="info"></param>
    /// <param name="context"></param>
    public JobUnitUnderControlException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
}
