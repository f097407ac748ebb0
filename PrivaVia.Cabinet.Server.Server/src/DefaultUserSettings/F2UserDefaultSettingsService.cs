/*
 * Manages default user settings: each default settings item is tied to one stored F2UserSettings
 * row through a mapping table, plus a list of selected setting names that records which parts of
 * that row apply. The F2UserDefaultSettingsService writes the settings row, the mapping and the
 * selected names on create, update and delete, and reads them back as a DTO through
 * GetSelectedDefaultUserSettings. That read returns null when the mapping or the row is missing,
 * or when a non-administrator cannot reach a selected security group or case template. Writes to
 * the mapping table require administrator trust or the settings-administrator privilege. The
 * remaining code covers DBAppSettings: a name and target-key settings table with description,
 * privilege, group and flag tables, a handler that reads and writes them, a dispatcher for
 * custom-typed values, and a change event whose handler can require user confirmation.
 */
using PrivaVia.Cabinet.Server.Server.CaseTemplates;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Castle;
using PrivaVia.DBAppSettings;
using PrivaVia.ErrorHandling;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.DefaultUserSettings;
using PrivaVia.Product.F2.Common.F2UserSettings;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.DefaultUserSettings
{
  /// <summary>
  /// User-settings flavour of the default settings service; it passes lambdas to the base
  /// CreateDefaultSetting and UpdateDefaultSetting that work on an F2UserDefaultSettingsItem and
  /// return the finished DTO.
  /// </summary>
  public class F2UserDefaultSettingsService : F2DefaultSettingsService
  {
    private F2DefaultUserSettingsHandler F2DefaultUserSettingsHandler { get; }
    private F2UserDefaultUserSettingsMappingHandler F2UserDefaultUserSettingsMappingHandler { get; }
    private RolePrivilegeHandler RolePrivilegeHandler { get; }
    private CaseTemplatesService CaseTemplatesService { get; }
    private IF2UserSettingsHandler UserSettingsHandler { get; }
    /// <summary>
    /// Used only by GetSelectedDefaultUserSettings to report a missing mapping or a missing
    /// settings row before it returns null.
    /// </summary>
    private readonly ILog Logger = LogManager.GetLogger(typeof(F2UserDefaultSettingsService));

    public F2UserDefaultSettingsService()
    {
      // Each handler gets CurrentUserInfo once here, so the mapping handler's administrator check
      // uses the user known when this service was built.
      F2DefaultUserSettingsHandler = new F2DefaultUserSettingsHandler(CurrentUserInfo);
      F2UserDefaultUserSettingsMappingHandler = new F2UserDefaultUserSettingsMappingHandler(CurrentUserInfo);
      RolePrivilegeHandler = new RolePrivilegeHandler(CurrentUserInfo);
      CaseTemplatesService = new CaseTemplatesService();
      // Unlike the other handlers, the user settings handler comes from the object container
      // instead of being constructed directly.
      UserSettingsHandler = ObjectContainer.Instance.Resolve<IF2UserSettingsHandler>();
    }

    public DefaultUserSettingsDTO CreateDefaultUserSettings(CreateDefaultUserSettingArgs args)
    {
      return CreateDefaultSetting(args, (F2UserDefaultSettingsItem item) =>
      {
        // A new settings row is written from args.F2UserSettings and then linked to item.Id; the
        // link must exist before the final read, because GetSelectedDefaultUserSettings returns
        // null without it.
        long f2UserSettingsId = UserSettingsHandler.CreateDefaultUserSetting(args.F2UserSettings);
        F2UserDefaultUserSettingsMappingHandler.CreateMapping(item.Id, f2UserSettingsId);

        // Each selected setting name becomes its own row under the item id; an empty list stores
        // no subset, and the returned DTO then carries null matching settings.
        foreach (var userSetting in args.SelectedUserSettings)
        {
          F2DefaultUserSettingsHandler.Create(item.Id, userSetting);
        }

        return GetSelectedDefaultUserSettings(item);
      });
    }

    public DefaultUserSettingsDTO UpdateDefaultUserSetting(UpdateDefaultUserSettingArgs args)
    {
      return UpdateDefaultSetting(args.DefaultUserSetting, (F2UserDefaultSettingsItem item) =>
      {
        // The null check sits inside the callback, so it only throws when the base method actually
        // invokes the lambda.
        if (args.SelectedUserSettings == null)
          throw new ArgumentNullException(nameof(args.SelectedUserSettings), "User settings has not been initialized");
        
        // Item data comes from args.DefaultUserSetting rather than from the item parameter, and
        // the linked settings row is saved from the same args.
        DefaultSettingsItemHandler.UpdateDefaultSetting(new F2UserDefaultSettingsItem(args.DefaultUserSetting));
        UserSettingsHandler.SaveSettings(args.DefaultUserSetting.UserSettings);
        // The selected names are replaced wholesale: all existing rows for the id are deleted,
        // then the new list is inserted, so names dropped by the caller disappear and old rows are
        // never duplicated.
        F2DefaultUserSettingsHandler.Delete(args.DefaultUserSetting.Id);

        foreach (var userSetting in args.SelectedUserSettings)
        {
          F2DefaultUserSettingsHandler.Create(args.DefaultUserSetting.Id, userSetting);
        }

        return GetSelectedDefaultUserSettings(item);
      });
    }

    /// <summary>
    /// The mapping is deleted first, so a caller without administrator rights gets
    /// AccessDeniedException before the selected names or the settings row are touched. The caller
    /// supplies both ids.
    /// </summary>
    public void DeleteDefaultUserSetting(int defaultUserSettingId, long userSettingId)
    {
      F2UserDefaultUserSettingsMappingHandler.DeleteMapping(defaultUserSettingId);
      F2DefaultUserSettingsHandler.Delete(defaultUserSettingId);
      UserSettingsHandler.DeleteRowWithId(userSettingId);
    }

    public F2UserSettings OverwriteF2UserSettings(OverwriteF2UserSettingsArgs args)
    {
      // F2UserSettingsId is nullable, and .Value throws InvalidOperationException when it is
      // empty. The staff id passed here is 0, whereas PushDefaultUserSetting passes a real staff
      // id; an Update operation is then recorded for the default setting.
      var result = UserSettingsHandler.OverwriteF2UserSettingsHelper(args.DefaultSettingId, args.F2UserSettingsId.Value, 0);
      CreateOperation(OperationType.Update, args.DefaultSettingId);
      return result;
    }

    /// <summary>
    /// Pulls the target staff member's current settings into the row f2UserSettingsId, then returns
    /// the refreshed DTO for the item.
    /// </summary>
    internal DefaultUserSettingsDTO RefetchDefaultUserSettings(int targetStaffId, F2UserDefaultSettingsItem item, long f2UserSettingsId)
    {
      UserSettingsHandler.ReFetchDefaultUserSettingFromUser(targetStaffId, f2UserSettingsId);
      return GetSelectedDefaultUserSettings(item);
    }

    /// <summary>
    /// Reports success as a non-null result from the overwrite helper; unlike
    /// OverwriteF2UserSettings, no operation is recorded.
    /// </summary>
    internal bool PushDefaultUserSetting(int defaultSettingId, long userSettingId, int staffId)
    {
      var result = UserSettingsHandler.OverwriteF2UserSettingsHelper(defaultSettingId, userSettingId, staffId);

      return result != null;
    }

    /// <summary>
    /// Resolves in order: mapping to settings id, settings row, selected names, access check, DTO.
    /// Any failed step returns null instead of throwing.
    /// </summary>
    public DefaultUserSettingsDTO GetSelectedDefaultUserSettings(F2UserDefaultSettingsItem defaultSettingsItem)
    {
      var userSettingsId = F2UserDefaultUserSettingsMappingHandler.GetF2UserSettingsId(defaultSettingsItem.Id);
      if (userSettingsId == null)
      {
        Logger.Error($"Could not find a F2UserSettingsId from the F2UserDefaultSettingsId: {defaultSettingsItem.Id}");
        return null;
      }

      var f2UserSettings = UserSettingsHandler.GetSettingsFromId(userSettingsId.Value);
      if (f2UserSettings == null)
      {
        Logger.Error($"Could not retrieve F2UserSetting with f2UserSettingId: '{userSettingsId.Value}' for default setting: '{defaultSettingsItem.Name}'");
        return null;
      }

      // matchingSettings stays null, not an empty list, when the item has no selected names, and
      // in that case the access check is skipped entirely.
      List<string> matchingSettings = null;
      var defaultUserSettings = F2DefaultUserSettingsHandler.ReadDefaultUserSettingsSubset(defaultSettingsItem.Id);
      if (defaultUserSettings.Count > 0)
      {
        matchingSettings = defaultUserSettings.Select(s => s.UserSettingName).ToList();

        // If the current user cannot reach a selected security group or case template, the whole
        // DTO is withheld as null.
        if (CannotAccessSecurityGroupInDefaultSetup(matchingSettings, f2UserSettings))
          return null;
      }

      return defaultSettingsItem.ToDTO(f2UserSettings, matchingSettings, userSettingsId.Value);

    }

    public List<DefaultSettingRoletypesDTO> GetDefaultUserSettingRoletypes(bool descending = false)
    {
      var result = DefaultSettingRoletypesHandler.GetDefaultUserSettingRoletypes();
      // Sorting is by Priority, ascending unless descending is requested.
      result = (descending ? result.OrderByDescending(r => r.Priority) : result.OrderBy(r => r.Priority)).ToList();

      // All items are loaded in one call for every role type's DefaultUserSettingId, with each int
      // widened to long for the lookup.
      var defaultUserSettingsItems = new F2UserDefaultSettingsItemHandler(CurrentUserInfo).GetMappingsFromUserSettingsIds(result.Select(d => (long)d.DefaultUserSettingId).ToList());
      var roleTypeDTOs = new List<DefaultSettingRoletypesDTO>();

      foreach (var item in result)
      {
        // Every role type must have a matching item; one missing item aborts the whole list with
        // MissingResourceException.
        var defaultUserSettingsItem = defaultUserSettingsItems.FirstOrDefault(m => m.Id == item.DefaultUserSettingId);
        if (defaultUserSettingsItem == null)
          throw new MissingResourceException("There was no user settings mapping for the given default user settings id");

        // One mapping query runs per role type. A missing or duplicated mapping yields null, and
        // the DTO is then built with a null settings id.
        var f2UserSettingsId = F2UserDefaultUserSettingsMappingHandler.GetF2UserSettingsId(defaultUserSettingsItem.Id);

        roleTypeDTOs.Add(item.ToDTO(f2UserSettingsId ?? null, defaultUserSettingsItem.SettingsType));
      }

      return roleTypeDTOs;
    }

    /// <summary>
    /// Settings administrators pass unconditionally. For others, a selected favourite security
    /// group is checked first, then a selected favourite case template; true means access is
    /// denied.
    /// </summary>
    private bool CannotAccessSecurityGroupInDefaultSetup(List<string> selectedDefaultSetups, F2UserSettings userSettings)
    {
      bool userIsAllow = RolePrivilegeHandler.HasUserPrivilege(PrivilegeTypeType.SettingsAdministrator);
      if (userIsAllow)
        return false;

      if (selectedDefaultSetups.Contains(nameof(F2UserSettings.FavoriteSecurityGroup)) && userSettings.FavoriteSecurityGroup != null)
      {
        int staffId = CurrentUserInfo.StaffId;
        // Only groups with a GroupId are kept. For example, a favourite group 7 against available
        // groups {3, 5} returns true.
        var securityGroupList = NodeAccessHandler
          .GetAvailableSecurityGroupsForEmployee(staffId)
          .Where(na => na.GroupId != null)
          .Select(na => na.GroupId.Value)
          .ToHashSet();

        if (!securityGroupList.Contains(userSettings.FavoriteSecurityGroup.Value))
          return true;
      }

      return CannotAccessFavoriteCaseTemplateInDefaultSetup(selectedDefaultSetups, userSettings);
    }

    private bool CannotAccessFavoriteCaseTemplateInDefaultSetup(List<string> selectedDefaultSetups, F2UserSettings userSettings)
    {
      // The case template check only applies when FavoriteCaseTemplateId is among the selected
      // names and actually holds a value; otherwise access is not denied.
      if (!selectedDefaultSetups.Contains(nameof(F2UserSettings.FavoriteCaseTemplateId)) || userSettings.FavoriteCaseTemplateId is null)
      {
        return false;
      }
      return !CaseTemplatesService.HasAccessToCaseTemplate(userSettings.FavoriteCaseTemplateId.Value, CurrentUserInfo.StaffId, false);
    }
  }
}
namespace PrivaVia.Cabinet.Server.Server.DefaultUserSettings
{
  using PrivaVia.Database.Generic;

