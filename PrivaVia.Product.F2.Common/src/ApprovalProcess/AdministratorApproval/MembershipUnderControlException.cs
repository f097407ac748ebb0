using System;
using System.Runtime.Serialization;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.Members;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;
/// <summary>
/// Exception to report that the membership is under control.
/// </summary>
public class MembershipUnderControlException : UIApplicationException
{
    /// <summary>
    /// Key of the membership in Data; renaming it changes the entry that existing readers look up.
    /// </summary>
    private const String ControlledMembershipKey = "ControlledMembership";

    /// <summary>
    /// MembershipObject contained in the processing.
    /// </summary>
    public MembershipObject ControlledMembership
    {
        get
        {
            // as yields null when the entry is missing or holds another type, so callers must
            // handle null.
            return this.Data[ControlledMembershipKey] as MembershipObject;
        }
        set
        {
            this.Data[ControlledMembershipKey] = value;
        }
    }
    /// <summary>
    /// Constructor default.
    /// </summary>
    /// <param name="message">The message to display</param>
    /// <param name="membership">the membership that is under control</param>
    public MembershipUnderControlException(String message, MembershipObject membership)
        : base(message)
    {
        // Stored in Data rather than a field, so the base deserialization constructor brings it
        // back along with Data.
        ControlledMembership = membership;
    }
    /// <summary>
    /// Constructor for deserialization
    /// </summary>
    /// <param name="info"></param>
    /// <param name="context"></param>
    public MembershipUnderControlException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
}
