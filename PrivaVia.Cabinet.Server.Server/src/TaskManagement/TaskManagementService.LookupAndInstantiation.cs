/*
 * Looks up the task guide attached to a case, reports guide data, moves a case onto the current
 * guide definition, and instantiates a guide for a case. Most read methods call CheckCaseAccess
 * before touching guide data. InstantiateAndSaveTaskGuide first verifies the license and the case.
 * It then calls GetOrCreateNewTaskGuide, which matches a stored TaskGuide by key and checksum and
 * creates one only when none matches. The instance, extension-record defaults and log entry follow
 * in that order.
 */
#region

using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.Text.Json;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.Extensions;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideFields;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Utility;
using PrivaVia.CMail;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ErrorHandling;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using static PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideHandler;
using static PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideInstanceHandler;
using static PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideItemHandler;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Server.Users;
using PrivaVia.ErrorHandling;
using CuttingEdge.Conditions;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ValidatorExtensions = CuttingEdge.Conditions.ValidatorExtensions;

#endregion

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
	public partial class TaskManagementService
	{
        public string GetTaskGuideKey(long caseNodeId)
        {
            CheckCaseAccess(caseNodeId, CaseService.AccessTypeEnum.Read, false);
            // The access check runs first, so a caller without read access gets an exception
            // instead of the key.
            return TaskGuideInstanceHandler.GetTaskGuideKeyFromCaseNodeId(caseNodeId);
        }

        public long? GetTaskGuideId(long caseNodeId)
        {
            return GetTaskGuideFromCaseNodeId(caseNodeId).Id;
        }

        public long? GetTaskGuideInstanceID(long caseNodeId)
        {
            CheckCaseAccess(caseNodeId, CaseService.AccessTypeEnum.Read, false);
            // The null-conditional returns null when no instance is found for the case.
            return TaskGuideInstanceHandler.GetFromCaseNodeId(caseNodeId, false)?.Id;
        }

        public string GetTaskGuideTitle(long caseNodeId)
        {
            CheckCaseAccess(caseNodeId, CaseService.AccessTypeEnum.Read, false);
            return GetTaskGuideFromCaseNodeId(caseNodeId).LocalizedTitle;
        }

        public GetTaskGuideDataDTO GetTaskGuideData(GetTaskGuideDataArgs args)
        {
            ValidatorExtensions.IsNotNull(Condition.Requires(args));
            CheckCaseAccess(args.CaseNodeId, CaseService.AccessTypeEnum.Read, false);
            var ret = new GetTaskGuideDataDTO();
            // The null-conditionals below let a case without a guide return a null Key and Title,
            // while TaskGuides is still filled with the available guides.
            var taskGuide = GetTaskGuideFromCaseNodeId(args.CaseNodeId, false);
            ret.Key = taskGuide?.TaskGuideKey;
            ret.Title = taskGuide?.LocalizedTitle;
            ret.TaskGuides = GetAvailableTaskGuides();
            return ret;
        }
		public void UpdateTaskGuide(UpdateTaskGuideArgs args)
		{
			ValidatorExtensions.IsNotNull(Condition.Requires(args));
			// The privilege check comes before the write-access check on the case, so a caller
			// lacking TaskGuideChanger fails without the case being loaded.
			if (!CurrentUserInfo.HasUserPrivilege(PrivilegeTypeType.TaskGuideChanger))
				throw new MissingPrivilegeException(PrivilegeTypeType.TaskGuideChanger);
			var _case = CheckCaseAccess(args.CaseNodeId, CaseService.AccessTypeEnum.Write);
			// A closed case cannot be switched to another guide version.
			if (_case.Status == CaseBase.CaseStatus.Closed) throw new ValidationException(_("Case is closed"));

			// Switching only updates an existing guide; a case with no key has nothing to update.
			if(string.IsNullOrEmpty(_case.TaskGuideKey))
				throw new ValidationException(_("Case does not have an existing task guide."));

			var instance = TaskGuideInstanceHandler.GetFromCaseNodeId(args.CaseNodeId, true);
			var taskGuide = TaskGuideHandler.Get(instance.TaskGuideId);
		       
		    // The stored guide's checksum is compared with the currently parsed definition. If
		    // they are equal, nothing changed and the call is rejected. If no definition is found
		    // (def is null), execution falls through to the switch.
		    var def	= TaskGuideParser.GetElement(_case.TaskGuideKey,false);
			if (def != null && taskGuide.Checksum == def.Checksum)
				throw new ValidationException(_("Task guide is up to date."));

			// The switcher is built for the case's own key, so the guide key stays the same and
			// only the version changes.
			TaskGuideSwitcher.Create(_case.TaskGuideKey).Switch(args.CaseNodeId);
		}

		public long? GetTaskIdFromCaseNodeId(long caseNodeId, string itemKey)
		{
			var taskGuideId = GetTaskGuideFromCaseNodeId(caseNodeId).Id;
			// Returns null when the case's guide has no Id, instead of querying items with a null
			// id.
			if (taskGuideId != null) return GetTaskIdFromTaskGuideId(taskGuideId, itemKey);
			return null;
		}

		public long? GetTaskIdFromTaskGuideId(long taskGuideId, string itemKey)
		{
			// Null when the guide has no item with that key.
			return TaskGuideItemHandler.GetFromItemKey(taskGuideId, itemKey)?.Id;
		}

		public GetMatterTaskDossiersResult GetMatterTaskDossiers(GetMatterTaskDossiersArgs args)
		{
			ValidatorExtensions.IsNotNull(Condition.Requires(args));
			CheckCaseAccess(args.CaseNodeId, CaseService.AccessTypeEnum.Read, false);

			// Passing typeof(MatterTask) restricts validation to matter tasks; the out values feed
			// the field lookup and task load below.
			CheckValidTask(args.CaseNodeId,args.TaskId,out var instance, out var taskBase, typeof(MatterTask));

			var fieldsDefinition = TaskGuideFieldsService.GetInfoFieldsFromTaskGuideId(instance.TaskGuideId);

		    // The cast depends on the type check above; the fields definition comes from the
		    // instance's own guide version.
		    var task = (MatterTask)LoadTaskPlain(instance, fieldsDefinition, taskBase);

			return new GetMatterTaskDossiersResult
			{
                DynamicData = task.GetDynamicDataDTOs(instance.Id)
			};
		}

		public TaskDocumentsDTO GetTaskDocumentsDTO(long taskId, long caseNodeId)
		{
			CheckCaseAccess(caseNodeId, CaseService.AccessTypeEnum.Read, false);
			// Null is passed as the type, so any task kind passes validation and the switch below
			// decides support.
			CheckValidTask(caseNodeId, taskId, out var instance, out var taskBase, null);
			switch (taskBase)
			{
				case SelfServiceTask selfServiceTask:
					var taskFieldsDefinition = TaskGuideFieldsService.GetInfoFieldsFromTaskGuideId(instance.TaskGuideId);
                    // Lazy defers fetching the case's extension record until something needs it.
                    // Sharing one Lazy between the calculation environment and the DTO conversion
                    // fetches it at most once.
                    var lazyExtensionRecordInfo = new Lazy<ExtensionRecordDTO>(() => ExtensionRecordService.GetCaseInfo(caseNodeId));
                    var lazyCalculationEnvironment = GetLazyVarCalculationEnvironment(instance, taskFieldsDefinition, false, false, lazyExtensionRecordInfo);

					var task = (SelfServiceTask)LoadTaskPlain(instance, taskFieldsDefinition, selfServiceTask);

					return TaskGuideDocumentUtility.TaskDocumentsToDTO(caseNodeId, instance.Id, task.Documents, task, taskFieldsDefinition, lazyCalculationEnvironment, lazyExtensionRecordInfo);
				default:
					// Only SelfServiceTask has documents to convert; every other task kind is
					// rejected.
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Get or create TaskGuide for taskGuideKey. Create (and save) instance for caseNodeId.
		/// </summary>
		/// <param name="taskGuideKey"></param>
		/// <param name="caseNodeId"></param>
		/// <param name="debugForceCreate">If true, will force creation of new taskGuide, ignoring any existing ones with the same checksum.</param>
		/// <returns></returns>
		public InstantiateTaskGuideResult InstantiateAndSaveTaskGuide(string taskGuideKey, long caseNodeId, bool debugForceCreate = false)
		{
			// The null key is rejected before the license and case checks do any work.
			ValidatorExtensions.IsNotNull(Condition.Requires(taskGuideKey, nameof(taskGuideKey)));
			VerifyLicense();
			CheckCaseForOperation(caseNodeId);
			var taskGuide = GetOrCreateNewTaskGuide(taskGuideKey, debugForceCreate);

			// Creates or returns existing
			var instance = CreateOrUpdateTaskGuideInstance(caseNodeId, taskGuide);
			// Fields are read from the guide's InfoFieldsXml_Id, so they match the guide version
			// just chosen.
			var fieldsDefinition = TaskGuideFieldsService.GetInfoFieldsFromId(taskGuide.InfoFieldsXml_Id);

			// Seeds the case's extension record with the definition's default values after the
			// instance exists.
			TaskGuideFieldsService.CreateOrUpdateExtensionRecordWithDefaults(instance.CaseNodeId, fieldsDefinition);
            // The logged text is the guide title followed by the localization context of the key.
            LogDB.WriteTaskGuideAdded(CurrentUserInfo, caseNodeId, taskGuide.Title + TaskGuideUtility.LocalizationContext(taskGuideKey));
            return new InstantiateTaskGuideResult
            {
                TaskGuide = taskGuide,
                TaskGuideInstance = instance
            };
        }

        /// <summary>
        /// Creates a new TaskGuide and version if there is not an existing with checksum for taskGuideKey.
        /// Also creates and commits a corresponding TaskGuideVersion if a new instance is created.
        /// </summary>
        /// <param name="taskGuideKey"></param>
        /// <param name="debugForceCreate">If true, will force creation of new taskGuide, ignoring any existing ones with the same checksum.</param>
        /// <returns></returns>
        public TaskGuide GetOrCreateNewTaskGuide(string taskGuideKey, bool debugForceCreate = false)
		{
			TaskGuide ret;

            // includeUncommitted = true since we want to reuse even though content is uncommitted
            var taskGuideDefinition = TaskGuideParser.GetElement(taskGuideKey, true);

            // If we want to debug (e.g. change something in the task guide) we can force a new one
            var checksumToLookFor = debugForceCreate
                ? "DebugForceCreate-" + Guid.NewGuid().ToString()
                : taskGuideDefinition.Checksum;

            // The checksum is recorded as the current version for the key before the lookup. With
            // debugForceCreate, that is the random checksum.
            new TaskGuideCurrentVersionHandler().CreateOrUpdate(taskGuideKey, checksumToLookFor);

            // The first lookup finds only committed guides with this key and checksum.
            ret = TaskGuideHandler.Get(taskGuideDefinition.Key, checksumToLookFor);
            
            // in some corner cases we don't have information about the guide in the current version table because we only search for not uncommitted
            if (ret == null && TaskGuideHandler.UncommittedExists(taskGuideDefinition.Key, checksumToLookFor))
            {
                // Fallback that also accepts an uncommitted guide, and only when one is known to
                // exist.
                ret = TaskGuideHandler.Get(taskGuideDefinition.Key, checksumToLookFor, false, true);
            }
            
            if (ret == null)
            {
                // With debugForceCreate, the new guide takes the random checksum. It is then found
                // only by that string, never by a normal lookup with the definition's checksum.
                var newTaskGuide = CreateTaskGuide(taskGuideDefinition);
                if (debugForceCreate) newTaskGuide.Checksum = checksumToLookFor;
                // Persisting here means the next call with the same key and checksum reuses this
                // guide instead of creating another.
                Save(newTaskGuide);
                ret = newTaskGuide;
            }

            return ret;
		}
	}
}