  /// <summary>
  /// One row links a default settings item to its F2UserSettings row; GetF2UserSettingsId treats
  /// more than one row per item as an error.
  /// </summary>
  [Relation("F2UserDefaultUserSettingsMapping")]
  public class F2UserDefaultUserSettingsMapping
  {
    [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)] public int Id { get; set; }

    public long F2UserSettingsId { get; set; }
    public int F2UserDefaultSettingsId { get; set; }
  }

}
namespace PrivaVia.Cabinet.Server.Server.DefaultUserSettings
{
  using PrivaVia.Database.Generic;
  using PrivaVia.ErrorHandling;
  using PrivaVia.Product.F2.Common;
  using PrivaVia.Product.F2.Common.Members;
  using static PrivaVia.Product.F2.Common.RolePrivilege;
  using log4net;
  using System.Linq;
  using static PrivaVia.Utility.FileLocalizer;

  /// <summary>
  /// Reads mapping rows without any rights check, while CreateMapping and DeleteMapping first
  /// require administrator rights through AdministratorCheck.
  /// </summary>
  public class F2UserDefaultUserSettingsMappingHandler
  {
    private GenericHandler<F2UserDefaultUserSettingsMapping> Handler { get; set; }
    private EsdhUserInfo CurrentUser;
    private readonly ILog Logger = LogManager.GetLogger(typeof(F2UserDefaultUserSettingsMappingHandler));

