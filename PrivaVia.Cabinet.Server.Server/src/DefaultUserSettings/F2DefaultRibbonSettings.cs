/*
 * Stores and applies default ribbon settings. Each default setting item has one row per ribbon
 * window, holding whether quick access and hidden items belong to the default, together with the
 * item identifiers as combined strings. The service builds these rows either from explicit item
 * lists in the request or by copying the target user's current ribbon for that window. Pushing
 * merges the rows into a user's ribbon settings by window name, updating matches and adding
 * missing windows, while refetching copies the current user's ribbon back into rows that already
 * exist. Windows are matched by comparing the user setting's window string with the enum's
 * ToString().
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.DefaultUserSettings;
using PrivaVia.Product.F2.Common.F2UserSettings;

namespace PrivaVia.Cabinet.Server.Server.DefaultUserSettings
{
    /// <summary>
    /// One default ribbon row, scoped to a default setting by F2DefaultSettingsId and to a single
    /// window; the Has flags say which of the two identifier strings the default controls.
    /// </summary>
    [Relation("F2DefaultRibbonSettings")]
    public class F2DefaultRibbonSettings
    {
        [Mapping(Field.PrimaryKey)]
        public int Id { get; set; }
        public int F2DefaultSettingsId { get; set; }
        public F2RibbonSettingsWindow Window { get; set; }
        public bool HasQuickAccessItems { get; set; }
        public string QuickAccessItems { get; set; }
        public bool HasHiddenItems { get; set; }
        public string HiddenItems { get; set; }

        [Obsolete("For serialization purposes only")]
        public F2DefaultRibbonSettings() { }

        public F2DefaultRibbonSettings(int f2DefaultSettingsId, F2RibbonSettingsWindow window, bool hasQuickAccessItems, string quickAccessItems, bool hasHiddenItems, string hiddenItems)
        {
            F2DefaultSettingsId = f2DefaultSettingsId;
            Window = window;
            HasQuickAccessItems = hasQuickAccessItems;
            QuickAccessItems = quickAccessItems;
            HasHiddenItems = hasHiddenItems;
            HiddenItems = hiddenItems;
        }

        /// <summary>
        /// Identifier strings are stored combined and are split back into lists only when the DTO
        /// is built.
        /// </summary>
        public DefaultRibbonSettingDTO ToDTO() => new DefaultRibbonSettingDTO(Window, HasQuickAccessItems, F2RibbonSettings.SplitRibbonItemIdentifiers(QuickAccessItems), HasHiddenItems, F2RibbonSettings.SplitRibbonItemIdentifiers(HiddenItems));

        /// <summary>
        /// Only the parts the default controls are refreshed from the user's settings, and an
        /// unflagged part keeps its stored string.
        /// </summary>
        public void Update(F2RibbonSettings settings)
        {
            if (HasQuickAccessItems)
            {
                QuickAccessItems = settings.QuickAccessItemIdentifiers;
            }
            if (HasHiddenItems)
            {
                HiddenItems = settings.HiddenItemIdendifiers;
            }
        }

        /// <summary>
        /// A user setting stores its window as a string, so the enum is converted with ToString()
        /// for the comparison.
        /// </summary>
        public bool SameWindow(F2RibbonSettings setting) => setting.Window.Equals(Window.ToString());
    }

    public class F2DefaultRibbonSettingsHandler
    {
        GenericHandler<F2DefaultRibbonSettings> Handler { get; set; }
        public F2RibbonHandler F2RibbonSettingsHandler { get; set; }

        public F2DefaultRibbonSettingsHandler()
        {
            Handler = new GenericHandler<F2DefaultRibbonSettings>();
            F2RibbonSettingsHandler = new F2RibbonHandler();
        }

        /// <summary>
        /// Rows are keyed by F2DefaultSettingsId, so Get returns every window row of one default
        /// setting and Delete removes them all together.
        /// </summary>
        public List<F2DefaultRibbonSettings> Get(int defaultSettingsItemId) => Handler.Read("F2DefaultSettingsId = @param1", defaultSettingsItemId);

        /// <summary>
        /// The key returned by the generic handler is cast to int.
        /// </summary>
        public int Create(F2DefaultRibbonSettings ribbonSettings) => (int)Handler.Create(ribbonSettings);

        public void Update(F2DefaultRibbonSettings ribbonSettings) => Handler.Update(ribbonSettings);

        public void Delete(int defaultSettingsItemId) => Handler.Delete("F2DefaultSettingsId = @param1", defaultSettingsItemId);
    }

    /// <summary>
    /// Ribbon-specific service built on the base create and update flow; the push and refetch entry
    /// points are internal.
    /// </summary>
    public class F2DefaultRibbonSettingsService : F2DefaultSettingsService
    {
        F2RibbonHandler F2RibbonSettingsHandler { get; }
        F2DefaultRibbonSettingsHandler F2DefaultRibbonSettingsHandler { get; }

        public F2DefaultRibbonSettingsService()
        {
            F2RibbonSettingsHandler = new F2RibbonHandler();
            F2DefaultRibbonSettingsHandler = new F2DefaultRibbonSettingsHandler();
        }

        public DefaultRibbonSettingsDTO CreateDefaultRibbonSettings(CreateDefaultRibbonSettingArgs args)
        {
            return CreateDefaultSetting(args, (item) =>
            {
                CreateDefaultRibbonSettings(item.Id, item.UserDocId, args.SelectedRibbonSettings);
                return GetDTO(item);
            });
        }

        public DefaultRibbonSettingsDTO UpdateDefaultRibbonSettings(UpdateDefaultRibbonSettingArgs args)
        {
            return UpdateDefaultSetting(args.DefaultUserSetting, (item) =>
            {
                CreateDefaultRibbonSettings(args.DefaultUserSetting.Id, args.DefaultUserSetting.UserDocId, args.SelectedRibbonSettings);
                return GetDTO(item);
            });
        }

        public void DeleteDefaultRibbonSettings(int defaultUserSettingId) => F2DefaultRibbonSettingsHandler.Delete(defaultUserSettingId);

        public OverwriteF2RibbonSettingsDTO OverwriteF2RibbonSettings(OverwriteF2RibbonSettingsArgs args)
        {
            // The push and the read both use the id from UserHandler.GetUserId for the current
            // user, so the returned DTO shows the ribbon after the merge.
            int userId = UserHandler.GetUserId(CurrentUserInfo);
            PushDefaultRibbonSettings(args.DefaultSettingId, userId);

            List<F2RibbonSettings> ribbonSettings = F2RibbonSettingsHandler.Get(userId);

            CreateOperation(OperationType.Push, args.DefaultSettingId);

            return new OverwriteF2RibbonSettingsDTO() { Settings = ribbonSettings.Select(setting => setting.ToDTO()).ToList() };
        }

        internal DefaultRibbonSettingsDTO RefetchDefaultRibbonSettings(F2UserDefaultSettingsItem item)
        {
            // Reads the current user's ribbon, not that of the item's user, and folds it into the
            // item's existing rows.
            List<F2RibbonSettings> ribbonSettings = F2RibbonSettingsHandler.Get(UserHandler.GetUserId(CurrentUserInfo));
            List<F2DefaultRibbonSettings> defaultRibbonSettings = F2DefaultRibbonSettingsHandler.Get(item.Id);

            foreach (F2RibbonSettings ribbonSetting in ribbonSettings)
            {
                F2DefaultRibbonSettings defaultSetting = defaultRibbonSettings.FirstOrDefault(ds => ds.SameWindow(ribbonSetting));
                // Windows the default does not cover are skipped, so a refetch never adds rows and
                // only refreshes existing ones.
                if (defaultSetting == null) continue;

                defaultSetting.Update(ribbonSetting);

                F2DefaultRibbonSettingsHandler.Update(defaultSetting);
            }

            DefaultRibbonSettingsDTO result = GetDTO(item);
            return result;
        }

        internal void PushDefaultRibbonSettings(int defaultSettingsId, int docId)
        {
            List<F2RibbonSettings> ribbonSettings = F2RibbonSettingsHandler.Get(docId);
            // Window names must be unique within a user's settings, because ToDictionary throws on
            // a duplicate key.
            Dictionary<string, F2RibbonSettings> ribbonDictionary = ribbonSettings.ToDictionary(rs => rs.Window);
            List<F2DefaultRibbonSettings> defaultRibbonSettings = F2DefaultRibbonSettingsHandler.Get(defaultSettingsId);
            foreach (F2DefaultRibbonSettings setting in defaultRibbonSettings)
            {
                // Example: the user has Main and Mail and the default has Mail and Calendar. Mail
                // is updated in place, Calendar is added as a new setting, and Main is left
                // unchanged.
                if (ribbonDictionary.TryGetValue(setting.Window.ToString(), out F2RibbonSettings existing))
                {
                    existing.UpdateFromDefault(setting);
                }
                else
                {
                    F2RibbonSettings newRibbonSettings = new F2RibbonSettings(docId, setting);
                    ribbonSettings.Add(newRibbonSettings);
                }
            }

            // The whole merged list, existing and new entries alike, is written back in one Set
            // call.
            F2RibbonSettingsHandler.Set(docId, ribbonSettings);
        }

        public List<DefaultRibbonSettingDTO> GetSelectedDefaultRibbonSettings(int defaultSettingsId)
        {
            List<F2DefaultRibbonSettings> settings = F2DefaultRibbonSettingsHandler.Get(defaultSettingsId);

            return settings.Select(item => item.ToDTO()).ToList();
        }

        DefaultRibbonSettingsDTO GetDTO(F2UserDefaultSettingsItem item)
        {
            List<DefaultRibbonSettingDTO> selectedRibbonSettings = GetSelectedDefaultRibbonSettings(item.Id);
            return item.ToDTO(selectedRibbonSettings);
        }

        void CreateDefaultRibbonSettings(int defaultSettingsId, int targetUserDocId, List<DefaultRibbonSettingArgs> ribbonSettings)
        {
            // Old rows are removed first, so after the loop the item has one row per entry in
            // ribbonSettings.
            F2DefaultRibbonSettingsHandler.Delete(defaultSettingsId);

            // The target user's settings are read once and shared by every entry that copies from
            // them.
            List<F2RibbonSettings> targetUserSettings = F2RibbonSettingsHandler.Get(targetUserDocId);

            // Update args carry explicit item lists that are combined into strings; any other args
            // copy the target user's current strings for that window.
            foreach (DefaultRibbonSettingArgs ribbonSetting in ribbonSettings)
            {
                (string quickAccessItemRibbonIdentifiers, string hiddenItemIdendifiers) = ribbonSetting is DefaultRibbonSettingUpdateArgs defaultRibbonSettingUpdateArgs ?
                    CreateDefaultRibbonSettingsFromArgs(defaultRibbonSettingUpdateArgs) :
                    GetRibbonSettingItemsFromExistingSettings(targetUserSettings, ribbonSetting);

                // The Has flags always come from the request, even when the identifier strings
                // were copied or are null.
                F2DefaultRibbonSettingsHandler.Create(new F2DefaultRibbonSettings(defaultSettingsId, ribbonSetting.Window,
                                                         ribbonSetting.HasQuickAccessItems, quickAccessItemRibbonIdentifiers,
                                                         ribbonSetting.HasHiddenItems, hiddenItemIdendifiers));
            }
        }

        (string QuickAccessRibbonIdentifiers, string HiddenItemIdendifiers) GetRibbonSettingItemsFromExistingSettings(List<F2RibbonSettings> targetUserSettings, DefaultRibbonSettingArgs ribbonSetting)
        {
            F2RibbonSettings existingSettingsForRibbon = targetUserSettings.FirstOrDefault(s => s.Window == ribbonSetting.Window.ToString());
            // A window the user has no settings for yields null for both strings.
            if (existingSettingsForRibbon == null) return (null, null);

            return (existingSettingsForRibbon?.QuickAccessItemIdentifiers, existingSettingsForRibbon?.HiddenItemIdendifiers);
        }

        (string QuickAccessRibbonIdentifiers, string HiddenItemIdendifiers) CreateDefaultRibbonSettingsFromArgs(DefaultRibbonSettingUpdateArgs updateArgs)
        {
            // Explicit item lists are joined into the stored string format, which is the reverse
            // of the split used in ToDTO.
            return (
                F2RibbonSettings.CombineRibbonItemIdentifiers(updateArgs.QuickAccessItems),
                F2RibbonSettings.CombineRibbonItemIdentifiers(updateArgs.HiddenItems)
            );
        }
    }
}
