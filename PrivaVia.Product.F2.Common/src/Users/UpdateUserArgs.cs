using System.Collections.Generic;
using PrivaVia.Product.F2.Common.Members;

namespace PrivaVia.Product.F2.Common.Users
{
  /// <summary>
  /// Arguments for changing a user (login, memberships, limited user access)
  /// </summary>
  public class UpdateUserArgs
  {
    /// <summary>
    /// Set once through the constructor; the other members are optional changes.
    /// </summary>
    public EsdhParty User { get; private set; }
    public List<MembershipObject> Memberships { get; set; }
    public string Login { get; set; }
    /// <summary>
    /// Null leaves limited access unchanged in this request; true or false sets it.
    /// </summary>
    public bool? LimitedUserAccess { get; set; }
    public UpdateUserArgs(EsdhParty user)
    {
      User = user;
    }
  }
}