    public F2UserDefaultUserSettingsMappingHandler(EsdhUserInfo currentUser)
    {
      Handler = new GenericHandler<F2UserDefaultUserSettingsMapping>();
      CurrentUser = currentUser;
    }

    /// <summary>
    /// Zero rows gives null, exactly one gives its settings id, and more than one is logged and
    /// also gives null, so callers cannot tell a duplicate from a missing link.
    /// </summary>
    public long? GetF2UserSettingsId(int defaultUserSettingsId)
    {
      var mapping = Handler.Read("F2UserDefaultSettingsId = @param1", defaultUserSettingsId);

      if (mapping.Count == 0)
        return null;
      if (mapping.Count > 1)
      {
        Logger.Error($"Found more than one F2UserSettingsId from the F2UserDefaultSettingsId: {defaultUserSettingsId}");
        return null;
      }

      return mapping.First().F2UserSettingsId;
    }

    public void CreateMapping(int defaultUserSettingsId, long f2UserSettingsId)
    {
      AdministratorCheck();
      var mapping = new F2UserDefaultUserSettingsMapping()
      {
        F2UserDefaultSettingsId = defaultUserSettingsId,
        F2UserSettingsId = f2UserSettingsId
      };
      Handler.Create(mapping);
    }
    /// <summary>
    /// Removes every mapping row for the item, including duplicates.
    /// </summary>
    public void DeleteMapping(int defaultUserSettingsId)
    {
      AdministratorCheck();
      Handler.Delete("F2UserDefaultSettingsId = @param1", defaultUserSettingsId);
    }
    private void AdministratorCheck()
    {
      // Either the administrator trust code or the settings-administrator privilege is enough;
      // only a user lacking both is refused.
      if (!CurrentUser.HasTrustCode(TrustCodes.ADMINISTRATOR) && !CurrentUser.HasUserPrivilege(PrivilegeTypeType.SettingsAdministrator))
        throw new AccessDeniedException();
    }
  }

}
namespace PrivaVia.Cabinet.Server.Server.DBAppSettings
{
  using PrivaVia.Cabinet.Server.Server.CaseHelpAdm;
  using PrivaVia.Database.Generic;
  using PrivaVia.DBAppSettings;
  using PrivaVia.DBAppSettings.Args;
  using PrivaVia.Product.F2.Common.CaseHelpAdm.DTOs;
  using PrivaVia.Utility;
  using CuttingEdge.Conditions;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using static PrivaVia.Utility.FileLocalizer;

