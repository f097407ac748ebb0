/*
 * Manages default list settings: named default setting items that map to a chosen set of a user's
 * list settings, stored as rows keyed by the item id. Create and update go through the base
 * service, whose callback replaces the item's mappings with the selected lists and then re-reads
 * them into the returned DTO. Push and overwrite copy the stored mappings back out as user list
 * settings, either for a target staff member or for the current user. Lists are identified by
 * strings built from a type name and a numeric id, and the same format is parsed back when DTOs
 * are built.
 */
using System;
using System.Collections.Generic;

using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Product.F2.Common.DefaultUserSettings;
using PrivaVia.Product.F2.Common.GridSettings;
using PrivaVia.Product.F2.Common.ListSettings;

namespace PrivaVia.Cabinet.Server.Server.DefaultUserSettings
{
    public class F2DefaultListSettingsService : F2DefaultSettingsService
    {
        F2DefaultUserListSettingsHandler F2DefaultUserListSettingsHandler { get; }
        F2UserListSettingsHandler F2UserListSettingsHandler { get; }

        /// <summary>
        /// Both handlers receive the CurrentUserInfo value read at construction, so an instance
        /// acts for the user who was current when it was built.
        /// </summary>
        public F2DefaultListSettingsService()
        {
            F2DefaultUserListSettingsHandler = new F2DefaultUserListSettingsHandler(CurrentUserInfo);
            F2UserListSettingsHandler = new F2UserListSettingsHandler(CurrentUserInfo);
        }

        public DefaultListSettingsDTO CreateDefaultListSettings(CreateDefaultListSettingArgs args)
        {
            return CreateDefaultSetting(args, (item) =>
            {
                // New items take the document id from args.DocId, and the mappings are filled from
                // that user's list settings.
                CreateDefaultListSettings(args.SelectedListSettings, args.DocId, item.Id);
                return GetDTO(item);
            });
        }

        public DefaultListSettingsDTO UpdateDefaultListSettings(UpdateDefaultListSettingArgs args)
        {
            return UpdateDefaultSetting(args.DefaultUserSetting, (item) =>
            {
                // Updates take the user from the setting passed in, which the base class has
                // already checked against the saved item.
                CreateDefaultListSettings(args.SelectedListSettings, args.DefaultUserSetting.UserDocId, args.DefaultUserSetting.Id);
                return GetDTO(item);
            });
        }

        public void DeleteDefaultListSettings(int defaultUserSettingId)
        {
            F2DefaultUserListSettingsHandler.DeleteDefaultListSettings(defaultUserSettingId);
        }

        /// <summary>
        /// Asks the handler to reload list settings from the target staff member into item.Id, then
        /// rebuilds the DTO from storage.
        /// </summary>
        internal DefaultListSettingsDTO RefecthDefaultListSettings(int targetStaffId, F2UserDefaultSettingsItem item)
        {
            F2DefaultUserListSettingsHandler.RefetchListSettingsFromUser(targetStaffId, item.Id);
            return GetDTO(item);
        }

        internal void PushDefaultListSettings(int targetStaffid, int defaultSettingsId)
        {
            // Each stored mapping becomes an F2UserListSettings bound to targetStaffid, and the
            // staff id is also passed to the overwrite so the settings go to that user.
            List<F2UserListSettings> defaultListSettings = GetF2ListSettingsForUser(targetStaffid, defaultSettingsId);
            OverwriteF2ListSettingsForUser(defaultListSettings, targetStaffid);
        }

        /// <summary>
        /// Each stored mapping's list id is parsed back into a type and a numeric id, giving one
        /// entry per stored mapping in the order the handler returns them.
        /// </summary>
        public ListSettingsDTO GetSelectedDefaultListSettings(int defaultUserSettingsId)
        {
            ListSettingsDTO result = new ListSettingsDTO();
            List<F2DefaultUserListSettings> defaultSelectedListSettings = F2DefaultUserListSettingsHandler.GetListSettings(defaultUserSettingsId);
            foreach (var selected in defaultSelectedListSettings)
            {
                SelectedListSettingsItemDTO item = GetListSettingsItemDTOFromListId(selected);
                result.SelectedListSettings.Add(item);
            }
            return result;
        }

        DefaultListSettingsDTO GetDTO(F2UserDefaultSettingsItem item)
        {
            // Re-reading from storage makes the DTO show what was actually saved rather than the
            // incoming selection.
            ListSettingsDTO selectedListSettings = GetSelectedDefaultListSettings(item.Id);
            return item.ToDTO(selectedListSettings, item.SettingsType);
        }

