using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.F2UserSettings;

namespace PrivaVia.Cabinet.Server.Server.F2
{
  /// <summary>
  /// A service to set/get ribbon changes
  /// </summary>
  public class F2RibbonService
  {
    private ICurrentUserInformation CurrentUserInformation { get; set; }
    private F2RibbonHandler Handler { get; set; }

    /// <summary>
    /// Ctor
    /// </summary>
    public F2RibbonService()
    {
      // The current user is resolved once, when the service is constructed. Every call on this
      // instance then acts for that same user.
      CurrentUserInformation = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;
      Handler = new F2RibbonHandler();
    }

    /// <summary>
    /// Gets the ribbon settings for the current logged in user
    /// </summary>
    /// <returns>The settings</returns>
    public List<F2RibbonSettingsDTO> GetRibbonSettingsForUser()
    {
      return Handler.Get(CurrentUserInformation.CurrentUserId)
        .Select(r => r.ToDTO())
        .ToList();
    }

    /// <summary>
    /// Sets ribbon settings for the current user. This will create a new set of settings or an update them
    /// depending on the users existing settings. This method will also update settings saved that have been
    /// changed to be saved for the user.
    /// </summary>
    /// <param name="data"></param>
    public void SetRibbonSettingsForUser(List<F2RibbonSettingsDTO> data)
    {
      // The user id always comes from the server-side current user and never from the DTOs, so a
      // client can only write its own rows.
      Handler.Set(CurrentUserInformation.CurrentUserId, data.Select(settings => new F2RibbonSettings((long)CurrentUserInformation.CurrentUserId, settings)).ToList());
    }
  }
}