  public class CustomDBAppSettingsService
  {
    private CaseHelpAdmService _caseHelpAdmService;
    /// <summary>
    /// The CaseHelpAdmService is created on first access and then reused for the life of this
    /// service.
    /// </summary>
    private CaseHelpAdmService CaseHelpAdmService
    {
      get
      {
        if (_caseHelpAdmService == null)
          _caseHelpAdmService = new CaseHelpAdmService();

        return _caseHelpAdmService;
      }
    }

    /// <summary>
    /// Dispatch is by the simple type name; CaseHelpAdmDTO is the only name recognised, and any
    /// other name throws ArgumentException.
    /// </summary>
    private ICustomDBAppSettingValueService GetDBAppSettingValueService(string name)
    {
      if (name == typeof(CaseHelpAdmDTO).Name) return CaseHelpAdmService;
      throw new ArgumentException($"Unable to resolve CustomDBAppSettingValueService due to unrecognized CustomDBAppSetting value type ({name}).");
    }

    public string UpdateCustomDBAppSetting(UpdateCustomDBAppSettingArgs args)
    {
      // A null type name fails here, before any dispatch happens; the caller receives only the new
      // stored value string from the update result.
      Condition.Requires(args.CustomDTOTypeName).IsNotNull();
      var service = GetDBAppSettingValueService(args.CustomDTOTypeName);

      return service.UpdateCustomDBAppSettingValue(args).NewDBAppSettingValue;
    }
  }
}
namespace PrivaVia.Cabinet.Server.Server.DBAppSettings
{

