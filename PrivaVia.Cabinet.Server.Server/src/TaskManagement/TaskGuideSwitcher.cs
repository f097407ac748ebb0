/*
 * Moves a case from its current task guide to the guide with a given key. Create constructs the
 * switcher and loads the new guide, its variables and its field definitions once, and every later
 * Switch call reuses them. Switch checks that nobody else is editing the case information and that
 * both guides have real item keys, unless forced. If the case already uses the new guide, it only
 * updates the instance settings. Otherwise it creates or updates the case's field record with
 * defaults, points the instance at the new guide, writes the module log, and removes the old guide
 * once nothing uses it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.Extensions;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideFields;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.NgDP.Sending;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Utility;
using log4net;
using PrivaVia.Cabinet.Server.Server.TaskManagement.AppSettings;
using PrivaVia.Cabinet.Server.Log;
using static PrivaVia.F2.NgDP.Sending.NgDPAppSettings;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    /// <summary>
    /// Thrown when a guide contains an item whose key was generated automatically.
    /// </summary>
    public class TaskGuideSwitchNotAllowedException : Exception
    {
        public TaskGuideSwitchNotAllowedException(string message) : base(message)
        {

        }
    }

    public class TaskGuideSwitcher
    {
        protected static readonly ILog Logger = LogManager.GetLogger(typeof(TaskGuideSwitcher));
        /// <summary>
        /// Localizes format strings; used for the lock message.
        /// </summary>
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        private string TaskGuideKey { get; }
        private EsdhUserInfo CurrentUser { get; }
        private bool ForceSwitchOnOldGuides { get; }
        private TaskManagementService TaskManagementService { get; }
        private TaskGuideFieldsService FieldsService { get; }
        private TaskGuide NewTaskGuide { get; set; }
        private IReadOnlyList<VarDTO> VarDTOs { get; set; }
        private InfoFieldsDefinition FieldDefinitions { get; set; }

        /// <summary>
        /// Private, so instances come only from Create, which always runs Initialize. The services
        /// are created inside an impersonation scope for the user captured here.
        /// </summary>
        private TaskGuideSwitcher(string taskGuideKey, bool forceSwitchOnOldGuides)
        {
            CurrentUser = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            TaskGuideKey = taskGuideKey;
            ForceSwitchOnOldGuides = forceSwitchOnOldGuides;
            using (new CurrentUserImpersonator(CurrentUser))
            {
                TaskManagementService = new TaskManagementService();
                FieldsService = new TaskGuideFieldsService();
            }
        }

        public static TaskGuideSwitcher Create(string taskGuideKey, bool forceSwitchOnOldGuides = false)
        {
            //1. We read information from task guide file
            var taskGuideSwitcher = new TaskGuideSwitcher(taskGuideKey, forceSwitchOnOldGuides);
            taskGuideSwitcher.Initialize();
            return taskGuideSwitcher;
        }

        private void Initialize()
        {
            // The Id of this guide gives the variables, and its InfoFieldsXml_Id gives the field
            // definitions.
            NewTaskGuide = TaskManagementService.GetOrCreateNewTaskGuide(TaskGuideKey);
            VarDTOs = TaskManagementService.GetVarDTOs(NewTaskGuide.Id);
            FieldDefinitions = FieldsService.GetInfoFieldsFromId(NewTaskGuide.InfoFieldsXml_Id);

            // Forcing skips the item-key check for both the new and the old guide.
            if (!ForceSwitchOnOldGuides)
                ThrowOnMissingItemKeyInTaskGuide(NewTaskGuide.Id, "new task guide");

        }

        public void Switch(long caseNodeId)
        {
            Logger.Debug($"Task guide switch for case with nodeid = '{caseNodeId}'");

            // Checked first, so a locked case is refused before anything is read or written.
            ThrowIfTaskGuideLockedByAnotherUser(caseNodeId);

            // 2. We read the current task guide of the case
            var oldTaskguide = TaskManagementService.GetTaskGuideFromCaseNodeId(caseNodeId);

            if (!ForceSwitchOnOldGuides)
                ThrowOnMissingItemKeyInTaskGuide(oldTaskguide.Id, "old task guide");

            // Equal ids mean the case already uses this guide: only the default layout version and
            // main document type are written, with no field defaults, module log or guide removal.
            if (oldTaskguide.Id == NewTaskGuide.Id)
            {
                Logger.Info($"Reusing existing static task guide for case with nodeid = '{caseNodeId}'. Checksum = '{oldTaskguide.Checksum}' is the same as the current installed task guide in the task guides folder.");
                Logger.Info($"Updating default LayoutVersion (if needed) for case with nodeid = '{caseNodeId}'.");
                TaskGuideInstanceHandler taskGuideInstanceHandler = new TaskGuideInstanceHandler();
                taskGuideInstanceHandler.UpdateForCaseNodeId(
                    caseNodeId,
                    oldTaskguide.Id,
                    oldTaskguide.TaskGuideKey,
                    TaskGuideParsingAppSettings.DefaultTaskGuideLayoutVersion,
                    (PrivaVia.Product.F2.Common.NgDP.NgDPMainDocumentType)MainDocument.Value);
                return;
            }

            // 3. We recalculate this calculation algorithm
            CreateNewEmptyFields(caseNodeId);

            // Logged only when the key differs; the same key with a different id still takes the
            // full switch path.
            if (oldTaskguide.TaskGuideKey != TaskGuideKey)
                Logger.Debug($"Task guide switch for case with nodeid = '{caseNodeId}' with different task guide keys: Old key = '{oldTaskguide.TaskGuideKey}', new key = '{TaskGuideKey}'");

            // 4. We store the information in the database
            TaskGuideInstanceHandler taskGuideInstanceHandler1 = new TaskGuideInstanceHandler();
            taskGuideInstanceHandler1.UpdateForCaseNodeId(
                caseNodeId,
                NewTaskGuide.Id,
                NewTaskGuide.TaskGuideKey,
                TaskGuideParsingAppSettings.DefaultTaskGuideLayoutVersion,
                (PrivaVia.Product.F2.Common.NgDP.NgDPMainDocumentType)NgDPAppSettings.MainDocument.Value
            );

            // For module log
            var currentUser = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            LogDB.WriteTaskGuideChanged(currentUser, caseNodeId, NewTaskGuide.Title + TaskGuideUtility.LocalizationContext(NewTaskGuide.TaskGuideKey));

            // Checked after this case has been moved off the old guide, so this case no longer
            // points at it.
            bool stillInUse = taskGuideInstanceHandler1.IsTaskGuideInUse(oldTaskguide.Id);
            if (!stillInUse)
            {
                Logger.Debug($"Static TaskGuide with id={oldTaskguide.Id} is nolonger in use. It is deleted.");
                var taskGuideHandler = new TaskGuideHandler();
                taskGuideHandler.Remove(oldTaskguide.Id);
            }
        }

        private void CreateNewEmptyFields(long caseNodeId)
        {
            FieldsService.CreateOrUpdateExtensionRecordWithDefaults(caseNodeId, FieldDefinitions, TaskManagementService, NewTaskGuide, VarDTOs);
        }

        private void ThrowOnMissingItemKeyInTaskGuide(long taskGuideId, string guideDescriptionForLog)
        {
            // Any item key starting with "AutoItemKey-" counts as missing; the first one found is
            // looked up only to put its title in the message.
            var taskGuideItemHandler = new TaskGuideItemHandler();

            var itemKeys = taskGuideItemHandler.GetItemKeysFromTaskGuide(taskGuideId);

            var missingItemKey = itemKeys.FirstOrDefault(itemKey => itemKey.StartsWith("AutoItemKey-"));

            if (missingItemKey != null)
            {
                var taskGuideItem = taskGuideItemHandler.GetFromItemKey(taskGuideId, missingItemKey);
                string exceptionMessage = "Missing item key for task/process with Title '" + taskGuideItem.Title + "' in " + guideDescriptionForLog;
                Logger.Debug(exceptionMessage);
                throw new TaskGuideSwitchNotAllowedException(exceptionMessage);
            }
        }

        private void ThrowIfTaskGuideLockedByAnotherUser(long caseNodeId)
        {
            // Any editor listed for the case information blocks the switch; the message names the
            // first one.
            var concurrencies = DocumentEditorsHandler.GetDocumentEditors(ExtensionConstants.CreateCaseInfoEditorKey(caseNodeId), CurrentUser);
            ConcurrentEditorInfo concurrent = concurrencies.FirstOrDefault();
            if (concurrent != null)
                throw new LockedByAnotherUserException(_("Cannot switch task guide because '{0}' is editing the case information.",
                    concurrent.UserName));
        }
    }
}
