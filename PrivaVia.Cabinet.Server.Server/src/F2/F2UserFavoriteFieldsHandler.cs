using System.Collections.Generic;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.F2UserSettings;

namespace PrivaVia.Cabinet.Server.Server.F2
{
  /// <summary>
  /// Handler for saving and reading user favorite fields
  /// </summary>
  public class F2UserFavoriteFieldsHandler
  {
    private readonly EsdhUserInfo UserInfo;

    private GenericHandler<F2UserFavoriteFields> Handler { get; set; }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="uinf"></param>
    public F2UserFavoriteFieldsHandler(EsdhUserInfo uinf)
    {
      Handler = new GenericHandler<F2UserFavoriteFields>();
      UserInfo = uinf;
    }

    /// <summary>
    /// Gets user favorite fields for user staff id
    /// </summary>
    /// <returns>User favorite fields</returns>
    public List<F2UserFavoriteFields> GetFavoriteFieldsForUser()
    {
      Dictionary<string, object> param = new Dictionary<string, object> { ["@staffId"] = UserInfo.StaffId };
      List<F2UserFavoriteFields> favoriteFieldsForUser = Handler.Read("staffId = @staffId", param);
      return favoriteFieldsForUser;
    }

    /// <summary>
    /// Saves updated favorite fields for user, delete existing and insert updated ones
    /// </summary>
    /// <param name="favoriteFields">Updated favorites fields</param>
    public void SaveFavoriteFieldsForUser(IEnumerable<F2UserFavoriteFields> favoriteFields)
    {
      Dictionary<string, object> param = new Dictionary<string, object> { ["@staffId"] = UserInfo.StaffId };
      // Saving replaces the whole set: every row for the staff id is deleted first. An empty input
      // therefore clears all favourites. If a create fails partway, only the rows created before
      // the failure remain.
      Handler.Delete("staffId = @staffId", param);
      foreach (var fff in favoriteFields)
      {
        fff.StaffId = UserInfo.StaffId;
        Handler.Create(fff);
      }
    }

    /// <summary>
    /// Saves and returns user favorite fields
    /// </summary>
    /// <param name="favoriteFields">The updated favorite fields</param>
    /// <returns>Updated favorite fields</returns>
    public List<F2UserFavoriteFields> SaveAndReturnFavoriteFieldsForUser(IEnumerable<F2UserFavoriteFields> favoriteFields)
    {
      SaveFavoriteFieldsForUser(favoriteFields);
      // The list is read back from the database, so the result shows what was actually stored
      // rather than echoing the input.
      return GetFavoriteFieldsForUser();
    }
  }
}
