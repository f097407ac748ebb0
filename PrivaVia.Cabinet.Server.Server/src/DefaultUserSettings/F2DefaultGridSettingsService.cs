/*
 * Keeps reusable default grid layouts: it copies a user's saved grid settings into rows keyed by a
 * default-setting id, turns those rows back into a selection list, and writes them onto a user's
 * own grid settings on push or pull. Every step is keyed by the associated object id: "0" for the
 * standard grids, a fixed key from the "other" map, or a three-part "grid_type_id" string for
 * lists, folders, meetings and meeting forums. Create and update store the rows first and then
 * rebuild the returned DTO from what was stored. Overwrite first removes the user's settings that
 * the default would replace and then upserts one grid setting per default row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Database;
using PrivaVia.F2;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.DefaultUserSettings;
using PrivaVia.Product.F2.Common.GridSettings;
using PrivaVia.Product.F2.Common.ListSettings;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.DefaultUserSettings;

public class F2DefaultGridSettingsService : F2DefaultSettingsService
{
    private GridSettingsHandler GridSettingsHandler { get; }

    private F2DefaultUserGridSettingsHandler DefaultUserGridSettingsHandler { get; }

    private FolderHandler FolderHandler { get; }

    /// <summary>
    /// Maps each "other" associated object id, which is also the id stored and offered to callers,
    /// to the grid name used to look up the user's setting for it; for example "TimeRegistrations"
    /// is read from the "RegistrationsGrid" grid.
    /// </summary>
    private Dictionary<string, string> OtherAssociatedObjecIdsAndGridNames { get; }

    public F2DefaultGridSettingsService()
    {
        GridSettingsHandler = new GridSettingsHandler();
        DefaultUserGridSettingsHandler = new F2DefaultUserGridSettingsHandler();
        FolderHandler = new FolderHandler();
        OtherAssociatedObjecIdsAndGridNames = new Dictionary<string, string>()
        {
            {"DossierGrid_CaseView", "DossierGrid"},
            {"TimeRegistrations", "RegistrationsGrid"},
            {"InvolvedParties", "InvolvedParties"},
            {"ViewInvolvedParties", "ViewInvolvedParties"},
            {"RelatedPartiesOnCases_RelatedPartiesOnCases", "RelatedPartiesOnCases"},
            {"RelatedPartiesOnCasesPreview_RelatedPartiesOnCasesPreview", "RelatedPartiesOnCasesPreview"},
            {"RelatedPartiesOnDossiers_RelatedPartiesOnDossiers", "RelatedPartiesOnDossiers"},
            {"RelatedPartiesOnDossiersPreview_RelatedPartiesOnDossiersPreview", "RelatedPartiesOnDossiersPreview"},
            {"PhraseListViewModel", "PhraseAdminMainViewModel"},
            {"PublicDisclosureMainViewModel", "PublicDisclosureMainViewModel"}
        };
    }

    /// <summary>
    /// The grid rows are stored under the Id of the item passed to the callback, so they can only
    /// be written once that item exists; the DTO is then rebuilt from the stored rows rather than
    /// from the arguments.
    /// </summary>
    public DefaultListSettingsDTO CreateDefaultGridSettings(CreateDefaultGridSettingArgs args)
    {
        return this.CreateDefaultSetting(args, item =>
        {
            CreateDefaultGridSettings(args.SelectedListSettings, args.DocId, item.Id);
            return GetDTO(item);
        });
    }

    /// <summary>
    /// Unlike create, the user doc id and setting id come from the existing default setting in the
    /// arguments, not from the callback item, so the layouts are re-read from the user who owns
    /// that default.
    /// </summary>
    public DefaultListSettingsDTO UpdateDefaultGridSettings(UpdateDefaultListSettingArgs args)
    {
        return this.UpdateDefaultSetting(args.DefaultUserSetting, item =>
        {
            CreateDefaultGridSettings(args.SelectedListSettings, args.DefaultUserSetting.UserDocId, args.DefaultUserSetting.Id);
            return GetDTO(item);
        });
    }

    public void DeleteDefaultGridSettings(int defaultUserSettingId)
    {
        this.DefaultUserGridSettingsHandler.DeleteDefaultGridSettings(defaultUserSettingId);
    }

    /// <summary>
    /// The handler re-reads the user's grid settings into the default before the DTO is built, so
    /// the returned selection reflects the refreshed rows.
    /// </summary>
    internal DefaultListSettingsDTO RefetchDefaultGridSettings(F2UserDefaultSettingsItem item)
    {
        DefaultUserGridSettingsHandler.RefetchGridSettingsFromUser(item.Id);
        return GetDTO(item);
    }

    /// <summary>
    /// Pushes a default onto a user by running the same overwrite as a pull, but without setting
    /// IsPull, so the impersonation guard there does not skip the writes.
    /// </summary>
    internal void PushDefaultGridSettings(int defaultSettingsId, int docId)
        => OverwriteF2GridSettings(new OverwriteF2GridSettingsArgs()
        {
            DefaultSettingId = defaultSettingsId,
            DocId = docId
        });

    /// <summary>
    /// Returns only the "other" keys; their grid names stay internal.
    /// </summary>
    public List<string> GetOtherGridSettings()
    {
        return OtherAssociatedObjecIdsAndGridNames.Keys.ToList();
    }

    /// <summary>
    /// Sorts each of the user's associated object ids into the DTO's standard flag, "other" set and
    /// per-type id sets; unrecognised ids are dropped.
    /// </summary>
    public UserGridSettingsDTO GetGridSettingsFromUser(int docId)
    {
        var userGridSettings = new UserGridSettingsDTO();
        var gridSettings = GridSettingsHandler.GetAllGridSettingsFromUser(docId, true);
        foreach (var gridSetting in gridSettings)
            RetrieveSelectedGridSettings(gridSetting.AssociatedObjectId, userGridSettings);

        return userGridSettings;
    }

    /// <summary>
    /// Rebuilds the selection in a fixed order: standard first, as id 0, then lists, folders,
    /// meetings, meeting forums and "other" ids. The id sets are HashSets, so a list shown on
    /// several grids appears only once.
    /// </summary>
    public ListSettingsDTO GetSelectedDefaultGridSettings(int defaultSettingsId)
    {
        var userGridSettings = new UserGridSettingsDTO();
        var defaultUserGridSettings =
            DefaultUserGridSettingsHandler.GetDefaultGridSettings(defaultSettingsId);
        foreach (var gridSetting in defaultUserGridSettings)
            RetrieveSelectedGridSettings(gridSetting.AssociatedObjectId, userGridSettings);


        var listSettingsDto = new ListSettingsDTO();
        if (userGridSettings.HasStandardGridSettings)
        {
            listSettingsDto.SelectedListSettings.Add(new SelectedListSettingsItemDTO(0L, ListSettingsType.Standard));
        }

        AddGridSettings(userGridSettings.ListIds, ListSettingsType.List, listSettingsDto.SelectedListSettings);
        AddGridSettings(userGridSettings.FolderIds, ListSettingsType.Folder, listSettingsDto.SelectedListSettings);
        AddGridSettings(userGridSettings.MeetingIds, ListSettingsType.Meeting, listSettingsDto.SelectedListSettings);
        AddGridSettings(userGridSettings.MeetingForumIds, ListSettingsType.MeetingForum,
            listSettingsDto.SelectedListSettings);
        AddOtherGridSettings(userGridSettings.OtherAssociatedObjectIds,
            listSettingsDto.SelectedListSettings);

        return listSettingsDto;
    }

    private DefaultListSettingsDTO GetDTO(F2UserDefaultSettingsItem item)
    {
        var gridSettings = GetSelectedDefaultGridSettings(item.Id);
        return item.ToDTO(gridSettings, item.SettingsType);
    }

    /// <summary>
    /// A null selection copies every grid setting the user has; a non-null one, even an empty one,
    /// copies only what it names, so an empty list leaves the default with no rows.
    /// </summary>
    private void CreateDefaultGridSettings(List<SelectedListSettingsItemDTO> selectedGridSettings, int docId,
        int defaultSettingsId)
    {
        var gridSettings = selectedGridSettings == null
            ? GridSettingsHandler.GetAllGridSettingsFromUser(docId, true)
            : GetGridSettingsFromSelected(selectedGridSettings, docId);

        //Delete all existing default settings - even if they are not updated now. (Hidden tabs that was selected)
        DefaultUserGridSettingsHandler.DeleteDefaultGridSettings(defaultSettingsId);
        // One default row is written per fetched grid setting, so a list selection can produce up
        // to four rows, one for each main grid.
        foreach (var gridSetting in gridSettings)
        {
            F2DefaultUserGridSettings defaultGridSetting =
                new F2DefaultUserGridSettings(gridSetting, defaultSettingsId);
            DefaultUserGridSettingsHandler.CreateDefaultGridSettings(defaultGridSetting);
        }
    }

    private List<GridSettings> GetGridSettingsFromSelected(List<SelectedListSettingsItemDTO> selectedGridSettings,
        int docId)
    {
        var result = new List<GridSettings>();
        foreach (var selectedGridSetting in selectedGridSettings)
            GetGridSettingsFromInfo(selectedGridSetting, result, docId);
        return result;
    }

    /// <summary>
    /// A non-"other" selection is looked up on each of the four main grids; an "other" selection is
    /// looked up only on its mapped grid, and an unknown key throws instead of being skipped.
    /// </summary>
    private void GetGridSettingsFromInfo(SelectedListSettingsItemDTO selectedGridSettings,
        List<GridSettings> gridSettings, int docId)
    {
        var getGridSettingsInfos = new List<GetGridSettingsInfoObject>();
        if (selectedGridSettings.Type == ListSettingsType.Other)
        {
            var gridName = GetGridNameFromOtherAssociatedObjectIds(selectedGridSettings.AssociatedObjectId);
            if (gridName == null)
                throw new ArgumentException(_("One of the 'other' grid settings have corrupt data"));
            getGridSettingsInfos.Add(ConstructGetGridSettingsFromInfo(gridName, selectedGridSettings, docId));
        }
        else
        {
            getGridSettingsInfos.Add(ConstructGetGridSettingsFromInfo("CaseGrid", selectedGridSettings, docId));
            getGridSettingsInfos.Add(ConstructGetGridSettingsFromInfo("DocumentsGrid", selectedGridSettings, docId));
            getGridSettingsInfos.Add(ConstructGetGridSettingsFromInfo("DossierGrid", selectedGridSettings, docId));
            getGridSettingsInfos.Add(ConstructGetGridSettingsFromInfo("Requisitions", selectedGridSettings, docId));
        }

        // Grids where the user has no saved setting for this id are skipped, and if several match
        // only the first is kept.
        foreach (var gridSettingInfo in getGridSettingsInfos)
        {
            var gridSetting = GridSettingsHandler.GetGridSettingsFromUser(gridSettingInfo.GridName,
                gridSettingInfo.AssociatedObjectId, gridSettingInfo.DocId);
            if (gridSetting.Count > 0)
                gridSettings.Add(gridSetting.First());
        }
    }

    private static GetGridSettingsInfoObject ConstructGetGridSettingsFromInfo(string gridName,
        SelectedListSettingsItemDTO selected,
        int docId)
        => new GetGridSettingsInfoObject(gridName, CreateAssociatedObjectId(gridName, selected), docId);

    private string GetGridNameFromOtherAssociatedObjectIds(string associatedObjectIds)
        => OtherAssociatedObjecIdsAndGridNames.TryGetValue(associatedObjectIds, out var gridName) ? gridName : null;

    /// <summary>
    /// For example, "CaseGrid" with a List selection of id 42 gives "CaseGrid_" +
    /// CreateListTypeName(List) + "_42"; Standard always gives "0" and Other passes its key
    /// through, so the grid name is ignored for both.
    /// </summary>
    public static string CreateAssociatedObjectId(string gridName, SelectedListSettingsItemDTO selected)
    {
        if (selected.Type == ListSettingsType.Standard) return "0";
        if (selected.Type == ListSettingsType.Other) return selected.AssociatedObjectId;
        return gridName + "_" + CreateListTypeName(selected.Type) + "_" + selected.Id.ToString();
    }

    private void RetrieveSelectedGridSettings(string associatedObjectId, UserGridSettingsDTO dto)
    {
        // "0" and the "other" keys fall through to the split below, but none of them has exactly
        // three parts, so they add nothing more.
        if (string.IsNullOrEmpty(associatedObjectId)) return;
        if (associatedObjectId == "0")
        {
            dto.HasStandardGridSettings = true;
        }
        else
        {
            if (OtherAssociatedObjecIdsAndGridNames.ContainsKey(associatedObjectId))
            {
                dto.OtherAssociatedObjectIds.Add(associatedObjectId);
            }
        }

        // Only "grid_type_id" ids are counted: "CaseGrid_List_42" splits into three parts and adds
        // 42 to ListIds, while ids with more underscores, unknown type words or a non-numeric last
        // part are ignored.
        var associatedObjectIdSplit = associatedObjectId.Split('_');
        if (associatedObjectIdSplit.Length != 3)
            return;
        switch (associatedObjectIdSplit[1].ToLower())
        {
            case "list":
                AddIdIfNotExists(dto.ListIds, associatedObjectIdSplit);
                break;
            case "folder":
                AddIdIfNotExists(dto.FolderIds, associatedObjectIdSplit);
                break;
            case "meetingforum":
                AddIdIfNotExists(dto.MeetingForumIds, associatedObjectIdSplit);
                break;
            case "meetingitem":
                AddIdIfNotExists(dto.MeetingIds, associatedObjectIdSplit);
                break;
        }
    }

    private static void AddIdIfNotExists(HashSet<long> ids, string[] associatedObjectIdSplit)
    {
        if (long.TryParse(associatedObjectIdSplit[2], out var id) && !ids.Contains(id))
            ids.Add(id);
    }

    /// <summary>
    /// Rewrites a stored folder id so its last part is the target staff member's own node id. A
    /// cSearch folder with a cSearch node for that staff member wins; otherwise a
    /// management-cabinet folder with a node is rewritten; any other folder keeps its id unchanged.
    /// Fewer than three parts, or a non-numeric folder id, throws.
    /// </summary>
    private string GetFolderAssociatedObjectId(string associatedObjectId, int staffId)
    {
        var associatedObjectIdSplit = associatedObjectId.Split('_');
        if (associatedObjectIdSplit.Length < 3)
            throw new ArgumentException(_("One of the folders have corrupt data"));

        if (!long.TryParse(associatedObjectIdSplit[2], out var folderId))
            throw new ArgumentException(_("One of the folders have corrupt data"));
        var isFoldercSearch = FolderHandler.IsFoldercSearch(folderId);
        var folderNodeId = FolderHandler.GetcSearchFolderNodeId(staffId);

        if (!(isFoldercSearch && folderNodeId != null))
        {
            var isFolderManagementCabinet = FolderHandler.IsFolderManagementCabinet(folderId);
            folderNodeId = FolderHandler.GetManagementCabinetFolderNodeId(staffId);
            if (isFolderManagementCabinet && folderNodeId != null)
                return $"{associatedObjectIdSplit[0]}_{associatedObjectIdSplit[1]}_{folderNodeId.Value}";
            return associatedObjectId;
        }

        return $"{associatedObjectIdSplit[0]}_{associatedObjectIdSplit[1]}_{folderNodeId.Value}";
    }

    /// <summary>
    /// Deletes only ids that are both already on the user and selected in the default, so lists the
    /// default does not mention are kept; the pattern ends in the type name and id, so matching
    /// rows on every grid go.
    /// </summary>
    private void DeleteGridSettingsByType(List<SelectedListSettingsItemDTO> selectedDefaultGridSettings,
        HashSet<long> existingIds, ListSettingsType type, int docId)
    {
        var selectedIdsGrid = new HashSet<long>(selectedDefaultGridSettings.Where(s => s.Type == type)
            .Select(s => s.Id));
        if (selectedIdsGrid.Count == 0)
        {
            return;
        }

        foreach (var id in existingIds)
        {
            if (selectedIdsGrid.Contains(id))
                GridSettingsHandler.DeleteFromWhereClause(
                    "docId = @param1 and associatedObjectId like '%_" + CreateListTypeName(type) + "_" +
                    id.ToString() + "'", docId);
        }
    }

    /// <summary>
    /// Standard rows on the four main grids are removed only when the default selects standard; "0"
    /// rows on other grids stay.
    /// </summary>
    private void DeleteExistingStandardGridSettings(
        List<SelectedListSettingsItemDTO> selectedDefaultGridSettings, int docId)
    {
        if (selectedDefaultGridSettings.Exists(s => s.Type == ListSettingsType.Standard))
            GridSettingsHandler.DeleteFromWhereClause(
                "docId = @param1 and associatedObjectId = '0' and gridName in ('CaseGrid', 'DocumentsGrid', 'DossierGrid', 'Requisitions')",
                docId);
    }

    /// <summary>
    /// Clears the user's settings that the default will replace before they are rewritten; a
    /// default with nothing selected deletes nothing.
    /// </summary>
    private void DeleteExistingGridSettings(int defaultSettingsId, int docId)
    {
        var selectedDefaultGridSettings = GetSelectedDefaultGridSettings(defaultSettingsId);
        if (selectedDefaultGridSettings.SelectedListSettings == null ||
            selectedDefaultGridSettings.SelectedListSettings.Count == 0)
            return;
        var existingGridSettings = GetGridSettingsFromUser(docId);
        if (existingGridSettings.ListIds.Count > 0)
            DeleteGridSettingsByType(selectedDefaultGridSettings.SelectedListSettings, existingGridSettings.ListIds,
                ListSettingsType.List, docId);


        if (existingGridSettings.FolderIds.Count > 0)
            DeleteGridSettingsByType(selectedDefaultGridSettings.SelectedListSettings, existingGridSettings.FolderIds,
                ListSettingsType.Folder, docId);


        if (existingGridSettings.MeetingForumIds.Count > 0)
            DeleteGridSettingsByType(selectedDefaultGridSettings.SelectedListSettings,
                existingGridSettings.MeetingForumIds, ListSettingsType.MeetingForum, docId);
        if (existingGridSettings.MeetingIds.Count > 0)
            DeleteGridSettingsByType(selectedDefaultGridSettings.SelectedListSettings, existingGridSettings.MeetingIds,
                ListSettingsType.Meeting, docId);

        // Standard deletion is tried only when the user already has a "0" setting.
        if (existingGridSettings.HasStandardGridSettings)
            DeleteExistingStandardGridSettings(selectedDefaultGridSettings.SelectedListSettings, docId);
    }

    /// <summary>
    /// Appends one selection entry per id in the set's enumeration order.
    /// </summary>
    private static void AddGridSettings(HashSet<long> selectedIds, ListSettingsType type,
        List<SelectedListSettingsItemDTO> selectedGridSettings)
    {
        foreach (var selectedId in selectedIds)
        {
            selectedGridSettings.Add(new SelectedListSettingsItemDTO(selectedId, type));
        }
    }

    private static void AddOtherGridSettings(HashSet<string> selectedIds,
        List<SelectedListSettingsItemDTO> selectedGridSettings)
    {
        foreach (var selectedId in selectedIds)
        {
            selectedGridSettings.Add(new SelectedListSettingsItemDTO(selectedId, ListSettingsType.Other));
        }
    }

    /// <summary>
    /// Without a DocId the current user is the target. A pull made while impersonating neither
    /// deletes nor writes anything: it only builds and returns the settings that would be applied.
    /// </summary>
    public List<GridSettingsDTO> OverwriteF2GridSettings(OverwriteF2GridSettingsArgs args)
    {
        var docId = args.DocId ?? UserHandler.GetUserId(CurrentUserInfo.StaffId);
            
        if(!(args.IsPull && CurrentUserInfo.IsImpersonating))
            DeleteExistingGridSettings(args.DefaultSettingId, docId);

        List<GridSettings> gridSettings = new List<GridSettings>();
        var defaultUserGridSettings =
            DefaultUserGridSettingsHandler.GetDefaultGridSettings(args.DefaultSettingId);
        foreach (var defaultSetting in defaultUserGridSettings)
        {
            // Folder ids from the default are remapped for the target user; the staff id is the
            // current one when no DocId is given, otherwise it is looked up from the DocId. Each
            // row gets the current time.
            var newGridSetting = new GridSettings(docId, defaultSetting.GridName, defaultSetting.LayoutSettings, false,
                false,
                TreeIdHelper.IsMainWindowFolderAssociatedObjectId(defaultSetting.AssociatedObjectId)
                    ? GetFolderAssociatedObjectId(defaultSetting.AssociatedObjectId,
                        args.DocId == null ? CurrentUserInfo.StaffId : UserHandler.GetStaffId(args.DocId.Value))
                    : defaultSetting.AssociatedObjectId, DateTimeUtility.GetPrivaViaNow());

            if (!(args.IsPull && CurrentUserInfo.IsImpersonating))
            {
                GridSettingsHandler.UpdateOrCreateGridSettings(newGridSetting);
                
                // The pull operation is recorded inside the loop, once for each default row
                // written, and never when the default has no rows.
                if (args.IsPull)
                {
                    CreateOperation(OperationType.Pull, args.DefaultSettingId);
                }
            }
            gridSettings.Add(newGridSetting);
        }

        // The returned DTOs include rows that were only built and not saved during an impersonated
        // pull.
        var gridSettingsDTOs = gridSettings.Select(gs => gs.ToDTO).ToList();
        return gridSettingsDTOs;
    }

    /// <summary>
    /// Carries one lookup for the user's grid settings: which grid, which associated object id and
    /// which user.
    /// </summary>
    public class GetGridSettingsInfoObject
    {
        public string GridName { get; set; }

        public string AssociatedObjectId { get; set; }

        public int DocId { get; set; }

        public GetGridSettingsInfoObject(string gridName, string associatedObjectId, int docId)
        {
            GridName = gridName;
            AssociatedObjectId = associatedObjectId;
            DocId = docId;
        }
    }
}
