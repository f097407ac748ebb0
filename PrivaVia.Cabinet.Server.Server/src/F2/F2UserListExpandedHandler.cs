using System.Collections.Generic;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.F2UserSettings;

namespace PrivaVia.Cabinet.Server.Server.F2
{
  /// <summary>
  /// Handler for expanded lists for user storage, to allow for expanded lists on login
  /// </summary>
  public class F2UserListExpandedHandler
  {
    private readonly EsdhUserInfo UserInfo;

    private GenericHandler<F2UserListExpanded> Handler { get; set; }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="uinf"></param>
    public F2UserListExpandedHandler(EsdhUserInfo uinf)
    {
      Handler = new GenericHandler<F2UserListExpanded>();
      UserInfo = uinf;
    }

    /// <summary>
    /// Gets user expanded lists for user staff id
    /// </summary>
    /// <returns>User expanded lists</returns>
    public List<F2UserListExpanded> GetExpandedListsForUser()
    {
      Dictionary<string, object> param = new Dictionary<string, object> { ["@staffId"] = UserInfo.StaffId };
      List<F2UserListExpanded> expandedListsForUser = Handler.Read("staffId = @staffId", param);
      return expandedListsForUser;
    }

    /// <summary>
    /// Saves updated expanded lists for user, delete existing and insert updated ones
    /// </summary>
    /// <param name="expandedLists">Updated expanded group lists</param>
    public void SaveExpandedListsForUser(IEnumerable<F2UserListExpanded> expandedLists)
    {
      Dictionary<string, object> param = new Dictionary<string, object> { ["@staffId"] = UserInfo.StaffId };
      // Same full-replace pattern: existing rows are deleted, then the input is inserted. An empty
      // input leaves the user with no expanded lists.
      Handler.Delete("staffId = @staffId", param);
      foreach (var fff in expandedLists)
      {
        fff.StaffId = UserInfo.StaffId;
        Handler.Create(fff);
      }
    }

    /// <summary>
    /// Saves and returns user expanded lists
    /// </summary>
    /// <param name="expandedLists">The updated expanded lists</param>
    /// <returns>Updated expanded lists</returns>
    public List<F2UserListExpanded> SaveAndReturnExpandedListsForUser(IEnumerable<F2UserListExpanded> expandedLists)
    {
      SaveExpandedListsForUser(expandedLists);
      // Reading back returns the stored rows, including any values the database filled in on
      // create.
      return GetExpandedListsForUser();
    }
  }
}
