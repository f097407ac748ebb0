/*
 * Creates a new case from a dossier task, driven by settings deserialized from XML, and reports
 * the outcome as a ScriptActionResult. Execute resolves codes, keywords and parties, creates the
 * case, moves the dossier under it, then adds relations, connection fields and extension-record
 * values, and finally updates responsible, deadline and security groups. CaseCreationErrorMessages
 * is shared state: Execute resets it, and the helper methods and child definitions append user
 * messages to it, so those helpers must run only after that reset. GetAndLogErrorMsgs describes
 * the configured action, and Check passes validation to the child definitions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Web;
using System.Xml.Serialization;
using System.Data.SqlClient;

using log4net;

using PrivaVia.F2;
using PrivaVia.F2.NgDP;
using PrivaVia.ErrorHandling;
using PrivaVia.Database;
using PrivaVia.APM;
using PrivaVia.Web;
using PrivaVia.Castle;
using PrivaVia.Utility;

using PrivaVia.StringUtility;

using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.EnumType;

using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;

using PrivaVia.F2.Logging;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.RelatedCase;
using PrivaVia.Product.F2.Common.Cases;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Cabinet.Server.Server.RelatedCase;
using PrivaVia.Cabinet.Server.Server.Extensions;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideFields;
using System.Runtime.InteropServices;
using System.Collections.Concurrent;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
	/// <summary>
	/// A script action that creates a case. Any message collected during Execute marks the result
	/// as failed, even when the case itself was created.
	/// </summary>
	public class CaseDefinition : ScriptActionDefinitionBase
    {
		/// <summary>
		/// Backing field for VarNamer. It stays null until first use, after which the same caching
		/// namer serves every Expr evaluation on this instance.
		/// </summary>
		private VarNamer _varNamer;
		protected VarNamer VarNamer
		{
			get
			{
				if (_varNamer == null) { _varNamer = VarNamer.CreateCachingVarNamer(); }
				return _varNamer;
			}
		}

		/// <summary>
		/// Created on first use in CreateKeyWordList and then reused by later calls on the same
		/// instance.
		/// </summary>
		private KeyWordHandler KeywordHandler;
		/// <summary>
		/// User-facing problems from the current Execute run. Execute recreates the list at its
		/// start, it is passed by ref to CaseParties.GetParties, and it becomes ErrorMsgs of the
		/// result.
		/// </summary>
		private List<string> CaseCreationErrorMessages;

		/// <summary>
		/// Each XML-mapped property defaults to null when its element is absent, because nothing
		/// assigns it otherwise. Execute reads a null property as "not configured".
		/// </summary>
		[XmlElement("Title")]
		public string Title { get; set; }
		[XmlElement("CaseRelation")]
		public CaseRelationDefinition CaseRelation { get; set; }
		[XmlElement("TaskGuide")]
		public CreatedCaseTaskGuideDefinition TaskGuide { get; set; }
		[XmlElement("Fields")]
		public FieldValuesDefinition Fields { get; set; }
		[XmlElement("JournalPlan")]
		public StringValueDefinition JournalPlan { get; set; }
		[XmlElement("ActionCode")]
		public StringValueDefinition ActionCode { get; set; }
		[XmlElement("DisposalCode")]
		public StringValueDefinition DisposalCode { get; set; }
		[XmlElement("Keywords")]
		public KeywordsDefinition Keywords { get; set; }
		[XmlElement("Deadline")]
		public DeadlineDefinition Deadline { get; set; }
		[XmlElement("Responsible")]
		public PartyDefinition Responsible { get; set; }
		/// <summary>
		/// Not read from XML. Execute reads PartyNoEncoding and OrganizationNoEncoding from it and
		/// writes the resolved display values back into it through out parameters.
		/// </summary>
		[XmlIgnore]
		public ResponsibleScriptAction ResponsibleScriptAction { get; set; }
		[XmlElement("SecurityGroups")]
		public SecurityGroupsDefinition SecurityGroups { get; set; }
		[XmlElement("CaseParties")]
		public CasePartiesActionDefinition CaseParties { get; set; }
		[XmlElement("Connection")]
		public CreatedCaseConnectionDefinition Connection { get; set; }

		/// <summary>
		/// Resolved from the container on every access, not cached.
		/// </summary>
		public ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
		private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
		/// <summary>
		/// The current user's info, passed to SecurityGroupsDefinition.CreateSecurityGroupList when
		/// security groups are built.
		/// </summary>
		private EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;

		public CaseDefinition() { }

        /// <summary>
        /// Resolves each keyword title path, split on '/', to a KeyWord. Null or empty entries are
        /// skipped. An ArgumentException or MissingResourceException drops only that keyword, logs
        /// a warning and records a user message, and the loop goes on; any other exception reaches
        /// Execute's catch. With three definitions of which one is unknown, the result holds two
        /// keywords plus one message.
        /// </summary>
        private List<KeyWord> CreateKeyWordList(List<KeywordDefinition> kds)
        {
            List<KeyWord> keyWords = new List<KeyWord>();
            if (KeywordHandler == null) { KeywordHandler = new KeyWordHandler(); }

            foreach(KeywordDefinition kd in kds)
            {
                if (kd == null || string.IsNullOrEmpty(kd.Value)) { continue; }
                try { keyWords.Add(KeywordHandler.GetKeywordFromTitlePath(kd.Value, '/')); }
                catch (ArgumentException ex)
                {
                    // The same template is formatted with string.Format for the log and passed
                    // through _ for the stored user message.
                    var errmsg = "Unable to assign keyword '{0}' to new case. Keyword is not applicable.";
	                Logger.Warn(string.Format(errmsg, kd.Value), ex);
	                CaseCreationErrorMessages.Add(_(errmsg, kd.Value));
                }
                catch (MissingResourceException ex)
                {
                    var errmsg = "Unable to assign keyword '{0}' to new case. Keyword does not exist or is inactive.";
	                Logger.Warn(string.Format(errmsg, kd.Value), ex);
	                CaseCreationErrorMessages.Add(_(errmsg, kd.Value));
                }
            }
            return keyWords;
        }

        #region task guide parsing and evaluating
        /// <summary>
        /// Returns null for a null or empty abbreviation and records no message. When the lookup
        /// finds nothing, the log and user messages are chosen by enum type, a message is recorded,
        /// and null is still returned, so case creation continues without that code.
        /// </summary>
        private EnumTypeItem GetEnumItemFromAbbreviation(string enumType, string abbreviation, EnumTypeItemsHandler enumh)
        {
            if (!string.IsNullOrEmpty(abbreviation))
            {
                    var enumTypeItem = enumh.GetItemByAbbreviation(enumType, abbreviation, true);
                    if (enumTypeItem == null)
                    {
                        string msg;
                        string userMsg;
                        if (enumType == PrivaVia.Product.F2.Common.EnumType.EnumTypeConstants.ActionCodeEnumTypeId)
                        {
                            msg = string.Format("Unable to set action code plan on new case. Unknown abbreviation code '{0}'.", abbreviation);
                            userMsg = _("Set action code plan on new case. Unknown abbreviation code '{0}'.", abbreviation);
                        }
                        else if (enumType == PrivaVia.Product.F2.Common.EnumType.EnumTypeConstants.DisposalCodeEnumTypeId)
                        {
                            msg = string.Format("Unable to set disposal code plan on new case. Unknown abbreviation code '{0}'.", abbreviation);
                            userMsg = _("Set disposal code plan on new case. Unknown abbreviation code '{0}'.", abbreviation);
                        }
                        else if (enumType == PrivaVia.Product.F2.Common.EnumType.EnumTypeConstants.JournalPlanEnumTypeId)
                        {
                            msg = string.Format("Unable to set journal plan on new case. Unknown abbreviation code '{0}'.", abbreviation);
                            userMsg = _("Set journal plan on new case. Unknown abbreviation code '{0}'.", abbreviation);
                        }
                        else
                        {
                            // Reached only when the lookup failed and the type is none of the
                            // three known ones. Execute's general catch records this as a generic
                            // failure, because ApplicationException is not one of its validation
                            // types.
                            throw new ApplicationException("Enum type is not JournalPlan, ActionCode or DisposalCode.");
                        }
                        Logger.Warn(msg);
			            CaseCreationErrorMessages.Add(userMsg);
                    }
                    return enumTypeItem;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Null gives null straight away. An empty string goes on to GetEnumItemFromAbbreviation,
        /// which also returns null. A found item gives its Id.
        /// </summary>
        private int? GetEnumItemIdFromAbbreviation(string enumType, string abbreviation, EnumTypeItemsHandler enumh)
        {
            if (abbreviation == null)
            {
                return null;
            }
            else
            {
				var enumTypeItem = this.GetEnumItemFromAbbreviation(enumType, abbreviation, enumh);
                if (enumTypeItem == null) { return null; }
                else { return enumTypeItem.Id; }
            }
        }
        #endregion

        /// <summary>
        /// Acts only for a DossierScriptActionEnvironment. The steps run in this order: create the
        /// case, reparent the dossier, relate the cases, set connection fields, save the new case's
        /// fields, and finally update case properties. Any exception other than SqlException stops
        /// the remaining steps, but the case created so far stays in place.
        /// </summary>
        public override ScriptActionResult Execute(long caseNodeId, ScriptActionEnvironment environment)
        {
			var extensionRecordService = new ExtensionRecordService();
			var taskGuideFieldsService = new TaskGuideFieldsService();
			List<CreatedCaseDTO> createdCasesInfo = null;

			using (APMGlobal.ExecuteInAPMSpan("Related item action: CreatedCase", "taskmanagement", ("CaseNodeId", caseNodeId.ToString())))
			{

	            // Reset for each run, so messages from an earlier Execute never leak into this
	            // result.
	            CaseCreationErrorMessages = new List<string>();

				// For any other environment type the block below is skipped, and the result
				// reports Success true with CreatedCases null.
				DossierScriptActionEnvironment dEnv = environment as DossierScriptActionEnvironment;

				if (dEnv != null)
				{
					// Lazy, so the calculation environment is built only when a field definition
					// uses Expr, and at most once.
					var datahash = new Lazy<IReadOnlyDictionary<string, object>>(() => dEnv.CreateCalculationEnvironment(caseNodeId).GetPromotedCalculationEnvironment(dEnv.GetRecordScope(), true));

					try
					{
						var dossier = dEnv.GetDossier();
			            // The dossier's original parent is captured here because parentId is
			            // overwritten with the new case further down. This value is used for the
			            // case relation and for RelatedCaseNodeId.
			            long relatedCaseId = dossier.parentId;

						// The current case's record, loaded at most once and only when a
						// connection CaseField or a SourceFieldName needs it. The connection write
						// below changes this same instance, so later field copies see that change.
						var ownRecordDTO = new Lazy<ExtensionRecordDTO>(() => extensionRecordService.GetCaseInfo(caseNodeId, true, false, false));
						// Stays null until the case exists. It is then set to lazily load the new
						// case's field definitions.
						Lazy<InfoFieldsDefinition> newCaseInfoFieldsDefinition = null;

						APMGlobal.UpdateCurrentTransaction(taskTitle: null, labels: ("DossierNodeId", dossier.NodeId.ToString()));

						// Get merge data
						var api = new DossierMergeDataExtractor();
						// Merge data from the dossier. It is used both for the title and for
						// resolving Value-based field definitions below.
						Hashtable ht = api.ExtractMergeData(dossier, false, false, true, true, false, false, true, true, null, false, null);

						// A missing Title falls back to a default text before merging. Dates in
						// merge values use the "d" format.
						string title =
							TextMerge.Merge(Title ?? _("Case Without Title"), ht,
											false,
											false,
											true,
											"d", // Formatting compatible with what we did before
											null,
											false);

						var svc = new Case.CaseService();
						var enumh = new EnumTypeItemsHandler();
						var handler = new F2DossierHandler();

						// Each code is looked up only when its element is present. An unknown
						// abbreviation records a message and leaves that code null on the created
						// case.
						int? journalCode = JournalPlan == null ? null as int? : GetEnumItemIdFromAbbreviation(PrivaVia.Product.F2.Common.EnumType.EnumTypeConstants.JournalPlanEnumTypeId, JournalPlan.Value, enumh);
						int? actionCode = ActionCode == null ? null as int? : GetEnumItemIdFromAbbreviation(PrivaVia.Product.F2.Common.EnumType.EnumTypeConstants.ActionCodeEnumTypeId, ActionCode.Value, enumh);
						int? disposalCode = DisposalCode == null ? null as int? : GetEnumItemIdFromAbbreviation(PrivaVia.Product.F2.Common.EnumType.EnumTypeConstants.DisposalCodeEnumTypeId, DisposalCode.Value, enumh);

						// Null when the Keywords element or its list is absent; otherwise built by
						// CreateKeyWordList, which may record messages.
						List<KeyWord> kws = Keywords == null || Keywords.Keywords == null ? null : CreateKeyWordList(Keywords.Keywords);

						// Null when no CaseParties element is configured. GetParties receives the
						// message list by ref and may add to it.
						var parties = CaseParties?.GetParties(caseNodeId, ref CaseCreationErrorMessages);

						// TaskGuideKey becomes null for a missing or blank task guide. ActionCodes
						// is an empty list rather than null when no action code was resolved.
						var c = svc.CreateCaseWithPendingTaskGuideScripts(new CreateCaseArgs
						{
							Title = title,
							TaskGuideKey = this.TaskGuide == null || string.IsNullOrWhiteSpace(this.TaskGuide.Value) ? null : this.TaskGuide.Value,
							JournalPlanCode = journalCode,
							ActionCodes = actionCode == null ? new List<int>(0) : new List<int>() { actionCode.Value },
							DisposalCode = disposalCode,
							Keywords = kws,
							CaseParties = parties
						});
						var theCase = c.Case;
						long newCaseNodeId = theCase.NodeId;

						// Scripts the new case still needs to run. Their names are passed to the
						// caller through CreatedCaseDTO.PendingScripts.
						List<PendingTaskGuideScript> pendingCaseTaskGuideScripts = c.GetPendingTaskGuideScripts();

						// Loaded at most once, and only when connection checks, list defaults or
						// Expr handling need the new case's field definitions.
						newCaseInfoFieldsDefinition = new Lazy<InfoFieldsDefinition>(() => new TaskGuideFieldsService().GetInfoFieldsFromCaseNodeId(newCaseNodeId));

						// Makes the dossier a child of the new case. handler.Update persists the
						// change, and SetDossierIsDirty makes the environment save it again later.
						dossier.parentId = theCase.NodeId;

						APMGlobal.UpdateCurrentTransaction(taskTitle: null, labels: ("NewCaseNodeId", newCaseNodeId.ToString()));

						handler.Update(dossier, null, null, null, false, null);
						dEnv.SetDossierIsDirty(); // Ensure saves when we're done

						// Update dossier to have self as child of related case

						dossier = dEnv.GetDossier();

						// Stays null unless a responsible PartyNoEncoding is configured. Either
						// way the value is assigned to the case update at the end, and a lookup
						// miss records a message.
						EsdhParty responsibleParty = null;
						if (this.ResponsibleScriptAction?.PartyNoEncoding != null)
						{
							responsibleParty = GetPartyFromFieldRefs(this.ResponsibleScriptAction.PartyNoEncoding,
							                                         out this.ResponsibleScriptAction.PartyNoDisplayValue,
							                                         this.ResponsibleScriptAction.OrganizationNoEncoding,
							                                         out this.ResponsibleScriptAction.OrganizationNoDisplayValue,
							                                         caseNodeId, environment);
							if (responsibleParty == null)
							{
								var errmsg = "Unable to assign responsible party to case '{0}'. PartyNo: {1} OrganizationNo: {2} does not match any active party.";
                                Logger.WarnFormat(errmsg, Title, this.ResponsibleScriptAction.PartyNoEncoding, this.ResponsibleScriptAction.OrganizationNoEncoding);
                                CaseCreationErrorMessages.Add(_(errmsg, dossier.Title, dossier.DocumentNumber, this.ResponsibleScriptAction.PartyNoDisplayValue, this.ResponsibleScriptAction.OrganizationNoDisplayValue));
							}
						}

						// Null when no security groups are configured. The builder may add
						// messages for entries it cannot use.
						List<NodeAccess> secGroups = this.SecurityGroups == null || this.SecurityGroups.SecurityGroups == null ? null : SecurityGroupsDefinition.CreateSecurityGroupList(this.SecurityGroups.SecurityGroups, CaseCreationErrorMessages, CurrentUserInfo);

						// Setting case relation
						if (CaseRelation != null && CaseRelation.CaseRelation != CaseRelationTypeEnum.None)
						{
							var relsvc = new RelatedCaseService();

							// The relation type passed is the inverse of the configured one: Child
							// passes Parent, Parent passes Child, and Related passes Related. The
							// arguments always give the new case first and the original parent
							// second.
							switch (CaseRelation.CaseRelation)
							{
								case CaseRelationTypeEnum.Related:
									relsvc.CreateCaseRelation(new CreateCaseRelationArgs(newCaseNodeId, relatedCaseId, RelatedCaseDTO.RelationType.Related));
									break;
								case CaseRelationTypeEnum.Child:
									relsvc.CreateCaseRelation(new CreateCaseRelationArgs(newCaseNodeId, relatedCaseId, RelatedCaseDTO.RelationType.Parent));
									break;
								case CaseRelationTypeEnum.Parent:
									relsvc.CreateCaseRelation(new CreateCaseRelationArgs(newCaseNodeId, relatedCaseId, RelatedCaseDTO.RelationType.Child));
									break;
							}
						}

						// Set Connection field(s)
						bool setCaseOnDocument = false;
                        // CaseField writes the new case's id into the current case's record and
                        // saves it at once, without field access validation. CreatedCaseField is
                        // only checked here, and the write itself happens later.
                        if (Connection != null)
                        {
							var connectionFieldName = Connection.CaseField;
                            if (!string.IsNullOrWhiteSpace(connectionFieldName))
                            {
								ownRecordDTO.Value.Record[connectionFieldName] = newCaseNodeId;
								taskGuideFieldsService.SaveInfoFieldsData(new SaveFieldsDataArgs() { Data = ownRecordDTO.Value, ListActions = new List<ExtensionListUpdateArgs.ListAction>() }, ExtensionRecordService.NonvalidatingFieldAccessValidator, null);
							}

							var documentFieldName = Connection.CreatedCaseField;
							if (!string.IsNullOrWhiteSpace(documentFieldName))
								{
                                var debugMessage =
                                    $"Tried setting field {documentFieldName} on created case with node-id {newCaseNodeId} to parent case with node-id {caseNodeId}.";
                                // setCaseOnDocument becomes true only when the new case declares
                                // the field with type "case", compared case-insensitively. Every
                                // other outcome only logs a warning and records no user message.
                                if (newCaseInfoFieldsDefinition.Value != null)
                                {
                                    var ifd = newCaseInfoFieldsDefinition.Value.Fields?.FirstOrDefault(ifd => ifd.Name == documentFieldName);
									if (ifd != null)
									{
										if (ifd.Type.ToLower() == "case") 
										{
									setCaseOnDocument = true;
								}
										else 
										{
								            Logger.Warn(debugMessage + " Created case field has wrong type.");
										}
									}
									else
									{
								        Logger.Warn(debugMessage + " Could not find field on created case.");
										}
										}
                                else
                                {
						            Logger.Warn(debugMessage + " Could not find fields on created case.");
									}
							}
						}

						// Update new case's extended record
						if (TaskGuide != null && (Fields?.Fields != null || setCaseOnDocument))
						{
							// The new case's record is read fresh. Simple values go into its
							// Record, list rows are queued in newCaseListActions, and both are
							// saved in one SaveInfoFieldsData call after the loop.
							var newCaseFields = extensionRecordService.GetCaseInfo(newCaseNodeId, false, false, false);
							var newCaseListActions = new List<ExtensionListUpdateArgs.ListAction>();

							// Lazy lookups by name over the current case's fields and lists.
							// ToDictionary throws ArgumentException on a duplicate name, which the
							// general catch records as a validation error.
							var ownFields = new Lazy<Dictionary<string, ExtensionField>>(() => ownRecordDTO.Value.Record.GetFields().ToDictionary(f => f.Name, f => f));
							var ownLists = new Lazy<Dictionary<string, ExtensionListDTO>>(() => ownRecordDTO.Value.Lists.ToDictionary(l => l.Name, l => l));

							if (setCaseOnDocument)
							{
								newCaseFields.Record[Connection.CreatedCaseField] = caseNodeId;
                                Logger.Debug(
                                    $"Setting field {Connection.CreatedCaseField} on created case with node-id {newCaseNodeId} to parent case with node-id {caseNodeId}");
							}

							if (Fields?.Fields != null)
							{
							// Each definition uses the first of Value, SourceFieldName or Expr
							// that is not null. When all three are null an exception is thrown,
							// which stops the remaining fields and the save.
							foreach (var fvDef in Fields.Fields)
							{
									if (fvDef.Value != null)
                                    {
                                        string wrappedValue = fvDef.Value;
                                        object parsedObject = null;

                                        // The Value is first tried as an exact merge key, then as
                                        // a key wrapped in dollar signs, and otherwise merged as a
                                        // template. For example, "$X$" with "X" in the merge data
                                        // stores ht["X"] with its original type instead of merged
                                        // text.
                                        if (ht.ContainsKey(wrappedValue))
                                            parsedObject = ht[wrappedValue];
                                        else if (wrappedValue.StartsWith("$") && wrappedValue.EndsWith("$") &&
                                                 ht.ContainsKey(wrappedValue.Substring(1, wrappedValue.Length - 2)))
                                        {
                                            parsedObject = ht[wrappedValue.Substring(1, wrappedValue.Length - 2)];
                                        }
                                        else
                                            parsedObject = TextMerge.Merge(fvDef.Value, ht,
                                                new TextMergeSettings
                                                {
                                                    DoHtmlEscapeValues = false,
                                                    DoHtmlUnescapeCode = false,
                                                    EmbedErrorMessages = true,
                                                    NullValuesAsEmptyString = true,
                                                    DefaultDateFormat = "d"
                                                });

                                        // An empty result is stored as null rather than as an
                                        // empty string.
                                        if (parsedObject != null && parsedObject.ToString() == "")
                                        parsedObject = null;

                                        newCaseFields.Record[fvDef.Name] = parsedObject;
                                    }
									else if (fvDef.SourceFieldName != null)
									{
										// Copy from other field
										if (ownFields.Value.ContainsKey(fvDef.SourceFieldName))
											newCaseFields.Record[fvDef.Name] = ownFields.Value[fvDef.SourceFieldName].Value;
										else if (ownLists.Value.ContainsKey(fvDef.SourceFieldName) && ownLists.Value[fvDef.SourceFieldName].Rows.Count > 0)
										{
											// Reached only when the source is a list with at least
											// one row. Each row is copied under the target list
											// name and appended with that list's default row. A
											// source that is neither a field nor a non-empty list
											// leaves the target untouched and records no message.
											var targetListName = fvDef.Name;
											var newDefaultRow = InfoFieldsDefinition.GetDefaultRecord(targetListName, newCaseInfoFieldsDefinition.Value);
											foreach (var fr in ownLists.Value[fvDef.SourceFieldName].Rows)
											{
												var newFr = fr.CopyForList(targetListName);

												newCaseListActions.Add(new ExtensionListUpdateArgs.AppendAction(targetListName, newFr, newDefaultRow));
											}
										}
									}
									else if (fvDef.Expr != null)
									{
										// Evaluate and store result to field
										var calculationEnvironment = datahash.Value;
										// The expression is reduced to a token. The literals
										// "true" and "false" become booleans; any other token must
										// exist in the calculation environment. A missing token
										// throws, which stops this field, the later fields, the
										// save and the final case update.
										var token = VarNamer.GetVarNameFromString(fvDef.Expr, calculationEnvironment);

										object value;
										if (token == "true" || token == "false")
											value = token == "true";
										else if (!calculationEnvironment.TryGetValue(token, out value))
										{
											var msg = $"Evaluation error when determining Expr value for Field with Name '{fvDef.Name}' in CreatedCase.Fields in a task for casenodeid={caseNodeId}. " +
													  $"The target field will not get a value. Expr was:\n{fvDef.Expr}";
											Logger.Error(msg);
											throw new ArgumentException(msg);
										}

										// The target must exist on the new case. The source type
										// is read from the current case's field declaration with
										// the same name, and First throws if the current case has
										// no such declaration.
										if (newCaseInfoFieldsDefinition.Value.FieldLookup.ContainsKey(fvDef.Name))
										{
											string newCaseFieldType = newCaseInfoFieldsDefinition.Value.GetFieldTypeFromFieldName(fvDef.Name).ToLower();
											string valueType = dEnv.GetFieldsData(caseNodeId).FieldDeclarations.First(fd => fd.Name == fvDef.Name).Type.ToLower();

											// "text" and "string" count as the same type, so a
											// text source can fill a string target and the
											// reverse.
											if (newCaseFieldType == "text") newCaseFieldType = "string";
											if (valueType == "text") valueType = "string";

											if (valueType != newCaseFieldType)
											{
												Logger.Error($"Type mismatch when assigning value for Field with Name '{fvDef.Name}' in CreatedCase.Fields in a task for casenodeid={caseNodeId}. " +
												             $"The target field in the created case has unexpected type '{newCaseFieldType}' - expected type is '{valueType}'. " +
												             $"The target field will not get a value.");
												CaseCreationErrorMessages.Add(_("Error when assigning a value to the field '{0}' in the created case.", fvDef.Name));
											}
											else
											{

												// A list target needs an IEnumerable<object> value.
												// Each element is cast to a dictionary, and only
												// keys found in the target's default row are copied
												// into the appended row.
												if (newCaseInfoFieldsDefinition.Value.IsListField(fvDef.Name))
												{
													var enumerable = value as IEnumerable<object>;

													if (enumerable != null)
													{
														var newCaseListName = fvDef.Name;
														var newCaseDefaultRow = InfoFieldsDefinition.GetDefaultRecord(newCaseListName, newCaseInfoFieldsDefinition.Value);

														foreach (IReadOnlyDictionary<string, object> obj in enumerable)
														{
															var fr = new ExtensionRow();
															fr.Name = newCaseListName;

															// Convert dataclass/dataset stuff to row object
															foreach (var pair in obj)
															{
																// Only columns that exist in upstream list should be copied
																if (newCaseDefaultRow.ContainsKey(pair.Key))
																	fr[pair.Key] = pair.Value;
															}

															newCaseListActions.Add(
																new ExtensionListUpdateArgs.AppendAction(newCaseListName, fr,
																	newCaseDefaultRow));
														}
													}
													else
													{
														Logger.Error(
															$"Evaluation error when determining Expr value for Field with Name '{fvDef.Name}' in CreatedCase.Fields in a task for casenodeid={caseNodeId}. " +
															$"The target field is a list field but Expr value is not a list value so the target field will not get a value. " +
															$"Expr was:\n{fvDef.Expr}");
														CaseCreationErrorMessages.Add(_("Error when assigning a value to the field '{0}' in the created case.", fvDef.Name));
													}
												}
												else
												{
													// A string does not match IEnumerable<object>,
													// because char is a value type, so string values
													// reach the plain assignment below.
													if (value is IEnumerable<object>)
													{
														// IEnumerable is not valid - can't save it
														Logger.Error(
															$"Evaluation error when determining Expr value for Field with Name '{fvDef.Name}' in CreatedCase.Fields in a task for casenodeid={caseNodeId}. " +
															$"The target field is a simple field of type {newCaseFieldType} but Expr value is a list value so the target field will not get a value. " +
															$"Expr was:\n{fvDef.Expr}");
														CaseCreationErrorMessages.Add(_("Error when assigning a value to the field '{0}' in the created case.", fvDef.Name));
													}
													else
													{
														newCaseFields.Record[fvDef.Name] = value;
													}
												}

											}
										}
										else
										{
											Logger.Error(
												$"Evaluation error when determining Expr value for Field with Name '{fvDef.Name}' in CreatedCase.Fields in a task for casenodeid={caseNodeId}. " +
												$"The target field '{fvDef.Name}' is unknown in the created case so it will not get a value.");
											CaseCreationErrorMessages.Add(_("Error when assigning a value to the field '{0}' in the created case.", fvDef.Name));
										}
                                    }
									else
									{
										// Thrown instead of skipped, so the general catch records
										// it and the remaining steps do not run.
										var malformedMsg = $"Malformed field specification for Name='{fvDef.Name}' in CreatedCase. " +
										                   "Value, SourceFieldName and Expr should not all be null. Skipping this field";
										Logger.Error(malformedMsg);
										throw new ArgumentException(malformedMsg);
									}
								}
							}

							//New case record update
							taskGuideFieldsService.SaveInfoFieldsData(new SaveFieldsDataArgs { Data = newCaseFields, ListActions = newCaseListActions}, ExtensionRecordService.NonvalidatingFieldAccessValidator, null);
						}

						// Start pending tasks for newly created case:
						createdCasesInfo = new List<CreatedCaseDTO>();
						// PendingScripts starts with the new case's pending script names. A
						// configured TaskGuide.ExecuteScript is appended after them, and
						// RelatedCaseNodeId is filled whenever a CaseRelation element exists, even
						// one set to None.
						var newCaseInfo = new CreatedCaseDTO {
							CaseNodeId = newCaseNodeId,
							IssuingTaskItemKey = environment.AlertAndLogArgs.Caller,
							IssuingContextSuppressesAlerts = environment.AlertAndLogArgs.SuppressAlerts,
							PendingScripts = pendingCaseTaskGuideScripts.Select(ps => ps.ScriptName).ToList()
						};
						if (TaskGuide?.ExecuteScript != null)
							newCaseInfo.PendingScripts.Add(TaskGuide.ExecuteScript);

						// Set extra fields on case if requested - Only relations are included
						if (CaseRelation != null)
							newCaseInfo.RelatedCaseNodeId = relatedCaseId;

						// createdCasesInfo is filled only after the field save succeeds. A failure
						// before this point leaves CreatedCases null in the result, although the
						// case already exists.
						createdCasesInfo.Add(newCaseInfo);

						// Persisting new case - is used for things we cannot do in the TaskGuide engine but services can handle

						var lastUpdated = svc.Read(newCaseNodeId).LastUpdated;
						// LastUpdated is read after all earlier saves to the new case and passed
						// to UpdateCase together with update arguments built from the case's
						// current state.
						var newCaseUpdateArgs = svc.GetUpdateCaseArgs(newCaseNodeId);

						newCaseUpdateArgs.Responsible = responsibleParty;
						// Only a FromNow deadline is set, as the server's local time now plus
						// Value days; for example, Value 14 gives 14 days ahead. Any other
						// UpdateType gives null.
						newCaseUpdateArgs.Deadline = Deadline != null && Deadline.UpdateType == UpdateTypeEnum.FromNow ? DateTime.Now.AddDays(Deadline.Value) : null as DateTime?;
						// Security groups are sent, with the update flag, only when a list was
						// built.
						if (secGroups != null)
						{
							newCaseUpdateArgs.SecurityGroups = secGroups;
							newCaseUpdateArgs.DoUpdateSecurityGroups = true;
						}

						svc.UpdateCase(lastUpdated, newCaseUpdateArgs, false);
					}
					catch (SqlException)
					{
						// SQL errors are rethrown as they are, so they reach the caller instead of
						// being turned into a result message.
						throw;
					}
					catch (Exception ex)
					{
		                // ValidationException, ParserException, MissingResourceException and
		                // ArgumentException add the exception's message to the user text; any
		                // other exception gives only the generic text. Either way one message is
		                // added, so Success becomes false.
		                var errmsg = "Create new case or set all values on created case.";
                        var guierrmsg = _("Create new case or set all values on created case.");

		                if (ex is ValidationException || ex is ParserException || ex is MissingResourceException || ex is ArgumentException)
		                {
		                	errmsg += "\nValidation error: {0}";
                            guierrmsg += "\n" + _("Validation error: {0}", ex.Message);
		                }

	                    Logger.Warn(errmsg, ex);
	                    CaseCreationErrorMessages.Add(guierrmsg);

					}
				}

				// Success means no message was recorded. Warnings such as an unknown keyword
				// therefore report failure even though the case was created.
				ScriptActionResult createdCaseResult = new ScriptActionResult
				{
					Success = CaseCreationErrorMessages.Count == 0,
					CreatedCases = createdCasesInfo,
					ErrorMsgs = CaseCreationErrorMessages
				};
				return createdCaseResult;
            }
        }

        /// <summary>
        /// Builds a description of the configured action and logs each line as a warning. Fields,
        /// keyword and security group lists with 5 or more entries are summarized by one line; for
        /// example, 4 keywords give 4 lines, while 5 give a single line.
        /// </summary>
        public override List<string> GetAndLogErrorMsgs()
        {
            var logmsgs = new List<string>();

            string logmsg = "Create new case.";
            Logger.WarnFormat(logmsg);
            logmsgs.Add(_(logmsg));

            if (!string.IsNullOrWhiteSpace(Title))
            {
                logmsg = "Title on new case: '{0}'.";
                Logger.WarnFormat(logmsg, Title);
                logmsgs.Add(_(logmsg, Title));
            }

            if (CaseRelation != null && CaseRelation.CaseRelation != CaseRelationTypeEnum.None)
            {
                logmsg = "Case relation on new case: '{0}'.";
                Logger.WarnFormat(logmsg, CaseRelation.CaseRelation.ToString());
                logmsgs.Add(_(logmsg, CaseRelation.CaseRelation.ToString()));
            }

            if (!string.IsNullOrWhiteSpace(Connection?.CaseField))
            {
                logmsg = "Case field containing created case: '{0}'.";
                Logger.WarnFormat(logmsg, Connection.CaseField);
                logmsgs.Add(_(logmsg, Connection.CaseField));
            }

            if (!string.IsNullOrWhiteSpace(Connection?.CreatedCaseField))
            {
                logmsg = "Case field on created case containg this case: '{0}'.";
                Logger.WarnFormat(logmsg, Connection.CreatedCaseField);
                logmsgs.Add(_(logmsg, Connection.CreatedCaseField));
            }

            if (TaskGuide != null && !string.IsNullOrWhiteSpace(TaskGuide.Value))
            {
                logmsg = "Task guide on new case: '{0}'.";
                Logger.WarnFormat(logmsg, TaskGuide.Value);
                logmsgs.Add(_(logmsg, TaskGuide.Value));
            }

            if (Fields != null && Fields.Fields != null)
            {
                if (Fields.Fields.Count >= 5)
                {
                    logmsg = "Case information fields on new case.";
                    Logger.WarnFormat(logmsg);
                    logmsgs.Add(_(logmsg));
                }
                else
                {
                    foreach (FieldValueDefinition fval in Fields.Fields)
                    {
                        logmsg = "Case information field '{0}' on new case: '{1}'.";
                        Logger.WarnFormat(logmsg, fval.Name, fval.Value);
                        logmsgs.Add(_(logmsg, fval.Name, fval.Value));
                    }
                }
            }

            if (JournalPlan != null && !string.IsNullOrWhiteSpace(JournalPlan.Value))
            {
                logmsg = "Journal plan on new case: '{0}'.";
                Logger.WarnFormat(logmsg, JournalPlan.Value);
                logmsgs.Add(_(logmsg, JournalPlan.Value));
            }
            if (ActionCode != null && !string.IsNullOrWhiteSpace(ActionCode.Value))
            {
                logmsg = "Action code on new case: '{0}'.";
                Logger.WarnFormat(logmsg, ActionCode.Value);
                logmsgs.Add(_(logmsg, ActionCode.Value));
            }
            if (DisposalCode != null && !string.IsNullOrWhiteSpace(DisposalCode.Value))
            {
                logmsg = "Disposal code on new case: '{0}'.";
                Logger.WarnFormat(logmsg, DisposalCode.Value);
                logmsgs.Add(_(logmsg, DisposalCode.Value));
            }

            if (Keywords != null && Keywords.Keywords != null)
            {
                if (Keywords.Keywords.Count >= 5)
                {
                    logmsg = "Keywords on new case.";
                    Logger.WarnFormat(logmsg);
                    logmsgs.Add(_(logmsg));
                }
                else
                {
                    foreach (KeywordDefinition kd in Keywords.Keywords)
                    {
                        logmsg = "Keyword on new case: '{0}'.";
                        Logger.WarnFormat(logmsg, kd.Value);
                        logmsgs.Add(_(logmsg, kd.Value));
                    }
                }
            }

            if (Deadline != null)
            {
                if (Deadline.UpdateType == UpdateTypeEnum.FromNow)
                {
                    // The deadline is computed again from the current time, so it can differ from
                    // the value Execute sets.
                    string dl = _("{0:DATEFORMAT}", DateTime.Now.AddDays(Deadline.Value));
                    logmsg = "Deadline on new case: '{0}'.";
                    Logger.WarnFormat(logmsg, dl);
                    logmsgs.Add(_(logmsg, dl));
                }
                else
                {
                    logmsg = "Deadline on new case.";
                    Logger.WarnFormat(logmsg);
                    logmsgs.Add(_(logmsg));
                }
            }

            if (Responsible != null)
            {
                logmsg = "Responsible on new case.";
                Logger.WarnFormat(logmsg);
                logmsgs.Add(_(logmsg));
            }

            if (this.SecurityGroups != null && this.SecurityGroups.SecurityGroups != null)
            {
                if (this.SecurityGroups.SecurityGroups.Count >= 5)
                {
                    logmsg = "Security groups on new case.";
                    Logger.WarnFormat(logmsg);
                    logmsgs.Add(_(logmsg));
                }
                else
                {
                    foreach (SecurityGroupDefinition sg in this.SecurityGroups.SecurityGroups)
                    {
                        logmsg = "Security group on new case: '{0}'.";
                        Logger.WarnFormat(logmsg, sg.Value);
                        logmsgs.Add(_(logmsg, sg.Value));
                    }
                }
            }

            return logmsgs;
        }

        /// <summary>
        /// Only CaseParties, Fields, Responsible and Connection are checked, each with its location
        /// prefixed by the element name. Missing elements are skipped.
        /// </summary>
        public override void Check(CheckArgs args, string taskTitle, string hereItIs, bool isDossierContext)
        {
            CaseParties?.Check(args, taskTitle, "CreatedCase.CaseParties in " + hereItIs, isDossierContext);
            Fields?.Check(args, taskTitle, "CreatedCase.Fields in " + hereItIs);
            Responsible?.Check(args, "CreatedCase.Responsible in " + hereItIs, false, true);
            Connection?.Check(args, taskTitle, "CreatedCase.Connection in " + hereItIs);
        }

        /// <summary>
        /// Adds only the references found in Fields. The other settings contribute none.
        /// </summary>
        public void GetReferencedFields(HashSet<IdentifierReference> fields)
        {
            Fields?.GetReferencedFields(fields);
        }
    }
}