  /// <summary>
  /// Carries the name and target key of the DBAppSetting that changed.
  /// </summary>
  public class DBAppSettingChangedDomainEvent : IDomainEvent
  {
    public string Name { get; set; }
    public string TargetKey { get; set; }

    public DBAppSettingChangedDomainEvent(string name, string targetKey)
    {
      Name = name;
      TargetKey = targetKey;
    }
  }
}
namespace PrivaVia.Cabinet.Server.Server.DBAppSettings
{
  using PrivaVia.ErrorHandling;
  using PrivaVia.OpenID;
  using PrivaVia.Product.F2.Common;
  using PrivaVia.Product.F2.Common.Members;
  using static PrivaVia.Product.F2.Common.RolePrivilege;
  using PrivaVia.Utility;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using static PrivaVia.Utility.FileLocalizer;

  /// <summary>
  /// DBAppSettingName and MessageForUsers are meant to be overridden. Handle throws
  /// UserConfirmationException, titled "Update DBAppSetting", whenever the event name equals
  /// DBAppSettingName.
  /// </summary>
  public class DBAppSettingChangedDomainEventHandler : IDomainEventHandler<DBAppSettingChangedDomainEvent>
  {
    protected static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
    protected virtual string DBAppSettingName { get; }
    protected virtual string MessageForUsers { get; }

    public virtual void Handle(DBAppSettingChangedDomainEvent e)
    {
      if (e.Name == DBAppSettingName) throw new UserConfirmationException(MessageForUsers, @_("Update DBAppSetting"));
    }
  }

}
namespace PrivaVia.Cabinet.Server.Server.DBAppSettings
{
  using PrivaVia.Database.Generic;
  using PrivaVia.DBAppSettings;
  using PrivaVia.ErrorHandling;
  using log4net;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using static PrivaVia.Utility.FileLocalizer;

  public class DBAppSettingHandler
  {
    private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
    private GenericHandler<DBAppSettingItem> ItemHandler;
    private GenericHandler<DBAppSettingItemDescription> ItemDescriptionHandler;
    private GenericHandler<DBAppSettingItemPrivilege> ItemPrivilegeHandler;
    private GenericHandler<DBAppSettingItemFlag> ItemFlagHandler;
    private GenericHandler<DBAppSettingItemGroup> ItemGroupHandler;
    private readonly ILog Logger = LogManager.GetLogger(typeof(DBAppSettingHandler));

