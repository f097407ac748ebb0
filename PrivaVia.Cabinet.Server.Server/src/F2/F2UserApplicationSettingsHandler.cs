using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.F2UserSettings;

namespace PrivaVia.Cabinet.Server.Server.F2
{
  /// <summary>
  /// Handler for saving and reading user application settings
  /// </summary>
  public class F2UserApplicationSettingsHandler
  {
    private readonly EsdhUserInfo UserInfo;
    private readonly GenericHandler<F2UserApplicationSettings> Handler;

    /// <summary>
    /// Constructor
    /// </summary>
    public F2UserApplicationSettingsHandler(EsdhUserInfo userInfo)
    {
      UserInfo = userInfo;
      Handler = new GenericHandler<F2UserApplicationSettings>();
    }

    /// <summary>
    /// Gets saved settings for user staff id, returns default values if object not yet created
    /// </summary>
    /// <returns>Settings with default values</returns>
    public F2UserApplicationSettings GetSettingsForUser()
    {
      Dictionary<string, object> param = new Dictionary<string, object> { ["@staffId"] = UserInfo.StaffId };
      List<F2UserApplicationSettings> settingsForUser = Handler.Read("staffId = @staffId", param);
      if (settingsForUser.Any())
      {
        return WhenFirstFetchAddDefaultValues(settingsForUser[0]);
      }
      // When no row exists, a fresh object with defaults is returned. Its Id stays 0, and
      // CreateOrUpdateSettings relies on that to decide to insert.
      var defaultValueSettings = new F2UserApplicationSettings();
      defaultValueSettings.PopulateDefaultValues();
      return defaultValueSettings;
    }

    private F2UserApplicationSettings WhenFirstFetchAddDefaultValues(F2UserApplicationSettings f2UserApplicationSettings)
    {
      // A stored WindowHeight of 0 is taken to mean the row has never been filled in, so defaults
      // are applied. They are applied to the returned object only, not saved.
      if (f2UserApplicationSettings.WindowHeight == 0)
        f2UserApplicationSettings.PopulateDefaultValues();
      return f2UserApplicationSettings;
    }

    /// <summary>
    /// Saves updated settings for user and returns the id of the settings
    /// </summary>
    /// <param name="settings">Settings to save</param>
    /// <returns>The id of the settings</returns>
    public int SaveSettingsForUser(F2UserApplicationSettings settings)
    {
      // The staff id is forced to the current user's, so the caller cannot save settings for
      // someone else.
      settings.StaffId = UserInfo.StaffId;
      return CreateOrUpdateSettings(settings);
    }

    /// <summary>
    /// Saves and returns user settings
    /// </summary>
    /// <param name="settings">The settings</param>
    /// <returns></returns>
    public F2UserApplicationSettings SaveAndReturnSettingsForUser(F2UserApplicationSettings settings)
    {
      int id = SaveSettingsForUser(settings);
      return Handler.Get<int>(id);
    }

    private int CreateOrUpdateSettings(F2UserApplicationSettings settings)
    {
      // The read-then-write runs inside the duplicate-key conversion. If two saves race and both
      // try to insert a row for the same staff id, the key violation is converted rather than
      // raised as it stands.
      return Handler.ConvertDuplicateKeyViolation(() =>
      {
        var existingSettings = GetSettingsForUser();

        if (existingSettings.Id == 0)
        {
          return (int)Handler.Create(settings);
        }

        // Copying the existing Id makes the update hit the user's one row rather than inserting
        // another.
        settings.Id = existingSettings.Id;
        Handler.Update(settings);
        return settings.Id;
      });
    }
  }
}
