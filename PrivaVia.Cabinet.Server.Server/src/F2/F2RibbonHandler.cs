using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.F2
{
  /// <summary>
  /// Handler for ribbon changes
  /// </summary>
  public class F2RibbonHandler
  {
    private GenericHandler<F2RibbonSettings> Handler { get; set; }

    /// <summary>
    /// Ctor
    /// </summary>
    public F2RibbonHandler()
    {
      Handler = new GenericHandler<F2RibbonSettings>();
    }

    /// <summary>
    /// Gets all the ribbon settings for a given user. If empty, returns empty.
    /// </summary>
    /// <param name="userId">Gets all the user for the ribbon settings with the given user id.</param>
    public List<F2RibbonSettings> Get(long userId)
    {
      return Handler.Read("userId=@param1", userId);
    }

    /// <summary>
    /// Applies changes for the F2 ribbon. Existing rows for windows that are not in the given settings are removed.
    /// </summary>
    /// <param name="userId">The user to set ribbon settings for</param>
    /// <param name="settingsToSave">The settings to save for the user</param>
    public void Set(long userId, List<F2RibbonSettings> settingsToSave)
    {
      var existingSettings = Get(userId);
      if (existingSettings.Count == 0)
      {
        foreach (var setting in settingsToSave)
        {
          Handler.Create(setting);
        }
      }
      else
      {
        // Handle insert and update
        foreach (var setting in settingsToSave)
        {
          // Rows are matched by window name. If settingsToSave holds two entries for the same
          // window, both are written against the same existing row.
          var existing = existingSettings.FirstOrDefault(existing => existing.Window == setting.Window);
          if (existing == null) Handler.Create(setting);
          else if (existing.Equals(setting)) continue;
          else
          {
            // Reusing the stored Id turns the save into an update of that row instead of inserting
            // a second row for the same window.
            setting.Id = existing.Id;
            Handler.Update(setting);
          }
        }

        // Handle deleted
        var itemsToDelete = existingSettings.Where(existing => !settingsToSave.Any(newItem => existing.Window == newItem.Window));
        foreach (var item in itemsToDelete) Handler.Delete(item);
      }
    }
  }
}