    public DBAppSettingHandler()
    {
      ItemHandler = new GenericHandler<DBAppSettingItem>();
      ItemDescriptionHandler = new GenericHandler<DBAppSettingItemDescription>();
      ItemPrivilegeHandler = new GenericHandler<DBAppSettingItemPrivilege>();
      ItemFlagHandler = new GenericHandler<DBAppSettingItemFlag>();
      ItemGroupHandler = new GenericHandler<DBAppSettingItemGroup>();
    }

    public List<DBAppSettingItem> GetDBAppSettingItems()
    {
      return ItemHandler.ReadAll();
    }

    /// <summary>
    /// Throws through GetDBAppSettingItem when no row matches, instead of returning null.
    /// </summary>
    public string GetDBAppSettingValue(string name, string targetKey)
    {
      var settingItem = GetDBAppSettingItem(name, targetKey);
      return settingItem.Value;
    }

    public void CreateOrUpdateDBAppSettingWithTargetkeyForTests(string name, string targetKey, string value)
    {
      // This path matches name and target key exactly, unlike GetNullableDBAppSettingItem, which
      // leaves the choice of row to SelectSetting.
      var settings = ItemHandler.Read("Name = @name AND TargetKey = @targetKey", new { name, targetKey });

      if (settings.Count == 0)
        ItemHandler.Create(new DBAppSettingItem()
        {
          ChangedInF2Version = "Test",
          Name = name,
          TargetKey = targetKey,
          Value = value
        });
      else
      {
        // When several rows match, only the first is updated.
        var setting = settings.First();
        setting.Value = value;
        ItemHandler.Update(setting);
      }
    }

    /// <summary>
    /// Clears the value of every row whose target key is null or empty, leaving rows with a target
    /// key untouched.
    /// </summary>
    public void NullAllDBAppSettingsWithoutTargetKey()
    {
      var dbHandler = new PrivaVia.Database.DBHandler();
      dbHandler.ExecuteNonQuery(@"
UPDATE DBAppSettingItem SET
  Value = null
WHERE TargetKey IS NULL OR TargetKey = ''
");
    }

    public bool DBAppSettingExists(string name)
    {
      return ItemHandler.Read("Name = @param1", name).Count > 0;
    }

    public DBAppSettingItem GetNullableDBAppSettingItem(string name, string targetKey)
    {
      // Reads all rows with the name, and SelectSetting picks one for targetKey; the result may be
      // null.
      var settings = ItemHandler.Read("Name = @name", new { name });
      return DBAppSettingsHandlerUtility.SelectSetting(settings, targetKey);
    }

    public DBAppSettingItem GetDBAppSettingItem(string name, string targetKey)
    {
      var item = GetNullableDBAppSettingItem(name, targetKey);

      if (item == null)
        throw new ArgumentException(@_("Could not find DBAppSetting with name: '{0}' and TargetKey: '{1}' in the database", name, targetKey));

      return item;
    }

    public DBAppSettingItem GetDBAppSettingItemFromId(int dbAppSettingId)
    {
      return ItemHandler.Get<int>(dbAppSettingId);
    }

    /// <summary>
    /// The passed item is changed in place before it is written back.
    /// </summary>
    public void UpdateDBAppSetting(DBAppSettingItem setting, string value)
    {
      setting.Value = value;
      ItemHandler.Update(setting);
    }

    public int CreateDBAppSetting(DBAppSettingItem item)
    {
      // The value returned by Create is cast to int as the new Id.
      return (int)ItemHandler.Create(item);
    }

    public void DeleteDBAppSetting(DBAppSettingItem item)
    {
      ItemHandler.Delete(item);
    }

    public List<DBAppSettingItemDescription> GetDBAppSettingDescriptions()
    {
      return ItemDescriptionHandler.ReadAll();
    }

    public List<DBAppSettingItemPrivilege> GetDBAppSettingPrivileges()
    {
      return ItemPrivilegeHandler.ReadAll();
    }

    public List<DBAppSettingItemGroup> GetDBAppSettingGroups()
    {
      return ItemGroupHandler.ReadAll();
    }

    public List<DBAppSettingItemFlag> GetDBAppSettingFlags()
    {
      return ItemFlagHandler.ReadAll();
    }
  }
}
namespace PrivaVia.Cabinet.Server.Server.DBAppSettings
{
  using PrivaVia.Database.Generic;
  using PrivaVia.DBAppSettings;
  using PrivaVia.DBAppSettings.DTOs;
  using System;

