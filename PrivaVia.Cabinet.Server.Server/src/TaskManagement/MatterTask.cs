/*
 * Creates dossiers (matters) on a case for a task guide item: one per data source row, or a single
 * one for the task itself when there is no data source. The constructor reads the task definition
 * into properties, Save persists receivers, the approval process and the button validations, and
 * Load restores them by validation context. MatterData holds per-row state: LoadDynamicData builds
 * it from stored dynamic list data, ExecuteTaskForOneRecord adds created dossiers to it,
 * SaveDynamicData writes it back, and the DTO builders read it. LoadDynamicData must therefore run
 * before execution or DTO population.
 */
#region usings

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using PrivaVia.APM;
using PrivaVia.Base;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.EnumType;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.FolderTrees;
using PrivaVia.Cabinet.Server.Server.TaskManagement.ApprovalProcess;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Messages;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideFields;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Utility;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.F2;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Methods;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Linq;
using PrivaVia.PdfGenerator;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Product.F2.Common.FolderTrees.CaseDossiers;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.UIRulesExtensions;
using PrivaVia.Product.F2.Common.TaskManagement.Utility;
using PrivaVia.Utility;
using Newtonsoft.Json.Linq;
using Rebus;
using PrivaVia.Windows;
using log4net;
using Newtonsoft.Json;
using PrivaVia.Cabinet.Server.Server.Instance;
#endregion

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
	[Relation( "TaskGuideMatterTaskItem", BaseTypeRelationColumn = "TaskGuideDossierTaskBaseItem_Id" )]
	public partial class MatterTask : DossierTaskBase
	{
		/// <summary>
		/// Per-row working state. ExtensionRowId is null for the single entry of a task without a
		/// data source, DossierNodeIds holds every dossier created for the row, and
		/// ActiveDossierNodeId is the latest one.
		/// </summary>
		protected class MatterDataItem
		{
			public Guid? ExtensionRowId { get; set; }
			public long? ActiveDossierNodeId { get; set; }
			/// <summary>
			/// Set only during execution when a form is found; LoadDynamicData does not fill it, so
			/// it is null after a plain load.
			/// </summary>
			public List<long> CreatedDocumentNodeIds { get; set; }
			public HashSet<long> DossierNodeIds { get; set; }
			public long? AssignedDossierNodeId { get; set; }
			public string ErrorMessage { get; set; }
		}

		public string ExecuteButtonUnfiredText { get; protected set; }
		public string ExecuteButtonFiredText { get; protected set; }

		/// <summary>
		/// Holds whatever GetFieldNameOrValue returned for the case folder; at execution it is
		/// merged with the row's fields into a '/'-separated folder path.
		/// </summary>
		[Mapping( ColumnName = "CaseFolder" )]
        public string CaseFolderFieldRef { get; protected set; }

		/// <summary>
		/// These created-matter values are field references or literal values; each is merged with
		/// the row's fields when the matter is created.
		/// </summary>
		public string CreatedMatterTitle { get; protected set; } = null;
		public string CreatedMatterContentText { get; protected set; } = null;
		public string CreatedMatterContentFileName { get; protected set; } = null;
		public string CreatedMatterSenderPartyNo { get; protected set; } = null;
		public string CreatedMatterSenderOrganizationNo { get; protected set; } = null;
		public string CreatedMatterResponsiblePartyNo { get; protected set; } = null;
		public string CreatedMatterResponsibleOrganizationNo { get; protected set; } = null;

		/// <summary>
		/// When set, this overrides the form's activation in GetActivation.
		/// </summary>
		public ItemActivationType? CreatedMatterActivation { get; protected set; }

        /// <summary>
        /// GetFormKey uses DocumentKey directly when present; FormKey is only used as a variable
        /// name looked up in the calculation fields.
        /// </summary>
        public string FormKey { get; protected set; } = null;
        public string DocumentKey { get; protected set; } = null;
		public string RecordTitleFieldRef { get; protected set; }

        public bool EnableAssignDossier { get; set; }

		public bool HideExecuteButton { get; set; }

		/// <summary>
		/// Null until LoadDynamicData runs; GetDynamicDataDTOs and ExecuteTask enumerate it without
		/// a null check, so they depend on that order.
		/// </summary>
		private List<MatterDataItem> MatterData { get; set; } = null;

		protected TaskGuideApprovalProcess ApprovalProcess { get; set; } = null;

		/// <summary>
		/// Saved with no record type, unlike the row-level button validations.
		/// </summary>
		private List<StateValidation> ExecuteButtonValidations { get; set; } = null;

        /// <summary>
        /// Assigned by Load only when DocumentKey matches one of the loaded forms; otherwise
        /// PopulateDTO falls back to the created-matter activation or None.
        /// </summary>
        private Form Form { get; set; } = null;

        #region Construction

        public MatterTask() : base()
        { }
        /// <summary>
        /// Copies the matter task definition into properties. Every validation definition becomes a
        /// StateValidation tagged with its button context; Load later relies on those contexts to
        /// sort the stored validations back into their lists.
        /// </summary>
        public MatterTask(TaskConstructorArgs args) : base(args)
        {
            MatterTaskDefinition def = (MatterTaskDefinition) args.TaskDefinition;

            //Only matter tasks has the assignbutton
            AssignButtonText = def.AssignButton?.Text;
            // With no assign button defined, assigning defaults to a copy.
            AssignButtonAssignAs = def.AssignButton?.AssignAs ?? AssignAsEnum.Copy;
            AssignedDossiersHeaderText = def.AssignedDossiersHeaderText?.Text;
            // The context given here is what Load filters on, so each list must keep its own
            // context value.
            AssignButtonValidations = (def.AssignButton?.Validations ?? new List<ValidationBaseDefinition>()).Select(v => v.CreateStateValidation(StateValidationContextEnum.AssignDossierButton)).ToList();
            AssignButtonValidations.ForEach(a => a.RegisterExternals(this));

            // Only matter task has the removeassignedbutton
            RemoveAssignedButtonText = def.RemoveAssignedButton?.Text;
            RemoveAssignedButtonValidations = (def.RemoveAssignedButton?.Validations ?? new List<ValidationBaseDefinition>()).Select(v => v.CreateStateValidation(StateValidationContextEnum.RemoveAssignedDossierButton)).ToList();
            RemoveAssignedButtonValidations.ForEach(a => a.RegisterExternals(this));

            // Only matter task has the executeonebutton
            ExecuteOneButtonText = def.List?.ExecuteOneButton != null ? def.List.ExecuteOneButton.Text : null;
			ExecuteOneButtonValidations = (def.List?.ExecuteOneButton?.Validations ?? new List<ValidationBaseDefinition>()).Select(v => v.CreateStateValidation(StateValidationContextEnum.ExecuteOneButton)).ToList();
            ExecuteOneButtonValidations.ForEach(a => a.RegisterExternals(this));


            CaseFolderFieldRef = GetFieldNameOrValue(def.CaseFolder);
            RecordTitleFieldRef = GetFieldNameOrValue(def.List?.RecordTitle);
            EnableAssignDossier = def.EnableAssignDossier;
			// True only when an execute button is defined and marked as hidden.
			HideExecuteButton = def.ExecuteButton != null && def.ExecuteButton.Hide;

            ExecuteButtonUnfiredText = def.ExecuteButton?.UnfiredText;
			ExecuteButtonFiredText = def.ExecuteButton?.FiredText;
			ExecuteButtonValidations = (def.ExecuteButton?.Validations ?? new List<ValidationBaseDefinition>()).Select(v => v.CreateStateValidation(StateValidationContextEnum.ExecuteButton)).ToList();
            ExecuteButtonValidations.ForEach(a => a.RegisterExternals(this));

            // Without a created-matter definition all created-matter values stay null and
            // Receivers becomes an empty list in the else branch.
            if (def.CreatedMatter != null)
            {
                CreatedMatterTitle = def.CreatedMatter.Title;
                CreatedMatterContentText = def.CreatedMatter.Content?.Text;
                CreatedMatterContentFileName = def.CreatedMatter.Content?.FileName;
                if (def.CreatedMatter.Sender != null)
                {
	                CreatedMatterSenderPartyNo = GetFieldNameOrValue(def.CreatedMatter.Sender.PartyNo);
	                // The obsolete numeric party number is used only when the new reference yields
	                // null and the obsolete value was marked as specified; it is formatted with
	                // the invariant culture so the text does not depend on the server's culture.
	                if(CreatedMatterSenderPartyNo == null && def.CreatedMatter.Sender.ObsoletePartyNoSpecified)
		                CreatedMatterSenderPartyNo = def.CreatedMatter.Sender.ObsoletePartyNo.ToString(CultureInfo.InvariantCulture);

	                CreatedMatterSenderOrganizationNo = GetFieldNameOrValue(def.CreatedMatter.Sender.OrganizationNo);
	                if(CreatedMatterSenderOrganizationNo == null && def.CreatedMatter.Sender.ObsoleteOrganizationNoSpecified)
		                CreatedMatterSenderOrganizationNo = def.CreatedMatter.Sender.ObsoleteOrganizationNo.ToString(CultureInfo.InvariantCulture);

	                // Passed on to ConvertSenderToEsdhParty when the matter is created.
	                NoSender = def.CreatedMatter.Sender.NoSender;
                }
                Receivers = def.CreatedMatter.Receivers.Select(r => new MailReceiver(r)).ToList();
                if (def.CreatedMatter.Responsible != null)
                {
	                CreatedMatterResponsiblePartyNo = GetFieldNameOrValue(def.CreatedMatter.Responsible.PartyNo);
	                if(CreatedMatterResponsiblePartyNo == null && def.CreatedMatter.Responsible.ObsoletePartyNoSpecified)
		                CreatedMatterResponsiblePartyNo = def.CreatedMatter.Responsible.ObsoletePartyNo.ToString(CultureInfo.InvariantCulture);

	                CreatedMatterResponsibleOrganizationNo = GetFieldNameOrValue(def.CreatedMatter.Responsible.OrganizationNo);
	                if(CreatedMatterResponsibleOrganizationNo == null && def.CreatedMatter.Responsible.ObsoleteOrganizationNoSpecified)
		                CreatedMatterResponsibleOrganizationNo = def.CreatedMatter.Responsible.ObsoleteOrganizationNo.ToString(CultureInfo.InvariantCulture);
                }

                // Both keys stay null when the created matter has no form or document.
                FormKey = def.CreatedMatter?.Form?.Value;
                DocumentKey = def.CreatedMatter?.Document?.Key;

                // The send channel is picked by the first configured option in this order:
                // OutputManager, DigitalMail, EMail, DigitalMailV3. If none is configured, SendVia
                // keeps its existing value.
                if(def.CreatedMatter.SendVia?.OutputManager != null)
                {
	                OutputManagerDefinition o = def.CreatedMatter.SendVia.OutputManager;
	                // Postal type and channel are taken only when their Specified flags are set;
	                // otherwise they are null.
	                PostalType = o.PostalTypeSpecified ? o.PostalType : null;
					Channel = o.ChannelSpecified ? o.Channel : null ;
					SendVia = SendViaType.OutputManager;
				}
                else if (def.CreatedMatter.SendVia?.DigitalMail != null) SendVia = SendViaType.DigitalMail;
                else if (def.CreatedMatter.SendVia?.EMail != null) SendVia = SendViaType.Email;
                else if (def.CreatedMatter.SendVia?.DigitalMailV3 != null)
                {
	                DigitalMailV3SendViaDefinition d = def.CreatedMatter.SendVia.DigitalMailV3;
	                SendVia = SendViaType.DigitalMailV3;

	                if(d.MailType != null)
	                {
	                    // The mail type is kept as text or expression, and the evaluation type
	                    // tells later code which of the two it is.
	                    DigitalMailV3MailTypeValue = d.MailType.TextOrExpression;
	                    DigitalMailV3MailTypeEvaluationType = d.MailType.EvaluationType;
	                }
	                else {
	                    // Without a mail type, DigitalMailV3 sends as the Ordinary type, with the name
	                    // treated as literal text.
	                    DigitalMailV3MailTypeValue = DigitalMailV3MailTypeEnum.Ordinary.ToString();
	                    DigitalMailV3MailTypeEvaluationType = PrivaVia.Cabinet.Server.Server.TaskManagement.Utility.DigitalMailV3MailTypeEvaluationType.Text;
	                }

	                DigitalMailV3SendAsMandatory = d.SendAsMandatory;
	                DigitalMailV3IsReplyable = d.IsReplyable;
                }
                CreatedMatterActivation = def.CreatedMatter.Activation;
                // The approval process is created here but only persisted in Save, after the item
                // itself has been saved.
                if (def.CreatedMatter.ApprovalProcess != null)
                {
	                ApprovalProcess = new TaskGuideApprovalProcess(def.CreatedMatter.ApprovalProcess);
                }
            }
            else Receivers = new List<MailReceiver>();
            // Runs for both branches, so receivers from the definition and the empty list are
            // handled alike.
            Receivers.ForEach(r => r.RegisterExternals(this));
        }
        #endregion

        #region ITaskGuideItem implementation
        /// <summary>
        /// Saves the base item first, then receivers, the approval process linked through this
        /// item's Id, and the four validation lists.
        /// </summary>
        public override void Save(SaveArgs args)
        {
            base.Save(args);

            // Save Receivers
            var mailReceiverHandler = new MailReceiverHandler();
            foreach (var r in Receivers)
            {
                // Each receiver registers its foreign keys before it is saved.
                r.RegisterForeignKeys();
                mailReceiverHandler.Save(r);
            }
            if (ApprovalProcess != null)
            {
	            ApprovalProcess.RegisterForeignKeys(Id);
	            var approvalProcessService = new TaskGuideApprovalProcessService();
	            approvalProcessService.Create(ApprovalProcess);
            }

            // Save StateValidations
            SaveStateValidations(ExecuteButtonValidations, null, args.StateValidators);
            SaveStateValidations(AssignButtonValidations, DataSource?.RecordType, args.StateValidators);
            SaveStateValidations(RemoveAssignedButtonValidations, DataSource?.RecordType, args.StateValidators);
            SaveStateValidations(ExecuteOneButtonValidations, DataSource?.RecordType, args.StateValidators);
        }

        /// <summary>
        /// Restores receivers, the approval process and validations from the load arguments.
        /// Validations are split by the context assigned in the constructor, so any validation with
        /// another context is not kept here.
        /// </summary>
        public override void Load(TaskLoadArgs args)
        {
            base.Load(args);
            Receivers = args.MailReceivers;
            ApprovalProcess = args.ApprovalProcess;
            ExecuteButtonValidations = args.StateValidations.Where(sv => sv.Context == StateValidationContextEnum.ExecuteButton).ToList();
            AssignButtonValidations = args.StateValidations.Where(sv => sv.Context == StateValidationContextEnum.AssignDossierButton).ToList();
            RemoveAssignedButtonValidations = args.StateValidations.Where(sv => sv.Context == StateValidationContextEnum.RemoveAssignedDossierButton).ToList();
            ExecuteOneButtonValidations = args.StateValidations.Where(sv => sv.Context == StateValidationContextEnum.ExecuteOneButton).ToList();
            Form form;
            // Only a DocumentKey is looked up here; a task that uses FormKey leaves Form null.
            if (DocumentKey != null && args.Forms.TryGetValue(DocumentKey, out form))
                Form = form;
        }

        public override TaskDTO CreateDTO()
        {
            return new MatterTaskDTO() { TaskTypeName = "Matter" };
        }

        /// <summary>
        /// Fills the matter-specific DTO fields; it calls GetDynamicDataDTOs, so MatterData must
        /// already be loaded.
        /// </summary>
        public override void PopulateDTO(TaskGuideItemDTO item, PopulateTaskGuideItemDTOArgs args)
        {
            base.PopulateDTO(item, args);
            var dto = (MatterTaskDTO)item;
            dto.ExecuteButtonUnfiredText = LocalizeForPopulateDTO(ExecuteButtonUnfiredText, args);
            dto.ExecuteButtonFiredText = LocalizeForPopulateDTO(ExecuteButtonFiredText, args);
            dto.ExecuteButtonValidations = ExecuteButtonValidations.Select(v => v.CreateDTO()).ToList();
            dto.RecordTitleFieldRef = RecordTitleFieldRef;
            dto.EnableAssignDossier = EnableAssignDossier;
			dto.HideExecuteButton = HideExecuteButton;
			// Activation precedence: the created-matter activation, then the loaded form's
			// activation, then None.
			dto.Activation = GetActivation(Form?.Activation);
            dto.DynamicData = GetDynamicDataDTOs(args.GuideInstance.Id);

		}

		/// <summary>
		/// Uses one dossier handler with read access checks disabled for every row, so deleted
		/// dossiers can be told apart from unreadable ones; the user's own read rights are then
		/// checked per dossier in GetMatterTaskCollectionViewItems.
		/// </summary>
		public List<MatterDynamicListDataDTO> GetDynamicDataDTOs(long taskGuideInstanceId)
		{
			var dossierHandlerWithoutReadAccessChecks = new F2SimpleDossierDerivedHandler()
			{
				DisableNodeAccessChecksOnReads = true
			};
			return MatterData
				.Select(d => CreateMatterDynamicListDataDTO(taskGuideInstanceId, d, dossierHandlerWithoutReadAccessChecks))
				.ToList();
		}

		/// <summary>
		/// Builds the view items for one row: one per created dossier plus the assigned dossier, if
		/// any, sorted newest first and numbered by position.
		/// </summary>
		private List<MatterTaskDossierBaseViewItem> GetMatterTaskCollectionViewItems(long taskGuideInstanceId, Guid? extensionRowId, long? activeDossierNodeId,
			HashSet<long> dossierNodeIds, long? assignedDossierNodeId, F2SimpleDossierDerivedHandler dossierHandlerWithoutReadAccessChecks)
		{
			var currentUser = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
			// Dossiers that can no longer be read come back as null entries, which the lookup
			// below skips.
			var dossiers = GetDossiers(dossierNodeIds, dossierHandlerWithoutReadAccessChecks);
			var items = new List<MatterTaskDossierBaseViewItem>();
			foreach (var nodeId in dossierNodeIds)
			{
				// No matching dossier means it was deleted, and the item shows only a placeholder
				// title.
				var dossier = dossiers.FirstOrDefault(d => d != null && d.NodeId == nodeId);
				var item = new MatterTaskCreatedDossierViewItem()
				{
					NodeId = nodeId,
					IsActiveDossier = nodeId == activeDossierNodeId,
					ExtensionRowId = extensionRowId
				};
				if (dossier == null) // Dossier deleted
				{
					item.Title = _("Deleted dossier");
					item.NoAccessToDossier = true;
				}
				else
				{
					item.DocumentNumber = dossier.DocumentNumber;
					// Reply dossier ids and the document number are filled even when the user
					// lacks read access.
					item.ReplyDossierIds = new F2SimpleDossierHandler().GetReplyDossierNodeIdsForDossierOrderedByLatest(nodeId);
					// Read rights are checked for the current user's staff id; without them the
					// title and dates are hidden and only the last updater's name is shown.
					if (AccessHandler.AccessRightRead(dossier.NodeId, currentUser.StaffId)) // Has access rights
					{
						item.CreatedDate = dossier.CreatedDate;
						item.IsArchived = dossier.Archived.GetValueOrDefault();
						item.LastUpdatedByName = dossier.LastUpdatedByUserName;
						item.LastUpdatedDate = dossier.LastUpdated;
						item.SentDate = dossier.MailSendDate;
						item.Title = dossier.Title;
					}
					else // Dossier without access
					{
						item.LastUpdatedByName = dossier.LastUpdatedByUserName;
						item.Title = _("Dossier without access");
						item.NoAccessToDossier = true;
					}
				}
				items.Add(item);
			}

            // The assigned dossier is added after the created ones and takes part in the same
            // sort.
            if (assignedDossierNodeId.HasValue)
            {
				var service = new AssignedDossierService();
				items.Add(service.CreateAssignedDossierViewItem(assignedDossierNodeId.Value, taskGuideInstanceId, ItemKey, extensionRowId, dossierHandlerWithoutReadAccessChecks));
			}
			// After sorting, DossierIndex is the position in the list, so index 0 is the item with
			// the newest CreatedDate.
			items = items.OrderByDescending(item => item.CreatedDate).ToList();
			items.DoForEach((item, index) => item.DossierIndex = index);
			return items;
		}

		/// <summary>
		/// Runs the matter task for one row (ExecuteOne) or for all rows, then stores the updated
		/// row state and returns DTOs for every row.
		/// </summary>
		public override ExecuteTaskResult ExecuteTask(ExecuteTaskArgs args, TaskGuideInstance taskGuideInstance, InfoFieldsDefinition infoFields, Lazy<VarCalculationEnvironment> lazyVarCalculationEnvironment)
        {
            // A user outside an organization cannot run the task at all.
            if (!CurrentUserInfo.OrganizationId.HasValue)
                throw new ArgumentException(_("User is not in an organization."));

            VarCalculationEnvironment globalCalculationEnvironment = null;
            F2Case @case = null;
            TaskGuide taskGuide = null;
            // If any call here raises MissingResourceException, the exception is swallowed and the
            // variables not yet assigned stay null.
            try
            {
                @case = new CaseService().VerifyAccessToCase(taskGuideInstance.CaseNodeId, CaseService.AccessTypeEnum.Read);
                taskGuide = new TaskGuideHandler().Get(taskGuideInstance.TaskGuideId, false);

				// Replaces the infoFields argument with the fields of the task guide that was just
				// loaded.
				infoFields = new TaskGuideFieldsService().GetInfoFieldsFromId(taskGuide.InfoFieldsXml_Id);

				// The lazy environment is forced here, so the Lazy passed to LoadDynamicData below
				// only returns the value already computed.
				globalCalculationEnvironment = lazyVarCalculationEnvironment.Value;
			}
			catch (MissingResourceException)
			{ }

            ExecuteMatterTaskResult result = null;
            // Plain ExecuteTaskArgs are wrapped so the matter-specific Action and RecordGuid can
            // be read.
            ExecuteMatterTaskArgs matterTaskArgs = args as ExecuteMatterTaskArgs ?? new ExecuteMatterTaskArgs(args);
            var dynamicDataPerRecordGuid = new TaskDynamicListDataHandler().LoadDynamicListData<MatterDynamicListData>(taskGuideInstance.Id, ItemKey);
			// Rebuilds MatterData from the freshly loaded per-row data, replacing any earlier
			// state.
			LoadDynamicData(new LoadDynamicDataArgs(taskGuideInstance, infoFields, new Lazy<VarCalculationEnvironment>(() => globalCalculationEnvironment), null, dynamicDataPerRecordGuid));

            var formKey = GetFormKey(globalCalculationEnvironment.ExtendedIdentifierData);
			var activation = GetActivation(new FormHandler().GetFormForFormKey(TaskGuide_Id, formKey)?.Activation);
            // With no rows there is nothing to create, so a Default result with empty matter data
            // is returned and nothing is saved.
            if (!MatterData.Any())
		    {
			    return new ExecuteMatterTaskResult()
			    {
				    Status = ExecuteTaskResult.StatusType.Default,
				    MatterData = new List<MatterDynamicListDataDTO>(),
				    FormActivation = activation,
				    TaskGuideInstanceId = taskGuideInstance.Id,
				    ItemKey = ItemKey,
				    TransactionalTaskExecution = true,
			    };
            }

			var taskGuideHandler = new F2DossierHandler();
			var dossierService = new DossierService();

			Hashtable caseMergeData;
			// Case merge data is extracted once inside an APM span and reused for every row.
			using (APMGlobal.ExecuteInAPMSpan("MatterTask: Extract case merge data", "taskmanagement", ("CaseNodeId", @case.NodeId.ToString()), ("Title", Title), ("ItemKey", ItemKey), ("Type", GetType().Name)))
			{
				caseMergeData = ExtractCaseMergeData(@case, infoFields, globalCalculationEnvironment);
			}
			var transactionalTaskExecution = taskGuide.TransactionalTaskExecution;

			// ExecuteOne handles only the row whose id equals RecordGuid. If no MatterData entry
			// matches, ExecuteTaskForOneRecord returns null and a Default result is built further
			// down.
			if (matterTaskArgs.Action == ExecuteMatterActions.ExecuteOne)
			{
				var record = DataSourceList.FirstOrDefault(r => r.Id == matterTaskArgs.RecordGuid);
				var matterData = MatterData.FirstOrDefault(md => md.ExtensionRowId == matterTaskArgs.RecordGuid);
				result = ExecuteTaskForOneRecord(taskGuideInstance, matterData, activation, record, globalCalculationEnvironment, caseMergeData, taskGuideHandler, dossierService, transactionalTaskExecution);
				// A successful single-row run is reported as Ok; a Failed result is returned to
				// the caller rather than thrown.
				if (result?.Status == ExecuteTaskResult.StatusType.Default)
					result.Status = ExecuteTaskResult.StatusType.Ok;
			}
			else
			{
				// For all rows, warnings from each row are collected. The first Failed row throws
				// a ValidationException, so later rows are not processed and the dynamic data save
				// below is not reached.
				var warnings = new List<string>();
				foreach (var matterDataItem in MatterData)
				{
					// A row entry without an ExtensionRowId belongs to a task without a data
					// source, so there is no record.
					var record = matterDataItem.ExtensionRowId.HasValue
						? DataSourceList.FirstOrDefault(r => r.Id == matterDataItem.ExtensionRowId)
						: null;
					result = ExecuteTaskForOneRecord(taskGuideInstance, matterDataItem, activation, record, globalCalculationEnvironment, caseMergeData, taskGuideHandler, dossierService, transactionalTaskExecution);
					if (result.ExecuteWarnings != null && result.ExecuteWarnings.Count > 0)
						warnings.AddRange(result.ExecuteWarnings);
					if (result.Status == ExecuteTaskResult.StatusType.Failed)
					{
						throw new ValidationException(result.AdditionalInfo);
					}
				}
				// The returned result is the last row's result, and its warnings are replaced by
				// those collected from all rows.
				if (result != null)
					result.ExecuteWarnings = warnings;
			}

            // Persists the row state changed during execution (new dossier ids, active dossier,
            // error messages).
            SaveDynamicData(taskGuideInstance);

            if (result == null) {
	            result = new ExecuteMatterTaskResult()
	            {
		            Status = ExecuteTaskResult.StatusType.Default,
		            TaskGuideInstanceId = taskGuideInstance.Id,
		            ItemKey = ItemKey,
		            TransactionalTaskExecution = transactionalTaskExecution
	            };
            }

            // Read checks are disabled for the same reason as in GetDynamicDataDTOs.
            var simpleDossierHandler = new F2SimpleDossierDerivedHandler()
            {
	            DisableNodeAccessChecksOnReads = true
            };
            // DTOs are built for every row, even after ExecuteOne, so the client gets the full
            // list.
            result.MatterData = MatterData.Select(p => CreateMatterDynamicListDataDTO(taskGuideInstance.Id, p, simpleDossierHandler)).ToList();
            result.FormActivation = activation;
            result.SetQualifiedTaskInfo(taskGuideInstance.TaskGuideKey, ItemKey, null);

            return result;
        }

        /// <summary>
        /// Creates the matter (dossier) of one row, or of the task itself without a data source, on
        /// the case: title, receivers, sender and responsible, content, the form's documents, case
        /// folder and approval process, all from the row's promoted fields. The new dossier becomes
        /// the row's active dossier. A row whose required receivers are missing is not created:
        /// its error message is set and Failed is returned. Null when there is no row data.
        /// </summary>
        private ExecuteMatterTaskResult ExecuteTaskForOneRecord(TaskGuideInstance taskGuideInstance, MatterDataItem matterData, ItemActivationType activation, ExtensionRow record,
            VarCalculationEnvironment globalCalculationEnvironment, Hashtable caseMergeData, F2DossierHandler dossierHandler, DossierService dossierService, bool transactionalTaskExecution)
        {
            if (matterData == null)
                return null;

            var caseNodeId = taskGuideInstance.CaseNodeId;
            // Positions are 1-based; a null record gives -1, so the global environment is used.
            var fields = globalCalculationEnvironment.GetPromotedCalculationEnvironment(record?.Name, (record?.Position ?? 0) - 1, false);
            var result = new ExecuteMatterTaskResult
            {
                Status = ExecuteTaskResult.StatusType.Default,
                TaskGuideInstanceId = taskGuideInstance.Id,
                ItemKey = ItemKey,
                FormActivation = activation,
                TransactionalTaskExecution = transactionalTaskExecution,
            };

            // Checked against the row's fields; on refusal, the row's error message is stored so
            // SaveDynamicData persists it.
            var canExecute = CanExecute(fields, matterData.ExtensionRowId, taskGuideInstance);
            if (canExecute.Cannot)
            {
                matterData.ErrorMessage = canExecute.Message;
                result.Status = ExecuteTaskResult.StatusType.Failed;
                result.AdditionalInfo = canExecute.Message;
                return result;
            }

            var warnings = new List<string>();
            // An empty or blank merged title falls back to the task's own title.
            var title = FieldRefUtility.GetMergedValue(CreatedMatterTitle, fields);
            if (string.IsNullOrWhiteSpace(title))
                title = Title;
            // Receivers that cannot be resolved are skipped with a warning; the list is null when
            // the task has no receivers configured.
            var receivers = ConvertReceiversToEsdhParties(taskGuideInstance, fields, matterData.ExtensionRowId, warnings);
            long dossierNodeId;
            using (APMGlobal.ExecuteInAPMSpan("MatterTask: Create dossier", "taskmanagement", ("CaseNodeId", caseNodeId.ToString()), ("Title", Title), ("ItemKey", ItemKey), ("Type", GetType().Name)))
            {
                // The dossier is created empty under an APM span, then read back so sender and
                // responsible can be set on the loaded object.
                dossierNodeId = dossierHandler.CreateNewEmptyDossier(title, receivers, null, null, caseNodeId);
            }
            var dossier = dossierHandler.Read(dossierNodeId, true);

            // The party values are field references or literals resolved against the row's fields.
            var sender = ConvertSenderToEsdhParty(fields, caseNodeId, warnings, CreatedMatterSenderPartyNo, CreatedMatterSenderOrganizationNo, NoSender);
            if (sender != null)
                EsdhPartyHandler.SetSender(dossier, sender, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess, CurrentUserInfo, out bool senderChanged);
            var responsible = ConvertResponsibleToEsdhParty(fields, caseNodeId, warnings, CreatedMatterResponsiblePartyNo, CreatedMatterResponsibleOrganizationNo);
            if (responsible != null)
                EsdhPartyHandler.SetResponsible(dossier, responsible, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess, CurrentUserInfo);

            // Content text wins over a template file; null content leaves the dossier content
            // untouched.
            var content = GetCreatedMatterContent();
            if (content != null)
                MergeAndUpdateDossierContent(dossierNodeId, content, fields, caseMergeData, dossierHandler);

            // The form key is worked out again from the same extended identifier data as in
            // ExecuteTask.
            var form = new FormHandler().GetFormForFormKey(TaskGuide_Id, GetFormKey(globalCalculationEnvironment.ExtendedIdentifierData));
            if (form != null)
            {
                // Creates the form's documents in the new dossier and records their node ids and
                // changed fields for the result.
                var createdDocuments = form.CreateDocuments(dossierNodeId, record, caseMergeData, taskGuideInstance, new Lazy<IReadOnlyDictionary<string, object>>(() => fields));
                matterData.CreatedDocumentNodeIds = createdDocuments.CreatedDocumentNodeIds;
                result.ChangedDocumentFields = createdDocuments.ChangedDocumentFields
                    .Select(f => new ExecuteMatterTaskResult.ChangedDocumentField(f.Name, f.Value, f.RowId, f.Documents)).ToList();
            }

            // A blank merged path leaves the dossier outside any case folder.
            UpdateCaseFolderLocation(dossier, FieldRefUtility.GetMergedValue(CaseFolderFieldRef, fields), caseNodeId);

            AddApprovalProccess(taskGuideInstance, dossierNodeId, record, caseMergeData, fields, out var updateDossier);
            // The approval process changed the dossier's parties, so it is saved again from its
            // current state.
            if (updateDossier)
                dossierHandler.Update(dossierService.GetUpdateDossierArgs(dossierNodeId));

            // Recorded only after every step succeeded. DossierNodeIds is a set, so the same id is
            // never stored twice, and a previous error message is cleared.
            matterData.ActiveDossierNodeId = dossierNodeId;
            matterData.DossierNodeIds.Add(dossierNodeId);
            matterData.ErrorMessage = null;
            result.ExecuteWarnings = warnings;
            return result;
        }

        /// <summary>
        /// Places the dossier in a case folder path such as "Contracts/Signed": each segment is
        /// found or created under the previous folder, starting from a synthetic root with id 0
        /// that wraps the case's top-level folders, and the dossier is added to the last folder
        /// reached.
        /// </summary>
        private void UpdateCaseFolderLocation(F2Dossier dossier, string caseFolderPath, long caseNodeId)
        {
            if(string.IsNullOrWhiteSpace(caseFolderPath))
                return;

            // StringSplitOptions.None keeps empty segments, so "A//B" gives three names: "A", an
            // empty one, and "B".
            var caseFolderPathArray = caseFolderPath.Split(new[] { '/' }, StringSplitOptions.None);

            var folderTreeHandler = new FolderTreeHandler();

            var folders = folderTreeHandler.GetCaseDossiersFolderStructure(caseNodeId, false).Folders;
            CaseDossiersFolder rootFolder = new CaseDossiersFolder(0, null, "root", folders.ToList());

            for (int i = 0; i < caseFolderPathArray.Length; i++)
            {
                rootFolder = folderTreeHandler.FindOrCreateFolderWithName(caseNodeId, rootFolder, caseFolderPathArray[i], DateTime.MaxValue);
            }

            folderTreeHandler.AddFileToFolder(caseNodeId, rootFolder.Id, rootFolder.ParentId, dossier.NodeId, DateTime.MaxValue, true);
        }

        /// <summary>
        /// Shared by all instances; it is built from the settings on the first file-based content
        /// and reused after that, so later changes to the setting are not picked up.
        /// </summary>
        static string ExternalMailTemplatePath;
        /// <summary>
        /// Returns the literal content text, or the text of the configured template file, or null
        /// when neither is set.
        /// </summary>
        private string GetCreatedMatterContent()
        {
            string content;
            if (CreatedMatterContentText != null)
                content = CreatedMatterContentText;
            else if (CreatedMatterContentFileName != null)
            {
                // Starts as an empty string, so a file that cannot be read gives empty content
                // instead of null, and the dossier content is still updated with it.
                content = "";
                if (ExternalMailTemplatePath == null)
                {
                    ExternalMailTemplatePath = Path.Combine(F2HtmlTemplateHandler.F2TemplateDir, (string) TaskManagementAppSettings.F2MailTemplateDir);
                }

                // Every read error is logged with the task title and swallowed; execution
                // continues with empty content.
                try
                {
                    content = File.ReadAllText(Path.Combine(ExternalMailTemplatePath, CreatedMatterContentFileName));
                }
                catch (ArgumentNullException argumentNullException)
                {
                    Logger.Error($"Task guide error: <Content Filename=...> for matter task '{Title}' set but no file name provided\r\nInner exception: {argumentNullException.Message}", argumentNullException);
                    //nothing to do
                }
                catch (ArgumentException argumentException)
                {
                    Logger.Error($"Task guide error: <Content Filename=...> for matter task '{Title}' has an invalid file name\r\nInner exception: {argumentException.Message}", argumentException);
                    //nothing to do
                }
                catch (FileNotFoundException fileNotFoundException)
                {
                    Logger.Error($"Task guide error: File '{CreatedMatterContentFileName}' given as <Content Filename=...> not found for matter task '{Title}'\r\nInner exception: {fileNotFoundException.Message}", fileNotFoundException);
                    //nothing to do
                }
                catch (DirectoryNotFoundException directoryNotFoundException)
                {
                    Logger.Error($"Task guide error: Directory '{ExternalMailTemplatePath}' was not found while looking for mail template file for matter task '{Title}'\r\nInner exception: {directoryNotFoundException.Message}", directoryNotFoundException);
                    //nothing to do
                }
                catch (Exception ex)
                {
                    Logger.Error($"Task guide error: An unexpected error occured while looking for mail template file '{CreatedMatterContentFileName}' for matter task '{Title}'\r\nInner exception: {ex.Message}", ex);
                    //nothing to do
                }
            }
            else {
                content = null;
            }

            return content;
        }

        /// <summary>
        /// Resolves each configured receiver against the row's fields. Returns null when none are
        /// configured, and possibly an empty list when none could be resolved.
        /// </summary>
        private List<EsdhParty> ConvertReceiversToEsdhParties(TaskGuideInstance taskGuideInstance, IReadOnlyDictionary<string, object> fields, Guid? extensionRowId, List<string> warnings)
        {
	        if (Receivers == null || Receivers.Count == 0)
		        return null;
	        var esdhParties = new List<EsdhParty>();
	        foreach (var receiver in Receivers)
	        {
		        var partyReference = receiver.GetPartyReference(fields, extensionRowId, taskGuideInstance);
		        var esdhParty = partyReference?.GetEsdhParty();
		        // A reference that was found but did not map to exactly one party is reported with
		        // the reference's title; one with no reference at all gets the generic warning.
		        if (partyReference != null && esdhParty == null)
		        {
			        Logger.Warn("Task guide error: Matter task receiver could not be uniquely determined: Receiver: " + partyReference +
			                    ". Skipping this receiver.");
			        warnings.Add(_("Receiver '{0}' could not be identified. Skipped setting receiver.", partyReference.DisplayTitle()));
                    continue;
		        }
		        else if (esdhParty == null)
		        {
			        Logger.Warn("Task guide error: Matter task receiver could not be uniquely determined: Receiver: " +
			                    receiver.RawDisplayTitle() + ". Skipping this receiver.");
			        warnings.Add(_("Receiver could not be identified. Skipped setting receiver."));
			        continue;
		        }
		        esdhParties.Add(esdhParty);
	        }
	        return esdhParties;
        }

		/// <summary>
		/// Builds MatterData from the stored per-row data. Without a data source there is one entry
		/// keyed by Guid.Empty and stored with a null ExtensionRowId; with one, there is an entry
		/// per record, even for records without stored data.
		/// </summary>
		protected override void LoadDynamicData(LoadDynamicDataArgs args)
		{
			base.LoadDynamicData(args);
			LoadDynamicListData<MatterDynamicListData>(args);
			var guids = !HasDataSource ? new List<Guid> { Guid.Empty } : DataSourceList.Select(record => record.Id).ToList();
			MatterData = new List<MatterDataItem>();
			foreach (var guid in guids)
			{
				TaskDynamicListData dynamicData;
				var matterDynamicListData = TaskDynamicListData.TryGetValue(guid, out dynamicData) ? dynamicData as MatterDynamicListData : null;
				var matterDataItem = new MatterDataItem()
				{
					ExtensionRowId = guid == Guid.Empty ? null : guid,
					ActiveDossierNodeId = matterDynamicListData?.ActiveDossierNodeId,
					DossierNodeIds = matterDynamicListData != null ? GetDossierNodeIds(matterDynamicListData.ActiveDossierNodeId, matterDynamicListData.DossierNodeIds) : new HashSet<long>(),
					AssignedDossierNodeId = AssignedDossiers.FirstOrDefault(a => Equals(a.ExtensionRowId ?? Guid.Empty, guid))?.NodeId,
					ErrorMessage = matterDynamicListData?.ErrorMessage,
				};
				MatterData.Add(matterDataItem);
			}
		}

		/// <summary>
		/// Writes MatterData back to the stored per-row data; the Guid.Empty key is used for the
		/// entry with a null ExtensionRowId.
		/// </summary>
		protected override void SaveDynamicData(TaskGuideInstance taskGuideInstance)
        {
            base.SaveDynamicData(taskGuideInstance);
            if (MatterData == null)
                return;
	        foreach (var item in MatterData)
	        {
		        var extensionRowId = item.ExtensionRowId;
		        var matterDynamicListData = TaskDynamicListData.TryGetValue(extensionRowId ?? Guid.Empty, out TaskDynamicListData dynamicListData) ? dynamicListData as MatterDynamicListData : null;
		        // A new entry is saved and then read back into the dictionary, so a later save in
		        // the same run updates it instead of inserting again.
		        if (matterDynamicListData == null)
		        {
			        // Save as new DB entry and get it from DB again to be able to set the rowId
			        matterDynamicListData = new MatterDynamicListData(taskGuideInstance.Id, ItemKey, extensionRowId, item.ErrorMessage, item.ActiveDossierNodeId,
				        item.DossierNodeIds);
			        var newMatterDynamicListDataId = TaskDynamicListDataHandler.Save(matterDynamicListData);
			        TaskDynamicListData[extensionRowId ?? Guid.Empty] = TaskDynamicListDataHandler.Get(newMatterDynamicListDataId, null, typeof(MatterDynamicListData));
		        }
		        else
		        {
			        // Just update the data in the DB
			        matterDynamicListData.ActiveDossierNodeId = item.ActiveDossierNodeId;
			        // Joined with ";"; GetDossierNodeIds splits on
			        // MatterDynamicListData.DossierNodeIdSeparator, so the two must agree for the
			        // ids to round-trip.
			        matterDynamicListData.DossierNodeIds = string.Join(";", item.DossierNodeIds);
			        matterDynamicListData.ErrorMessage = item.ErrorMessage;
			        TaskDynamicListDataHandler.Update(matterDynamicListData);
		        }
	        }
        }
        #endregion

        #region Matter task handling methods
        /// <summary>
        /// Reads each dossier in turn with the given handler; null results are kept in the list.
        /// </summary>
        private List<F2SimpleDossierDerived> GetDossiers(IEnumerable<long> dossierNodeIds, F2SimpleDossierDerivedHandler dossierHandlerWithoutReadAccessChecks)
        {
	        var dossiers = new List<F2SimpleDossierDerived>();
            foreach (var dossierNodeId in dossierNodeIds)
            {
				dossiers.Add(dossierHandlerWithoutReadAccessChecks.Read(dossierNodeId, false));
            }
            return dossiers;
        }

        /// <summary>
        /// With no stored id list, the set holds only the active dossier, or is empty. Otherwise
        /// each separated part is parsed with long.Parse, so an empty or non-numeric part throws
        /// FormatException.
        /// </summary>
        private HashSet<long> GetDossierNodeIds(long? activeDossierNodeId, string dossierNodeIdsString)
        {
	        if (string.IsNullOrEmpty(dossierNodeIdsString))
	        {
		        return activeDossierNodeId == null ? new HashSet<long>() : new HashSet<long>{activeDossierNodeId.Value};
	        }
            return new HashSet<long>(dossierNodeIdsString.Split(MatterDynamicListData.DossierNodeIdSeparator).Select(long.Parse));
        }

        /// <summary>
        /// Example: with no created-matter activation and a form activation set, the form's value
        /// is used; with neither, None.
        /// </summary>
        private ItemActivationType GetActivation(ItemActivationType? formActivation)
        {
	        return CreatedMatterActivation ?? formActivation ?? ItemActivationType.None;
        }

        /// <summary>
        /// Null item gives a null DTO; otherwise the dossier view items are built for that row.
        /// </summary>
        private MatterDynamicListDataDTO CreateMatterDynamicListDataDTO(long taskGuideInstanceId, MatterDataItem item, F2SimpleDossierDerivedHandler dossierHandlerWithoutReadAccessChecks)
        {
	        if (item == null)
		        return null;
	        return new MatterDynamicListDataDTO()
	        {
		        ExtensionRow_Id = item.ExtensionRowId,
		        ActiveDossierNodeId = item.ActiveDossierNodeId,
		        CreatedDocumentNodeIds = item.CreatedDocumentNodeIds,
		        Dossiers = GetMatterTaskCollectionViewItems(taskGuideInstanceId, item.ExtensionRowId, item.ActiveDossierNodeId, item.DossierNodeIds, item.AssignedDossierNodeId, dossierHandlerWithoutReadAccessChecks),
		        ErrorMessage = item.ErrorMessage
	        };
        }

        /// <summary>
        /// A fixed DocumentKey wins. Otherwise FormKey is turned into a variable name and looked up
        /// in the fields; a missing or non-string value gives null, and then no form is used.
        /// </summary>
        private string GetFormKey(IReadOnlyDictionary<string, object> fields)
        {
	        if (DocumentKey != null)
		        return DocumentKey;
	        if (FormKey == null)
		        return null;

            var varName = VarNamer.GetVarNameFromString(FormKey, fields);
            fields.TryGetValue(varName, out var value);
            return value as string;
        }

		/// <summary>
		/// Adds the configured approval process to a newly created dossier and reports through
		/// updateDossier whether the dossier must be saved again; that is true whenever a process
		/// is configured.
		/// </summary>
		private void AddApprovalProccess(TaskGuideInstance taskGuideInstance, long dossierNodeId, ExtensionRow record, Hashtable caseMergeData, IReadOnlyDictionary<string, object> env, out bool updateDossier)
		{
			if (ApprovalProcess == null)
			{
				updateDossier = false;
				return;
			}

			updateDossier = true;
			var approvalProcesService = new ApprovalProcessService();
			var taskManagementService = new TaskManagementService();
			var identifiers = taskManagementService.GetIdentifierDeclarations(taskGuideInstance, record);
			var methods = TaskManagementStandardMethods.BuildRepository();
			var classes = StandardClassTypes.BuildRepository();

			// Source priority: a template database id, then a template external id, then steps
			// defined in the task.
			ApprovalProcessDTO approvalProcessDTO;
			if (!string.IsNullOrEmpty(ApprovalProcess.TemplateDatabaseId))
			{
				approvalProcessDTO = AddApprovalProcessFromTemplateDatabaseId(dossierNodeId, env, identifiers, methods, classes);
			}
			else if (!string.IsNullOrEmpty(ApprovalProcess.TemplateExternalId))
			{
				approvalProcessDTO = AddApprovalProcessFromTemplateExternalId(dossierNodeId, env, identifiers, methods, classes);
			}
			else // Create it from the creation of the process
			{
				approvalProcessDTO = AddApprovalProcessFromSteps(taskGuideInstance, dossierNodeId, caseMergeData, approvalProcesService, env, identifiers, methods, classes);
			}

			// AutoStart is an expression; a null or false result leaves the process unstarted.
			var startAutomatically = CalculateApprovalProcessExpr<bool?>("StartAutomatically", ApprovalProcess.AutoStart, env, identifiers, methods, classes);
			if (startAutomatically.GetValueOrDefault())
				approvalProcesService.StartApprovalProcess(new StartApprovalProcessArgs()
				{
					ApprovalProcessId = approvalProcessDTO.ApprovalProcessId
				});
		}

		/// <summary>
		/// Evaluates the template id expression to a long; a null result passes a null template id
		/// to the service.
		/// </summary>
		private ApprovalProcessDTO AddApprovalProcessFromTemplateDatabaseId(long dossierNodeId, IReadOnlyDictionary<string, object> env,
			IIdentifierDeclarations identifiers, IMethodRepository methods, IClassTypeRepository classes)
		{
			var approvalProcessService = new ApprovalProcessService();
			var templateDatabaseId = CalculateApprovalProcessExpr<long?>("TemplateDatabaseId", ApprovalProcess.TemplateDatabaseId, env, identifiers, methods, classes);
			var approvalProcessDTO = approvalProcessService.CreateApprovalProcessOnExistingDossier(new CreateApprovalProcessArgs()
			{
				DossierNodeId = dossierNodeId,
				ApprovalProcessTemplate_Id = templateDatabaseId
			});
			return approvalProcessDTO;
		}

		/// <summary>
		/// Evaluates the external id, then looks up the template; an unknown id passes a null
		/// template id to the service.
		/// </summary>
		private ApprovalProcessDTO AddApprovalProcessFromTemplateExternalId(long dossierNodeId, IReadOnlyDictionary<string, object> env,
			IIdentifierDeclarations identifiers, IMethodRepository methods, IClassTypeRepository classes)
		{
			var approvalProcessService = new ApprovalProcessService();
			var templateExternalId = CalculateApprovalProcessExpr<string>("TemplateExternalId", ApprovalProcess.TemplateExternalId, env, identifiers, methods, classes);
			var approvalProcessTemplateHandler = new ApprovalProcessTemplateHandler();
			var approvalProcesDTO = approvalProcessService.CreateApprovalProcessOnExistingDossier(new CreateApprovalProcessArgs()
			{
				DossierNodeId = dossierNodeId,
				ApprovalProcessTemplate_Id = approvalProcessTemplateHandler.GetTemplateByExternalId(templateExternalId)?.Id
			});
			return approvalProcesDTO;
		}

		/// <summary>
		/// Creates an empty process on the dossier first, then saves the deadline, urgency,
		/// approval type and steps onto it through SaveDesignModeChangesToProcess.
		/// </summary>
		private ApprovalProcessDTO AddApprovalProcessFromSteps(TaskGuideInstance taskGuideInstance, long dossierNodeId, Hashtable caseMergeData,
			ApprovalProcessService approvalProcessService, IReadOnlyDictionary<string, object> env,
			IIdentifierDeclarations identifiers, IMethodRepository methods, IClassTypeRepository classes)
		{ // Create it from the creation of the process

			var partyService = new TaskGuidePartyReferenceService();
			var referenceTypes = TaskManagementReferenceTypes.CaseOnly;

			// Create the process doing it step by step
			var approvalProcessDTO = approvalProcessService.CreateApprovalProcessOnExistingDossier(new CreateApprovalProcessArgs() { DossierNodeId = dossierNodeId });
			var processDeadline = CalculateApprovalProcessExpr<DateTime?>("Deadline", ApprovalProcess.Deadline, env, identifiers, methods, classes);
			var urgent = CalculateApprovalProcessExpr<bool?>("Urgent", ApprovalProcess.Urgent, env, identifiers, methods, classes);
			var approvalTypeExternalId = CalculateApprovalProcessExpr<string>("ApprovalType", ApprovalProcess.ApprovalType, env, identifiers, methods, classes);
			
			EnumTypeItem approvalType = null;
			// A configured approval type must match an enum type item by external id, otherwise a
			// ValidationException stops the run.
			if (!string.IsNullOrEmpty(approvalTypeExternalId))
			{
				var enumTypeItemsHandler = new EnumTypeItemsHandler();
				approvalType = enumTypeItemsHandler.GetItemByExternalId(approvalTypeExternalId, true);
				if (approvalType == null)
					throw new ValidationException($"No EnumTypeItem with ExternalId '{approvalTypeExternalId}' in approvalprocess in mattertask with title '{Title}'");
			}

			var steps = new List<SaveDesignModeChangesToProcessArgs.Step>();
			var protoApprovalProcess = new SaveDesignModeChangesToProcessArgs()
			{
				LastUpdated = DateTime.Now,
				Deadline = processDeadline,
				ApprovalProcessId = approvalProcessDTO.ApprovalProcessId,
				Steps = steps,
				ApprovalType = approvalType,
				Urgent = urgent.GetValueOrDefault()
			};

			foreach (var approvalProcessStep in ApprovalProcess.Steps)
			{
				var stepDeadline = CalculateApprovalProcessStepExpr<DateTime?>("Deadline", approvalProcessStep.Deadline, env, identifiers, methods, classes);
				var approvers = new List<SaveDesignModeChangesToProcessArgs.Approver>();
				// When a step lists approvers, each party set is resolved in a new reference
				// environment and every resolved party becomes an approver; unresolved sets are
				// skipped.
				if (approvalProcessStep.Approvers != null)
				{
					foreach (var approver in approvalProcessStep.Approvers)
					{
						var environment = new TaskGuidePartyReferenceEnvironment(TaskGuide_Id, taskGuideInstance.Id, identifiers, env, methods, 
							classes, referenceTypes, caseMergeData, CurrentUserInfo);
						var resolvedPartyReference = partyService.ResolveReference(approver.PartySet, environment);
						if (resolvedPartyReference == null)
							continue;
						resolvedPartyReference.ForEach(party => approvers.Add(new SaveDesignModeChangesToProcessArgs.Approver() { Person = party }));
					}
					// If approvers were listed but none resolved, one empty approver is added so
					// the step keeps an approver slot; a step with no approver list gets none.
					if (!approvers.Any())
						approvers.Add(new SaveDesignModeChangesToProcessArgs.Approver());
				}

				steps.Add(new SaveDesignModeChangesToProcessArgs.Step()
				{
					Deadline = stepDeadline,
					Approvers = approvers,
					SubscribedToActions = approvalProcessStep.SubscribedToAction ?? ObjectContainer.PrivaViaInstance.Resolve<ISharedSettingsService>().DefaultSubscribedToAction
				});
			}
			// The DTO returned is the one from creation, not the result of this save.
			var result = approvalProcessService.SaveDesignModeChangesToProcess(protoApprovalProcess, false);
			return approvalProcessDTO;
		}

		/// <summary>
		/// Parses and evaluates a process-level expression. An empty expression or a null value
		/// gives default(T); any other value must already be of type T, or a ValidationException is
		/// thrown. For T long?, a value boxed as int fails the type test and throws.
		/// </summary>
		private T CalculateApprovalProcessExpr<T>(string exprName, string expr, IReadOnlyDictionary<string, object> env, 
			IIdentifierDeclarations identifiers, IMethodRepository methods, IClassTypeRepository classes)
		{
			var ret = default(T);
			if (!string.IsNullOrEmpty(expr))
			{
				var calculatedPropExpr = ExpressionParser.ParseAndConvert(expr, TaskGuideExpressionConversion.TaskGuideExpressionConverterSettings, identifiers, methods, classes);
				var exprValue = calculatedPropExpr.Evaluate(env);
				if (exprValue is T t)
					ret = t;
				else if (exprValue == null)
					return default(T);
				else
					throw new ValidationException(
						$"Invalid type for {exprName} in a step in approvalprocess in mattertask with title '{Title}'. Got '{exprValue}' of type '{exprValue?.GetType()}'. Expected the type '{typeof(T)}'.");
			}

			return ret;
		}

		/// <summary>
		/// Same parse, evaluate and type test as CalculateApprovalProcessExpr, used for the values
		/// of individual steps.
		/// </summary>
		private T CalculateApprovalProcessStepExpr<T>(string exprName, string expr, IReadOnlyDictionary<string, object> env,
			IIdentifierDeclarations identifiers, IMethodRepository methods, IClassTypeRepository classes)
		{
			var ret = default(T);
			if (!string.IsNullOrEmpty(expr))
			{
				var calculatedPropExpr = ExpressionParser.ParseAndConvert(expr, TaskGuideExpressionConversion.TaskGuideExpressionConverterSettings, identifiers, methods, classes);
				var exprValue = calculatedPropExpr.Evaluate(env);
				if (exprValue is T t)
					ret = t;
				else if (exprValue == null)
					return default(T);
				else
					throw new ValidationException(
						$"Invalid type for {exprName} in a step in approvalprocess in mattertask with title '{Title}'. Got '{exprValue}' of type '{exprValue?.GetType()}'. Expected the type '{typeof(T)}'.");
			}

			return ret;
		}
        #endregion
    }
}