        void CreateDefaultListSettings(List<SelectedListSettingsItemDTO> selectedListSettings, int docId, int defaultSettingsId)
        {
            // A null selection is rejected before anything is deleted, so the existing mappings
            // survive the call; an empty list instead clears them.
            if (selectedListSettings == null)
                throw new ArgumentNullException(_("The provided list settings are not valid."));

            // Settings are looked up before the delete, while the old mappings still exist.
            List<F2UserListSettings> listSettings = GetListSettingsFromSelected(selectedListSettings, docId);

            // Replace semantics: all old mappings for the item are removed, then one mapping is
            // created per setting that was found.
            F2DefaultUserListSettingsHandler.DeleteDefaultListSettings(defaultSettingsId);

            foreach (F2UserListSettings setting in listSettings)
                F2DefaultUserListSettingsHandler.CreateMapping(defaultSettingsId, setting);
        }

        List<F2UserListSettings> GetListSettingsFromSelected(List<SelectedListSettingsItemDTO> selectedListSettings, int docId)
        {
            int staffId = UserHandler.GetStaffId(docId);
            List<F2UserListSettings> listSettingsList = new List<F2UserListSettings>();
            foreach (SelectedListSettingsItemDTO itemDTO in selectedListSettings)
            {
                F2UserListSettings settings = FetchListSettings(staffId, itemDTO);
                // Selections with no buildable list id, or with no matching setting for this user,
                // are dropped without failing the save.
                if (settings != null)
                    listSettingsList.Add(settings);
            }
            return listSettingsList;
        }

        F2UserListSettings FetchListSettings(int staffId, SelectedListSettingsItemDTO itemDTO)
        {
            string listId = CreateListId(itemDTO);

            if (string.IsNullOrEmpty(listId))
                return null;
            return F2UserListSettingsHandler.GetListSettingsFromUserAndListId(staffId, listId);
        }

        public static string CreateListId(SelectedListSettingsItemDTO item)
        {
            // Example: Type Folder with Id 42 gives "Folder_42", and type Meeting gives the prefix
            // "MeetingItem". A type that maps to an empty name gives null, which FetchListSettings
            // treats as skip.
            string type = CreateListTypeName(item.Type);
            if (string.IsNullOrEmpty(type))
                return null;

            return $"{type}_{item.Id}";
        }

        public void OverwriteF2ListSettingsForCurrentUser(OverwriteF2ListSettingsForCurrentUserArgs args)
        {
            List<F2UserListSettings> listSettingsList = GetF2ListSettingsForUser(CurrentUserInfo.StaffId, args.DefaultSettingId);

            // No staff id is passed here, unlike the push path, so the handler receives null in
            // the current-user case.
            OverwriteF2ListSettingsForUser(listSettingsList);
            // The push is logged against the default setting after the overwrite has run.
            CreateOperation(OperationType.Push, args.DefaultSettingId);
        }

        List<F2UserListSettings> GetF2ListSettingsForUser(int staffId, int defaultSettingsId)
        {
            List<F2UserListSettings> listSettingsList = new List<F2UserListSettings>();
            List<F2DefaultUserListSettings> list = F2DefaultUserListSettingsHandler.GetListSettings(defaultSettingsId);

            foreach (F2DefaultUserListSettings defaultListSettings in list)
            {
                listSettingsList.Add(new F2UserListSettings(staffId, defaultListSettings));
            }

            return listSettingsList;
        }

        void OverwriteF2ListSettingsForUser(List<F2UserListSettings> listSettings, int? staffId = null)
        {
            foreach (F2UserListSettings user in listSettings)
            {
                F2UserListSettingsHandler.OverwriteListSettingsForUser(user, staffId);
            }
        }

        static SelectedListSettingsItemDTO GetListSettingsItemDTOFromListId(F2DefaultUserListSettings listSettings)
        {
            // Reverses CreateListId: "MeetingItem_7" splits into ["MeetingItem", "7"] and yields
            // type Meeting with id 7. An id with other than exactly one underscore, such as
            // "Folder_a_b", gives null, as do unknown type names and non-numeric ids.
            string[] list = listSettings?.ListId.Split('_');
            if (list?.Length != 2)
                return null;

            ListSettingsType type = GetSettingsTypeFromList(list[0]);
            if (type == ListSettingsType.Other)
                return null;

            if (!long.TryParse(list[1], out long id))
                return null;

            return new SelectedListSettingsItemDTO(id, type);
        }
    }
}