  [Relation("DBAppSettingItem")]
  public class DBAppSettingItem : IGotTargetKey
  {
    [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)] public int Id { get; set; }
    public string Name { get; set; }
    public string Value { get; set; }
    public string ChangedInF2Version { get; set; }
    public string TargetKey { get; set; }
    /// <summary>
    /// Derived at read time as the latest log entry time for this row; it stays null when the row
    /// has no log entries.
    /// </summary>
    [Mapping(Field.Derived, Sql = "SELECT MAX(LogTime) FROM [DBAppSettingLogEntry] WHERE DBAppSettingItemId = DBAppSettingItem.Id")]
    public DateTime? LatestLogTime { get; set; }

    public DBAppSettingDTO ToDBAppSettingDTO(bool canEdit, DBAppSettingsRuntimeInfo runtimeInfo, string customDTOTypeName, string customDTOTypeValue)
    {
      var dto = new DBAppSettingDTO
      {
        Id = Id,
        Name = Name,
        Value = Value,
        ChangedInF2Version = ChangedInF2Version,
        CanEdit = canEdit,
        TargetKey = TargetKey,
        LatestLogTime = LatestLogTime,
        CustomDTOTypeName = customDTOTypeName,
        CustomDTOTypeValue = customDTOTypeValue
      };

      // The runtime-only fields are filled only when runtimeInfo is supplied; otherwise the DTO
      // keeps its defaults for them.
      if (runtimeInfo != null)
      {
        dto.IsCustomType = runtimeInfo.IsCustomType;
        dto.TypeName = runtimeInfo.TypeName;
        dto.TypeAssemblyQualifiedName = runtimeInfo.TypeAssemblyQualifiedName;
        dto.DefaultValue = runtimeInfo.DefaultValue;
        dto.Description = runtimeInfo.Description;
        dto.Privileges = runtimeInfo.Privileges;
        dto.Groups = runtimeInfo.Groups;
        dto.Flags = runtimeInfo.Flags;
        dto.PossibleValues = runtimeInfo.PossibleValues;
        dto.MultiValueType = runtimeInfo.MultiValueType;
      }

      return dto;
    }

    public override string ToString() => Name;
  }
}
namespace PrivaVia.Cabinet.Server.Server.DBAppSettings
{
  using PrivaVia.Database.Generic;

  /// <summary>
  /// Descriptions are linked to a setting by its name, not its Id; the flag, group and privilege
  /// tables below are linked the same way.
  /// </summary>
  [Relation("DBAppSettingItemDescription")]
  public class DBAppSettingItemDescription
  {
    [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)] public int Id { get; set; }
    public string DBAppSettingItemName { get; set; }
    public string Description { get; set; }
  }
}
namespace PrivaVia.Cabinet.Server.Server.DBAppSettings
{
  using PrivaVia.Database.Generic;

  [Relation("DBAppSettingItemFlag")]
  public class DBAppSettingItemFlag
  {
    [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
    public int Id { get; set; }
    public string DBAppSettingItemName { get; set; }
    public string Flag { get; set; }
  }
}
namespace PrivaVia.Cabinet.Server.Server.DBAppSettings
{
  using PrivaVia.Database.Generic;
  [Relation("DBAppSettingItemGroup")]
  public class DBAppSettingItemGroup
  {
    [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
    public int Id { get; set; }
    public string DBAppSettingItemName { get; set; }
    public string Group { get; set; }
  }
}
namespace PrivaVia.Cabinet.Server.Server.DBAppSettings
{
  using PrivaVia.Database.Generic;

  [Relation("DBAppSettingItemPrivilege")]
  public class DBAppSettingItemPrivilege
  {
    [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
    public int Id { get; set; }
    public string DBAppSettingItemName { get; set; }
    /// <summary>
    /// The privilege is stored as a plain int rather than as an enum.
    /// </summary>
    public int PrivilegeType { get; set; }
  }
}
