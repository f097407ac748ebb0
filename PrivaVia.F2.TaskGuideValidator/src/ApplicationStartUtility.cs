/*
 * Registers the service implementations this standalone validator needs in the shared object
 * container, and lets positional command-line arguments replace the directory settings the parsers
 * read. The current user, task guide DB validator and both bus interfaces are bound to the Dummy
 * types, and the settings cache and wrapper to their concrete types. Program calls SetUp before
 * OverwriteAppSettings. When the task guide folder is replaced, the static DirectoryPath of the
 * file-watch parsers is reassigned so that guide enumeration and parsing use the new folder.
 */
using PrivaVia.Cabinet.Server.Server;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.Localization;
using PrivaVia.Cabinet.Server.Server.SearchTemplates;
using PrivaVia.Cabinet.Server.Server.TaskManagement;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideDBValidator;
using PrivaVia.Castle;
using PrivaVia.DBAppSettings;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Utility;
using Castle.MicroKernel.Registration;

namespace PrivaVia.F2.TaskGuideValidator
{
    public static class ApplicationStartUtility
    {
        public static void SetUp()
        {
            ObjectContainer.Instance.Register(
                Component.For<IDBAppSettingCache>().ImplementedBy<DBAppSettingsCache>()
            );
            ObjectContainer.Instance.Register(
                Component.For<IDBAppSettingsWrapper>().ImplementedBy<AppSettingToDBAppSettingWrapper>()
            );
            ObjectContainer.Instance.Register(
                Component.For<ICurrentUserService>().ImplementedBy<DummyCurrentUserService>()
            );
            ObjectContainer.Instance.Register(
                Component.For<ISharedSettingsService>().ImplementedBy<SharedSettingsService>()
            );
            ObjectContainer.Instance.Register(
                Component.For<ITaskGuideDBValidator>().ImplementedBy<DummyTaskGuideDBValidator>()
            );
            ObjectContainer.Instance.Register(Component.For<ICBus>().ImplementedBy<DummyCBus>());
            ObjectContainer.Instance.Register(Component.For<ICSyncBus>().ImplementedBy<DummyCSyncBus>());
        }

        /// <summary>
        /// The arguments are positional: args[0] is the task guide folder, args[1] the search
        /// templates folder, args[2] the localization files folder and args[3] the task guide
        /// schema folder. Arguments past the fourth are ignored. For example, two arguments
        /// override only the guide and search template folders and leave the other two as
        /// configured.
        /// </summary>
        public static void OverwriteAppSettings(string[] args)
        {
            if (args.Length >= 1)
            {
                TaskManagementAppSettings.TaskGuideDir.OverrideWithValue(args[0]);
                // The parsers' DirectoryPath is assigned from this setting, so it has to be
                // reassigned after the override or the parsers would keep the previous folder.
                ResetDirs();
            }

            if (args.Length >= 2)
                SearchTemplatesAppSettings.Dir.OverrideWithValue(args[1]);
            if (args.Length >= 3)
                LocalizationAppSettings.LocalizeFileDir.OverrideWithValue(args[2]);
            if (args.Length >= 4)
                TaskManagementAppSettings.TaskGuideSchemaDir.OverrideWithValue(args[3]);
        }

        /// <summary>
        /// Each closed FileWatchParser type (guide, info fields and module definitions) has its
        /// DirectoryPath set on its own, and all three point at the task guide folder.
        /// </summary>
        private static void ResetDirs()
        {
            FileWatchParser<string, global::PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions.TaskGuideDefinition>.DirectoryPath =
                TaskManagementAppSettings.TaskGuideDir;
            FileWatchParser<bool, global::PrivaVia.Product.F2.Common.TaskManagement.Fields.InfoFieldsDefinition>.DirectoryPath =
                TaskManagementAppSettings.TaskGuideDir;
            FileWatchParser<string, global::PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions.ModuleDefinition>.DirectoryPath =
                TaskManagementAppSettings.TaskGuideDir;
        }
    }
}
