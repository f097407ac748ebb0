using System;
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server.DefaultUserSettings;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.F2UserSettings;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.F2
{
  /// <summary>
  /// Represents the F2 ribbon changes made by a user server-side
  /// </summary>
  [Relation("F2RibbonSettings")]
  public class F2RibbonSettings
  {
    /// <summary>
    /// The database identifier for the setting
    /// </summary>
    [Mapping(Field.PrimaryKey)]
    public long Id { get; set; }

    /// <summary>
    /// The user id associated with these changes
    /// </summary>
    public long UserId { get; set; }

    /// <summary>
    /// The window these changes are asssociated with
    /// </summary>
    public string Window { get; set; }

    /// <summary>
    /// Has the ribbon been minimized? true = minimized, false = not minimized
    /// </summary>
    public bool IsRibbonMinimized { get; set; }

    /// <summary>
    /// Should the quick access ribbon be shown above or below the main ribbon? If false, it will be displayed below. If true it will be above.
    /// </summary>
    public bool ShowQuickAccessToolBarAboveRibbon { get; set; } = true;

    /// <summary>
    /// The quick access ribbon items. These have to be handled differently from the hidden items as they can doubly as a menu on
    /// their own.
    /// </summary>
    public string QuickAccessItemIdentifiers { get; set; }

    /// <summary>
    /// The hidden ribbon items.
    /// </summary>
    public string HiddenItemIdendifiers { get; set; }

    /// <summary>
    /// Use for internal purposes. For use with the handler etc
    /// </summary>
    [Obsolete("For generic handler")]
    public F2RibbonSettings()
    {
    }

    /// <summary>
    /// Constructor from the settings sent by the client
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="dto"></param>
    public F2RibbonSettings(long userId, F2RibbonSettingsDTO dto)
    {
      UserId = userId;
      Window = dto.Window.ToString();
      IsRibbonMinimized = dto.IsRibbonMinimized;
      ShowQuickAccessToolBarAboveRibbon = dto.ShowQuickAccessToolBarAboveRibbon;
      QuickAccessItemIdentifiers = CombineRibbonItemIdentifiers(dto.QuickAccessItemIdentifiers);
      HiddenItemIdendifiers = CombineRibbonItemIdentifiers(dto.HiddenItemIdendifiers);
    }

    /// <summary>
    /// Constructor for setting up the defaults for a user based on admin defaults
    /// </summary>
    /// <param name="userId">The user id</param>
    /// <param name="defaultSetting">The default setting</param>
    public F2RibbonSettings(long userId, F2DefaultRibbonSettings defaultSetting)
    {
      UserId = userId;
      Window = defaultSetting.Window.ToString();
      UpdateFromDefault(defaultSetting);
    }

    /// <summary>
    /// Updates the entity from the default configured settings
    /// </summary>
    /// <param name="defaultSettings">The default settings</param>
    public void UpdateFromDefault(F2DefaultRibbonSettings defaultSettings)
    {
      // Only the lists that the default actually carries are overwritten. The minimized and
      // toolbar-position flags are never touched here, so they keep their current values.
      if (defaultSettings.HasQuickAccessItems)
        QuickAccessItemIdentifiers = defaultSettings.QuickAccessItems;

      if (defaultSettings.HasHiddenItems)
        HiddenItemIdendifiers = defaultSettings.HiddenItems;
    }

    /// <summary>
    /// Converts the ribbon settings model to a DTO that can be sent to the client.
    /// </summary>
    /// <returns></returns>
    public F2RibbonSettingsDTO ToDTO()
    {
      // The window is stored as the enum's name text. A stored value that no longer matches a
      // member of F2RibbonSettingsWindow makes this throw instead of returning a default window.
      if (!Enum.TryParse<F2RibbonSettingsWindow>(Window, out F2RibbonSettingsWindow setting))
        throw new ArgumentException($"Could not parse to a F2RibbonSettingsWindow from value: {Window}", nameof(Window));

      return new F2RibbonSettingsDTO
      (
        window: setting,
        isRibbonMinimized: IsRibbonMinimized,
        showQuickAccessToolBarAboveRibbon: ShowQuickAccessToolBarAboveRibbon,
        quickAccessItemIdentifiers: SplitRibbonItemIdentifiers(QuickAccessItemIdentifiers),
        hiddenItemIdendifiers: SplitRibbonItemIdentifiers(HiddenItemIdendifiers)
      );
    }

    /// <summary>
    /// Used to combine ribbon item identifiers so that they can be stored in the database
    /// </summary>
    /// <param name="input">The input to combine</param>
    /// <returns>The string</returns>
    public static string CombineRibbonItemIdentifiers(IEnumerable<string> input)
    {
      // Items are joined with ';' and not escaped. An identifier that itself contains ';' would
      // come back as two items after SplitRibbonItemIdentifiers. An empty input gives an empty
      // string.
      return string.Join(";", input);
    }

    /// <summary>
    /// Used to split ribbon item identifiers that come from the DB into their invidual elements
    /// </summary>
    /// <param name="input">The input string to split</param>
    /// <returns>The string array with the id parts</returns>
    public static string[] SplitRibbonItemIdentifiers(string input)
    {
      // Null or empty gives an empty array, not an array holding one empty string, so a list saved
      // with no items reads back with no items.
      return string.IsNullOrEmpty(input) ? Array.Empty<string>() : input.Split(';');
    }

    /// <summary>
    /// Checks for equality
    /// </summary>
    /// <param name="obj">The object to compare</param>
    public override bool Equals(object obj)
    {
      F2RibbonSettings other = obj as F2RibbonSettings;
      if (other == null)
        return false;
      // Every stored column except Id is compared. This lets the handler skip an update when
      // nothing changed, even though the two objects carry different Ids.
      return other.UserId == UserId && other.Window == Window && other.IsRibbonMinimized == IsRibbonMinimized &&
        other.ShowQuickAccessToolBarAboveRibbon == ShowQuickAccessToolBarAboveRibbon &&
      string.Equals(other.QuickAccessItemIdentifiers, QuickAccessItemIdentifiers)
      && string.Equals(other.HiddenItemIdendifiers, HiddenItemIdendifiers);
    }

    /// <summary>
    /// Calculates the hash code from the user id and the window
    /// </summary>
    public override int GetHashCode()
    {
      // Only user and window are hashed. Objects that are Equal always share these values, so the
      // hash stays consistent with Equals.
      return HashCodeHelper.CalculateHash(UserId, Window);
    }
  }
}
