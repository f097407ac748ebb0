using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.F2UserSettings;
using PrivaVia.Product.F2.Common.GridSettings;
using PrivaVia.Utility;
using PrivaVia.Windows;
using System;
using PrivaVia.Cabinet.Server.Server.DefaultUserSettings;

namespace PrivaVia.Cabinet.Server.Server.F2
{
  /// <summary>
  /// Represents result settings for user for searching and such
  /// </summary>
  [Relation("F2UserListSettings")]
  public class F2UserListSettings
  {
    /// <summary>
    /// Database identifier
    /// </summary>
    [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
    public long Id { get; set; }
    /// <summary>
    /// Staff id for the user
    /// </summary>
    public long? StaffId { get; set; }
    /// <summary>
    /// Identifier for the list to store settings for
    /// </summary>
    public string ListId { get; set; }
    /// <summary>
    /// Type of result wanted as search result
    /// </summary>
    public SearchResultType ResultType { get; set; }
    /// <summary>
    /// Whether to show preview or not
    /// </summary>
    public bool PreviewVisible { get; set; }
    /// <summary>
    /// Orientation of the preview
    /// </summary>
    public PrivaViaOrientation PreviewOrientation { get; set; }
    /// <summary>
    /// Whether to display grid in F2 list to the left or below the search result grid
    /// </summary>
    public PrivaViaOrientation CaseGridOrientation { get; set; }
    /// <summary>
    /// Whether to show search fields or not
    /// </summary>
    public bool ShowSearchFields { get; set; }
    /// <summary>
    /// Last updated to know when last activity on settings
    /// </summary>
    public DateTime? LastUpdated { get; set; }

    /// <summary>
    /// Constructor for generic setup
    /// </summary>
    public F2UserListSettings() : this(null, new F2UserListSettingsDTO())
    {
    }

    /// <summary>
    /// Converts client F2UserListSettingsDTO to serverside F2UserListSettings
    /// </summary>
    public F2UserListSettings(int? staffId, F2UserListSettingsDTO dto)
    {
      // The int? staff id widens to the long? property. A null staff id is kept as null.
      StaffId = staffId;
      ListId = dto.ListId;
      ResultType = dto.ResultType;
      PreviewVisible = dto.PreviewVisible;
      PreviewOrientation = dto.PreviewOrientation;
      CaseGridOrientation = dto.CaseGridOrientation;
      ShowSearchFields = dto.ShowSearchFields;
      // LastUpdated is taken from the client as given; this constructor does not stamp a time of
      // its own.
      LastUpdated = dto.LastUpdated;
    }

    /// <summary>
    /// Creates client settings based on the server defaults
    /// </summary>
    public F2UserListSettings(int? staffId, F2DefaultUserListSettings defaultListSettings)
    {
      StaffId = staffId;
      ListId = defaultListSettings.ListId;
      ResultType = defaultListSettings.ResultType;
      PreviewVisible = defaultListSettings.PreviewVisible;
      PreviewOrientation = defaultListSettings.PreviewOrientation;
      CaseGridOrientation = defaultListSettings.CaseGridOrientation;
      ShowSearchFields = defaultListSettings.ShowSearchFields;
      // Defaults carry no timestamp of their own, so the creation time is stamped here. Rows built
      // from defaults therefore always have LastUpdated set.
      LastUpdated = DateTimeUtility.GetPrivaViaNow();
    }

    /// <summary>
    /// Converts server F2UserListSettings to clientside F2UserListSettingsDTO
    /// </summary>
    /// <returns>F2UserListSettingsDTO</returns>
    public F2UserListSettingsDTO ToDTO()
    {
      // StaffId and Id are never sent to the client. The DTO carries only the list's display
      // settings.
      return new F2UserListSettingsDTO
      {
        ListId = ListId,
        ResultType = ResultType,
        PreviewVisible = PreviewVisible,
        PreviewOrientation = PreviewOrientation,
        CaseGridOrientation = CaseGridOrientation,
        ShowSearchFields = ShowSearchFields,
        LastUpdated = LastUpdated
      };
    }
  }
}
