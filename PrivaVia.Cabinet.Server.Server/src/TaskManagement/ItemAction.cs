/*
 * Holds one action of a task guide item and converts it between three shapes: parsed task guide
 * definitions, a mapped row plus a flat list of typed ItemActionValue string rows, and a list of
 * ScriptAction definitions. The two definition-based constructors flatten a parsed definition into
 * the long constructor's argument list. That constructor copies everything into properties and
 * then calls GenerateItemValues to turn each enabled part into rows. GenerateScriptActions runs
 * the other way: it reads ItemActionValues back into the properties and builds one definition per
 * enabled part. Apart from the parties list, each part is gated by its own Action property, or by
 * DeadlineAction for the deadline, so a part set to None produces neither rows nor a definition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database.Generic;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Utility;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.OutputManager;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
  /// <summary>
  /// Maps to the TaskGuideItemAction relation. Only properties not marked Field.Ignored become
  /// columns; the ignored value properties travel as ItemActionValues rows, which
  /// GenerateItemValues builds and GenerateScriptActions reads back.
  /// </summary>
  [Relation("TaskGuideItemAction")]
  public class ItemAction
  {
    #region core properties
    /// <summary>
    /// Auto-incremented primary key; no constructor here assigns it, so it stays zero until set
    /// from outside.
    /// </summary>
    [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
    public long Id { get; set; }

    /// <summary>
    /// The protected setter means that, after construction, only subclasses can change it.
    /// </summary>
    public ActionSourceType SourceType { get; protected set; }

    /// <summary>
    /// Key of the owning source record. No constructor sets it, and the setter is protected, so
    /// outside code assigns it through RegisterForeignKeys.
    /// </summary>
    public long Source_Id { get; protected set; }

    /// <summary>
    /// The case-action constructor always passes ActionTargetType.Case; the related-item
    /// constructor takes it from its caller.
    /// </summary>
    public ActionTargetType TargetType { get; protected set; }

    /// <summary>
    /// Filled from the definition's ItemKey; the case-action constructor passes null.
    /// </summary>
    public string TargetKey { get; set; }

    /// <summary>
    /// Where-clause text used to find the target; the main constructor substitutes "true" when both
    /// it and TargetKey are empty.
    /// </summary>
    public string TargetCondition { get; set; }

    /// <summary>
    /// From LockOnFoundDossier; the case-action constructor always passes false.
    /// </summary>
    public bool LockOnTarget { get; set; }

    /// <summary>
    /// Copied from the definition's ExecuteOn value by both definition-based constructors.
    /// </summary>
    public ExecuteOnActions ExecutedOn { get; set; }
    #endregion

    #region database values

    /// <summary>
    /// A non-None action makes GenerateItemValues write one Keyword row per entry of KeywordValues,
    /// and GenerateScriptActions emit a KeywordsDefinition carrying this same action.
    /// </summary>
    public UpdateAction KeywordAction { get; set; }
    /// <summary>
    /// Must be non-null whenever KeywordAction is not None, because GenerateItemValues iterates it
    /// without a null check.
    /// </summary>
    [Mapping(Field.Ignored)]
    public List<string> KeywordValues { get; set; }

    /// <summary>
    /// Uses UpdateTypeEnum rather than UpdateAction. The value is stored as its decimal string,
    /// e.g. 14 becomes "14", or as a row with a null value when absent.
    /// </summary>
    public UpdateTypeEnum DeadlineAction { get; set; }
    /// <summary>
    /// Read back with int.Parse. When this is null, no deadline definition is produced, even if
    /// DeadlineAction is set.
    /// </summary>
    [Mapping(Field.Ignored)]
    public int? DeadlineActionValue { get; set; }

    /// <summary>
    /// Replace when the definition has a Status element and None otherwise (see Set); the value is
    /// stored as a single Status row.
    /// </summary>
    public UpdateAction StatusAction { get; set; }
    [Mapping(Field.Ignored)]
    public string StatusActionValue { get; set; }

    /// <summary>
    /// Gates NavigationActionValue, the item key to navigate to; the case-action constructor always
    /// passes None.
    /// </summary>
    public UpdateAction NavigationAction { get; set; }
    [Mapping(Field.Ignored)]
    public string NavigationActionValue { get; set; }

    /// <summary>
    /// Only the case-action constructor can enable this; the related-item constructor passes None
    /// and null.
    /// </summary>
    public UpdateAction ProgressCodeAction { get; set; }
    [Mapping(Field.Ignored)]
    public string ProgressCodeActionValue { get; set; }

    /// <summary>
    /// When set, both responsible numbers are written as two rows, even if one is null, so the pair
    /// is restored together.
    /// </summary>
    public UpdateAction ResponsibleAction { get; set; }
    /// <summary>
    /// Encoded party number produced by PartyNo: the encoded field name or value, or the obsolete
    /// number as text.
    /// </summary>
    [Mapping(Field.Ignored)]
    public string ResponsiblePartyNoActionValue { get; set; }
    [Mapping(Field.Ignored)]
    public string ResponsibleOrganizationNoActionValue { get; set; }

    /// <summary>
    /// The related-item constructor sets Access to the enum default when the definition has no
    /// Access element.
    /// </summary>
    public UpdateAction AccessAction { get; set; }
    /// <summary>
    /// Stored by name through ToString and matched back only against "All", "Unit" and "Involved".
    /// Any other text falls back to whatever F2Dossier.GetDossierDefaultAccessType(false) returns.
    /// </summary>
    [Mapping(Field.Ignored)]
    public F2Dossier.AccessTypes Access { get; set; }
    
    /// <summary>
    /// Journalized is stored as "True" or "False" and read back with bool.TryParse; unreadable text
    /// gives false.
    /// </summary>
    public UpdateAction JournalizedAction { get; set; }
    [Mapping(Field.Ignored)]
    public bool Journalized { get; set; }

    /// <summary>
    /// One SecurityGroup row per value; it is replayed into a SecurityGroupsDefinition that keeps
    /// this action.
    /// </summary>
    public UpdateAction SecurityGroupAction { get; set; }
    /// <summary>
    /// Must be non-null whenever SecurityGroupAction is not None, since GenerateItemValues iterates
    /// it directly.
    /// </summary>
    [Mapping(Field.Ignored)]
    public List<string> SecurityGroupValues { get; set; }
    /// <summary>
    /// Party types to copy. They have no action of their own: a non-null list alone produces rows,
    /// and a non-empty list alone produces a CasePartiesActionDefinition.
    /// </summary>
    [Mapping(Field.Ignored)]
    public List<string> PartiesValues { get; set; }

    /// <summary>
    /// The related-item constructor sets SendDossier to whether the definition has a SendDossier
    /// element at all.
    /// </summary>
    public UpdateAction SendDossierAction { get; set; }
    /// <summary>
    /// Only the action reaches the script: GenerateScriptActions adds an empty
    /// SendDossierDefinition and does not pass this flag on.
    /// </summary>
    [Mapping(Field.Ignored)]
    public bool SendDossier { get; set; }

    /// <summary>
    /// The channel is stored as its integer enum value. The channel-specific settings below get
    /// rows only when they are non-null.
    /// </summary>
    public UpdateAction SendViaAction { get; set; }
    [Mapping(Field.Ignored)]
    public SendViaType? SendVia { get; set; }
    /// <summary>
    /// Mail type text or expression; it reaches a script definition only together with the
    /// evaluation type.
    /// </summary>
    [Mapping(Field.Ignored)]
    public string SendViaDigitalMailV3MailType { get; set; }
    [Mapping(Field.Ignored)]
    public DigitalMailV3MailTypeEvaluationType? SendViaDigitalMailV3MailTypeEvaluationType { get; set; }
    [Mapping(Field.Ignored)]
    public string SendViaDigitalMailV3IsReplyable { get; set; }
    [Mapping(Field.Ignored)]
    public string SendViaDigitalMailV3SendAsMandatory { get; set; }
    /// <summary>
    /// Postal type and channel stay null unless the parsed definition flagged them as specified.
    /// </summary>
    [Mapping(Field.Ignored)]
    public PostalType? SendViaOutputManagerPostalType { get; set; }
    [Mapping(Field.Ignored)]
    public ChannelSelectionType? SendViaOutputManagerChannel { get; set; }

    /// <summary>
    /// The column name differs from the property name, so the mapping names it explicitly.
    /// </summary>
    [Mapping(ColumnName = "ExtensionDataXAction")]
    public UpdateAction ExtensionDataAction { get; set; }
    /// <summary>
    /// Each pair becomes one row carrying both a key and a value. On read-back a repeated key keeps
    /// its last value.
    /// </summary>
    [Mapping(Field.Ignored)]
    public Dictionary<string, string> ExtensionDataValues { get; set; }

    /// <summary>
    /// Create-case part. When None, every Case* value below is skipped; when set, each value adds
    /// rows only if it is present.
    /// </summary>
    public UpdateAction CaseAction { get; set; }

    [Mapping(Field.Ignored)]
    public string CaseTitleActionValue { get; set; }
    [Mapping(Field.Ignored)]
    public CaseRelationTypeEnum CaseRelationActionValue { get; set; }
    [Mapping(Field.Ignored)]
    public string CaseTaskGuideActionValue { get; set; }
    /// <summary>
    /// Entries are name/value pairs packed by FieldValueDefinition.Compress. The three lists split
    /// the fields by which of Value, SourceFieldName or Expr they carry.
    /// </summary>
    [Mapping(Field.Ignored)]
    public List<string> CaseFieldsValueActionValues { get; set; }
    [Mapping(Field.Ignored)]
    public List<string> CaseFieldsSourceFieldNameActionValues { get; set; }
    [Mapping(Field.Ignored)]
    public List<string> CaseFieldsExprActionValues { get; set; }
    [Mapping(Field.Ignored)]
    public string CaseJournalPlanActionValue { get; set; }
    [Mapping(Field.Ignored)]
    public string CaseActionCodeActionValue { get; set; }
    [Mapping(Field.Ignored)]
    public string CaseDisposalCodeActionValue { get; set; }
    [Mapping(Field.Ignored)]
    public List<string> CaseKeywordsActionValues { get; set; }    
    [Mapping(Field.Ignored)]
    public string CaseResponsiblePartyNoActionValue { get; set; }
    [Mapping(Field.Ignored)]
    public string CaseResponsibleOrganizationNoActionValue { get; set; }
    /// <summary>
    /// Deadline for the created case; it is replayed as a DeadlineDefinition with
    /// UpdateTypeEnum.FromNow.
    /// </summary>
    [Mapping(Field.Ignored)]
    public int? CaseDeadlineActionValue { get; set; }
    [Mapping(Field.Ignored)]
    public List<string> CaseSecurityGroupsActionValues { get; set; }
    /// <summary>
    /// Script for the created case's task guide; it only reaches a definition when
    /// CaseTaskGuideActionValue is also set.
    /// </summary>
    [Mapping(Field.Ignored)]
    public string CaseTaskGuideScriptActionValue { get; set; }
    [Mapping(Field.Ignored)]
    public string CaseConnectionCaseFieldActionValue { get; set; }
    [Mapping(Field.Ignored)]
    public string CaseConnectionCreatedCaseFieldActionValue { get; set; }
    [Mapping(Field.Ignored)]
    public List<string> CasePartiesActionValues { get; set; }

    /// <summary>
    /// When non-null, GenerateScriptActions adds a script definition whose kind depends on
    /// Language.
    /// </summary>
    [Mapping(ColumnName = "Script")]
    public string Script { get; set; }
    [Mapping(ColumnName = "Language")]
    public ScriptLanguageType Language { get; set; }
    [Mapping(ColumnName = "ScriptIncludePartyDetails")]
    public bool ScriptIncludePartyDetails { get; set; }
    /// <summary>
    /// Passed on only to Ruby script definitions; the F2 script definition does not receive it.
    /// </summary>
    [Mapping(ColumnName = "ScriptIncludeIdentityReference")]
    public bool ScriptIncludeIdentityReference { get; set; }
    /// <summary>
    /// Not a column and not written as rows here; GenerateRubyImportDefinitions and
    /// GenerateF2ImportDefinitions convert it on demand.
    /// </summary>
    [Mapping(Field.Ignored)]
    public List<ScriptImport> ScriptImports { get; set; }

    /// <summary>
    /// Flat, typed string rows for the ignored values above. They are built by GenerateItemValues
    /// and consumed by GenerateScriptActions.
    /// </summary>
    [Mapping(Field.Ignored)]
    public List<ItemActionValue> ItemActionValues { get; set; }

    /// <summary>
    /// Taken from the actionKey argument of the definition-based constructors.
    /// </summary>
    [Mapping(ColumnName = "WebActionKey")]
    public string WebActionKey { get; set; }

    /// <summary>
    /// Only the case-action constructor fills it. When set, GenerateScriptActions adds a
    /// TaskGuideScriptScriptDefinition with this name.
    /// </summary>
    [Mapping(ColumnName = "TaskGuideScriptName")]
    public string TaskGuideScriptName { get; set; }
    #endregion

    #region constructors

    /// <summary>
    /// Leaves every property at its default. ItemActionValues stays null, so it must be filled
    /// before GenerateScriptActions, which iterates it.
    /// </summary>
    public ItemAction()
    {
    }

    /// <summary>
    /// Copies each argument to its property, then builds the row list. Lists are kept by reference,
    /// and later property changes do not refresh ItemActionValues, because GenerateItemValues runs
    /// only here.
    /// </summary>
    public ItemAction(ActionSourceType sourceType, ActionTargetType targetType, string itemKey, string findDossierWhere, 
      bool lockOnFoundDossier, ExecuteOnActions executedOn,
      UpdateAction keywordAction, List<string> keywordValues,
      UpdateTypeEnum deadlineAction, int? deadlineActionValue,
      UpdateAction statusAction, string statusActionValue,
      UpdateAction navigationAction, string navigationItemKey,
      UpdateAction progressCodeAction, string progressCodeActionValue,
      UpdateAction responsibleAction, string responsiblePartyNoActionValue, string responsibleOrganizationNoActionValue,
      UpdateAction accessAction, F2Dossier.AccessTypes access,
      UpdateAction journalizedAction, bool journalized,
      UpdateAction securityGroupAction, List<string> securityGroupValues,
      UpdateAction extensionDataAction, Dictionary<string, string> extensionDataList,
      List<string> partiesValues,
      UpdateAction sendDossierAction, bool sendDossier,
      UpdateAction sendViaAction, SendViaType? sendVia, string sendViaDigitalMailV3MailType, DigitalMailV3MailTypeEvaluationType? sendViaDigitalMailV3MailTypeEvaluationType, string sendViaDigitalMailV3IsReplyable, string sendViaDigitalMailV3SendAsMandatory,
      PostalType? sendViaOutputManagerPostalType, ChannelSelectionType? sendViaOutputManagerChannel,
      UpdateAction caseAction, 
      string caseTitleActionValue, CaseRelationTypeEnum caseRelationActionValue, string caseTaskGuideActionValue,
      List<string> caseFieldsValueActionValues, List<string> caseFieldsSourceFieldNameActionValues, List<string> caseFieldsExprActionValues,
      string caseJournalPlanActionValue, string caseActionCodeActionValue, string caseDisposalCodeActionValue,
      List<string> caseKeywordActionValues,
      string caseResponsiblePartyNoActionValue, string caseResponsibleOrganizationNoActionValue, int? caseDeadlineActionValue,
      List<string> caseSecurityGroupsActionValues,
      List<string> casePartiesActionValues,
      string caseTaskGuideScriptActionValue, string caseConnectionCaseFieldActionValue, string caseConnectionCreatedCaseFieldActionValue,
      string script, ScriptLanguageType language, bool scriptIncludePartyDetails, bool scriptIncludeIdentityReference, List<ScriptImport> scriptImports,
      string webActionKey, string taskGuideScriptName)
    {
      this.SourceType = sourceType;
      this.TargetType = targetType;
      this.TargetKey = itemKey;
      // A target with no key and no where clause gets the condition "true". For example, ItemKey
      // null with FindDossierWhere "" gives "true", while ItemKey "x" with an empty clause keeps
      // the empty clause.
      this.TargetCondition = string.IsNullOrEmpty(this.TargetKey) && string.IsNullOrEmpty(findDossierWhere) ? "true" : findDossierWhere;
      this.LockOnTarget = lockOnFoundDossier;
      this.ExecutedOn = executedOn;

      this.KeywordAction = keywordAction;
      this.KeywordValues = keywordValues;

      this.DeadlineAction = deadlineAction;
      this.DeadlineActionValue = deadlineActionValue;

      this.StatusAction = statusAction;
      this.StatusActionValue = statusActionValue;

      this.NavigationAction = navigationAction;
      this.NavigationActionValue = navigationItemKey;

      this.ProgressCodeAction = progressCodeAction;
      this.ProgressCodeActionValue = progressCodeActionValue;

      this.ResponsibleAction = responsibleAction;
      this.ResponsiblePartyNoActionValue = responsiblePartyNoActionValue;
      this.ResponsibleOrganizationNoActionValue = responsibleOrganizationNoActionValue;

      this.AccessAction = accessAction;
      this.Access = access;

      this.JournalizedAction = journalizedAction;
      this.Journalized = journalized;

      this.SecurityGroupAction = securityGroupAction;
      this.SecurityGroupValues = securityGroupValues;

      this.PartiesValues = partiesValues;

      this.SendDossierAction = sendDossierAction;
      this.SendDossier = sendDossier;

      this.SendViaAction = sendViaAction;
      this.SendVia = sendVia;
      this.SendViaDigitalMailV3MailType = sendViaDigitalMailV3MailType;
      this.SendViaDigitalMailV3MailTypeEvaluationType = sendViaDigitalMailV3MailTypeEvaluationType;
      this.SendViaDigitalMailV3IsReplyable = sendViaDigitalMailV3IsReplyable;
      this.SendViaDigitalMailV3SendAsMandatory = sendViaDigitalMailV3SendAsMandatory;
      this.SendViaOutputManagerPostalType = sendViaOutputManagerPostalType;
      this.SendViaOutputManagerChannel = sendViaOutputManagerChannel;

      this.ExtensionDataAction = extensionDataAction;
      this.ExtensionDataValues = extensionDataList;

      this.CaseAction = caseAction;
      this.CaseTitleActionValue = caseTitleActionValue;
      this.CaseRelationActionValue = caseRelationActionValue;
      this.CaseTaskGuideActionValue = caseTaskGuideActionValue;
      // GenerateItemValues loops over these three lists without a null check, unlike the other
      // Case* lists, so null is replaced by an empty list here.
      this.CaseFieldsValueActionValues = caseFieldsValueActionValues ?? new List<string>();
      this.CaseFieldsSourceFieldNameActionValues = caseFieldsSourceFieldNameActionValues ?? new List<string>();
      this.CaseFieldsExprActionValues = caseFieldsExprActionValues ?? new List<string>();
      this.CaseJournalPlanActionValue = caseJournalPlanActionValue;
      this.CaseActionCodeActionValue = caseActionCodeActionValue;
      this.CaseDisposalCodeActionValue = caseDisposalCodeActionValue;
      this.CaseKeywordsActionValues = caseKeywordActionValues;
      this.CaseResponsiblePartyNoActionValue = caseResponsiblePartyNoActionValue;
      this.CaseResponsibleOrganizationNoActionValue = caseResponsibleOrganizationNoActionValue;
      this.CaseDeadlineActionValue = caseDeadlineActionValue;
      this.CaseSecurityGroupsActionValues = caseSecurityGroupsActionValues;
      this.CasePartiesActionValues = casePartiesActionValues;
      this.CaseTaskGuideScriptActionValue = caseTaskGuideScriptActionValue;
      this.CaseConnectionCaseFieldActionValue = caseConnectionCaseFieldActionValue;
      this.CaseConnectionCreatedCaseFieldActionValue = caseConnectionCreatedCaseFieldActionValue;

      this.Script = script;
      this.Language = language;
      this.ScriptIncludePartyDetails = scriptIncludePartyDetails;
      this.ScriptIncludeIdentityReference = scriptIncludeIdentityReference;
      this.ScriptImports = scriptImports;

      this.WebActionKey = webActionKey;

      this.TaskGuideScriptName = taskGuideScriptName;

      // Must come after every assignment above, since it reads the properties to build the rows.
      this.GenerateItemValues();
    }

    /// <summary>
    /// Builds the action from a parsed related item action, the reverse of GenerateScriptActions:
    /// each part the definition leaves out gets UpdateAction.None.
    /// </summary>
    public ItemAction(RelatedItemActionDefinition def, ActionTargetType targetType, ActionSourceType cSourceType, string actionKey = null)
      : this(cSourceType, targetType, def.ItemKey, def.FindDossierWhere, def.LockOnFoundDossier, def.ExecuteOn,
          def.Keywords?.Action ?? UpdateAction.None, def.Keywords?.Keywords?.Select(k => k.Value).ToList(),
          def.Deadline?.UpdateType ?? UpdateTypeEnum.None, def.Deadline?.Value,
          Set(def.Status), def.Status?.Value,
          Set(def.Navigation), def.Navigation?.ItemKey,
          UpdateAction.None, null,
          Set(def.Responsible), PartyNo(def.Responsible), OrganizationNo(def.Responsible),
          Set(def.Access), def.Access?.Access ?? default,
          Set(def.Journalized), def.Journalized?.Journalized ?? false,
          def.SecurityGroups?.Action ?? UpdateAction.None, def.SecurityGroups?.SecurityGroups?.Select(sg => sg.Value).ToList(),
          def.ExtensionDataList?.Action ?? UpdateAction.None, def.ExtensionDataList?.ExtensionDataList?.ToDictionary(e => e.Name, e => e.Value),
          def.CaseParties?.PartyTypes?.Select(t => t.PartyType).ToList(),
          Set(def.SendDossier), def.SendDossier != null,
          Set(def.SendVia), def.SendVia?.GetSendViaType(), def.SendVia?.DigitalMailV3?.MailType?.TextOrExpression, def.SendVia?.DigitalMailV3?.MailType?.EvaluationType,
          def.SendVia?.DigitalMailV3?.IsReplyable, def.SendVia?.DigitalMailV3?.SendAsMandatory,
          def.SendVia?.OutputManager?.PostalTypeSpecified == true ? def.SendVia.OutputManager.PostalType : (PostalType?)null,
          def.SendVia?.OutputManager?.ChannelSpecified == true ? def.SendVia.OutputManager.Channel : (ChannelSelectionType?)null,
          Set(def.CreatedCase),
          def.CreatedCase?.Title, def.CreatedCase?.CaseRelation?.CaseRelation ?? CaseRelationTypeEnum.None, def.CreatedCase?.TaskGuide?.Value,
          CaseFields(def.CreatedCase, f => f.Value), CaseFields(def.CreatedCase, f => f.SourceFieldName), CaseFields(def.CreatedCase, f => f.Expr),
          def.CreatedCase?.JournalPlan?.Value, def.CreatedCase?.ActionCode?.Value, def.CreatedCase?.DisposalCode?.Value,
          def.CreatedCase?.Keywords?.Keywords?.Select(k => k.Value).ToList(),
          PartyNo(def.CreatedCase?.Responsible), OrganizationNo(def.CreatedCase?.Responsible), def.CreatedCase?.Deadline?.Value,
          def.CreatedCase?.SecurityGroups?.SecurityGroups?.Select(sg => sg.Value).ToList(),
          def.CreatedCase?.CaseParties?.PartyTypes?.Select(t => t.PartyType).ToList(),
          def.CreatedCase?.TaskGuide?.ExecuteScript, def.CreatedCase?.Connection?.CaseField, def.CreatedCase?.Connection?.CreatedCaseField,
          def.ScriptSource, def.F2Script != null || def.Script == null ? ScriptLanguageType.F2 : ScriptLanguageType.Ruby,
          def.ScriptIncludePartyDetails, def.ScriptIncludeIdentityReferences, def.ScriptImports.ToList(),
          actionKey, null)
    {
    }

    /// <summary>
    /// Builds the action that a task's own case action runs on the case itself.
    /// </summary>
    public ItemAction(CaseActionDefinition def, ActionSourceType cSourceType, string actionKey = null)
      : this(cSourceType, ActionTargetType.Case, null, null, false, def.ExecuteOn,
          def.Keywords?.Action ?? UpdateAction.None, def.Keywords?.Keywords?.Select(k => k.Value).ToList(),
          def.Deadline?.UpdateType ?? UpdateTypeEnum.None, def.Deadline?.Value,
          Set(def.Status), def.Status?.Value,
          UpdateAction.None, null,
          Set(def.ProgressCode), def.ProgressCode?.Value,
          Set(def.Responsible), PartyNo(def.Responsible), OrganizationNo(def.Responsible),
          UpdateAction.None, default, UpdateAction.None, false, UpdateAction.None, null, UpdateAction.None, null, null,
          UpdateAction.None, false, UpdateAction.None, null, null, null, null, null, null, null,
          UpdateAction.None, null, CaseRelationTypeEnum.None, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null,
          def.ScriptSource, def.ScriptLanguage, def.ScriptIncludePartyDetails, def.ScriptIncludeIdentityReferences, def.ScriptImports.ToList(),
          actionKey, def.TaskGuideScript?.Name)
    {
    }

    /// <summary>
    /// Presence of an optional definition element becomes Replace; absence becomes None.
    /// </summary>
    private static UpdateAction Set(object definition) => definition == null ? UpdateAction.None : UpdateAction.Replace;

    /// <summary>
    /// Prefers the encoded PartyNo. If that is missing, it uses the obsolete numeric field as text,
    /// but only when that field is flagged as specified; otherwise the result is null. A null party
    /// also gives null.
    /// </summary>
    private static string PartyNo(PartyDefinition party) =>
      party?.PartyNo?.GetEncodedFieldNameOrValue() ?? (party?.ObsoletePartyNoSpecified == true ? party.ObsoletePartyNo.ToString() : null);

    /// <summary>
    /// Same fallback order as PartyNo, applied to the organization number.
    /// </summary>
    private static string OrganizationNo(PartyDefinition party) =>
      party?.OrganizationNo?.GetEncodedFieldNameOrValue() ?? (party?.ObsoleteOrganizationNoSpecified == true ? party.ObsoleteOrganizationNo.ToString() : null);

    /// <summary>
    /// Selects one property of each field, drops the fields where it is null, and packs the name
    /// with that value. A field that carries both Value and Expr therefore appears in two lists.
    /// Returns null when the case or its fields are missing, and the main constructor turns that
    /// into an empty list.
    /// </summary>
    private static List<string> CaseFields(CaseDefinition createdCase, Func<FieldValueDefinition, string> value) =>
      createdCase?.Fields?.Fields?.Where(f => value(f) != null).Select(f => FieldValueDefinition.Compress(f.Name, value(f))).ToList();
    #endregion

    #region methods

    /// <summary>
    /// Sets the owning source key, which is the only public way to assign Source_Id.
    /// </summary>
    public void RegisterForeignKeys(long source_Id)
    {
      this.Source_Id = source_Id;
    }

    /// <summary>
    /// Rebuilds ItemActionValues from the current properties and replaces the old list rather than
    /// appending to it.
    /// </summary>
    private void GenerateItemValues()
    {
      var itemActionValues = new List<ItemActionValue>();

      if (this.KeywordAction != UpdateAction.None)
      {
        foreach (string kv in this.KeywordValues)
        {
          itemActionValues.Add(new ItemActionValue(ItemActionValueType.Keyword, kv));
        }
      }

      if (this.DeadlineAction != UpdateTypeEnum.None)
      {
        // A missing value still yields a Deadline row with a null value, which
        // GenerateScriptActions turns back into null.
        itemActionValues.Add(new ItemActionValue(ItemActionValueType.Deadline, this.DeadlineActionValue.HasValue ? this.DeadlineActionValue.Value.ToString() : null));
      }

      if (this.StatusAction != UpdateAction.None)
      {
        itemActionValues.Add(new ItemActionValue(ItemActionValueType.Status, this.StatusActionValue));
      }

      if (this.NavigationAction != UpdateAction.None)
      {
        itemActionValues.Add(new ItemActionValue(ItemActionValueType.Navigation, this.NavigationActionValue));
      }

      if (this.ProgressCodeAction != UpdateAction.None)
      {
        itemActionValues.Add(new ItemActionValue(ItemActionValueType.ProgressCode, this.ProgressCodeActionValue));
      }

      if (this.ResponsibleAction != UpdateAction.None)
      {
        itemActionValues.Add(new ItemActionValue(ItemActionValueType.ResponsiblePartyNo, this.ResponsiblePartyNoActionValue));
        itemActionValues.Add(new ItemActionValue(ItemActionValueType.ResponsibleOrganizationNo, this.ResponsibleOrganizationNoActionValue));
      }

      if (this.AccessAction != UpdateAction.None)
      {
        // Stored by enum name, e.g. "Unit", which matches the names GenerateScriptActions compares
        // against.
        itemActionValues.Add(new ItemActionValue(ItemActionValueType.Access, this.Access.ToString()));
      }

      if (this.JournalizedAction != UpdateAction.None)
      {
        // bool.ToString gives "True" or "False", which bool.TryParse reads back.
        itemActionValues.Add(new ItemActionValue(ItemActionValueType.Journalized, this.Journalized.ToString()));
      }

      if (this.SecurityGroupAction != UpdateAction.None)
      {
        foreach (string sgv in this.SecurityGroupValues)
        {
          itemActionValues.Add(new ItemActionValue(ItemActionValueType.SecurityGroup, sgv));
        }
      }

      if (this.ExtensionDataAction != UpdateAction.None)
      {
        foreach (var edv in this.ExtensionDataValues)
        {
          itemActionValues.Add(new ItemActionValue(ItemActionValueType.ExtensionData, edv.Key, edv.Value));
        }
      }

      // Gated by null rather than by an action, so an empty list adds nothing and a null list is
      // skipped.
      if (this.PartiesValues != null)
      {
        foreach (string t in this.PartiesValues)
        {
          itemActionValues.Add(new ItemActionValue(ItemActionValueType.PartiesAction, t));
        }
      }

      if (this.SendDossierAction != UpdateAction.None)
      {
        itemActionValues.Add(new ItemActionValue(ItemActionValueType.SendDossier, this.SendDossier.ToString()));
      }

      if (this.SendViaAction != UpdateAction.None)
      {
        // SendVia is written as its integer value, or as a null value when unset; int.TryParse
        // later turns a null value back into null.
        itemActionValues.Add(new ItemActionValue(ItemActionValueType.SendVia, this.SendVia.HasValue ? ((int)this.SendVia.Value).ToString() : null));
        if (this.SendViaDigitalMailV3MailType != null) itemActionValues.Add(new ItemActionValue(ItemActionValueType.DigitalMailV3MailType, this.SendViaDigitalMailV3MailType));
        if (this.SendViaDigitalMailV3MailTypeEvaluationType != null) itemActionValues.Add(new ItemActionValue(ItemActionValueType.DigitalMailV3EvaluationType, ((int)this.SendViaDigitalMailV3MailTypeEvaluationType.Value).ToString()));
        if (this.SendViaDigitalMailV3IsReplyable != null) itemActionValues.Add(new ItemActionValue(ItemActionValueType.DigitalMailV3IsReplyable, this.SendViaDigitalMailV3IsReplyable));
        if (this.SendViaDigitalMailV3SendAsMandatory != null) itemActionValues.Add(new ItemActionValue(ItemActionValueType.DigitalMailV3SendAsMandatory, this.SendViaDigitalMailV3SendAsMandatory));
        if (this.SendViaOutputManagerPostalType != null) itemActionValues.Add(new ItemActionValue(ItemActionValueType.OutputManagerPostalType, ((int)this.SendViaOutputManagerPostalType.Value).ToString()));
        if (this.SendViaOutputManagerChannel != null) itemActionValues.Add(new ItemActionValue(ItemActionValueType.OutputManagerChannel, ((int)this.SendViaOutputManagerChannel.Value).ToString()));
      }

      // The relation is stored by its enum name and skipped when it is None; each other case value
      // is skipped when null.
      if (this.CaseAction != UpdateAction.None)
      {
        if (this.CaseTitleActionValue != null)
          itemActionValues.Add(new ItemActionValue(ItemActionValueType.CaseTitle, this.CaseTitleActionValue));
        if (this.CaseRelationActionValue != CaseRelationTypeEnum.None)
          itemActionValues.Add(new ItemActionValue(ItemActionValueType.CaseRelation, this.CaseRelationActionValue.ToString()));
        if (this.CaseTaskGuideActionValue != null)
          itemActionValues.Add(new ItemActionValue(ItemActionValueType.CaseTaskGuide, this.CaseTaskGuideActionValue));
        foreach (var t in this.CaseFieldsValueActionValues)
        {
          itemActionValues.Add(new ItemActionValue(ItemActionValueType.CaseFieldValue, t));
        }
        foreach (var t in this.CaseFieldsSourceFieldNameActionValues)
        {
          itemActionValues.Add(new ItemActionValue(ItemActionValueType.CaseFieldSourceFieldName, t));
        }
        foreach (var t in this.CaseFieldsExprActionValues)
        {
          itemActionValues.Add(new ItemActionValue(ItemActionValueType.CaseFieldExpr, t));
        }
        if (this.CaseJournalPlanActionValue != null)
          itemActionValues.Add(new ItemActionValue(ItemActionValueType.CaseJournalPlan, this.CaseJournalPlanActionValue));
        if (this.CaseActionCodeActionValue != null)
          itemActionValues.Add(new ItemActionValue(ItemActionValueType.CaseActionCode, this.CaseActionCodeActionValue));
        if (this.CaseDisposalCodeActionValue != null)
          itemActionValues.Add(new ItemActionValue(ItemActionValueType.CaseDisposalCode, this.CaseDisposalCodeActionValue));
        if (this.CaseKeywordsActionValues != null)
          foreach (string t in this.CaseKeywordsActionValues)
          {
            itemActionValues.Add(new ItemActionValue(ItemActionValueType.CaseKeyword, t));
          }
        if (this.CaseResponsiblePartyNoActionValue != null)
          itemActionValues.Add(new ItemActionValue(ItemActionValueType.CaseResponsiblePartyNo, this.CaseResponsiblePartyNoActionValue));
        if (this.CaseResponsibleOrganizationNoActionValue != null)
          itemActionValues.Add(new ItemActionValue(ItemActionValueType.CaseResponsibleOrganizationNo, this.CaseResponsibleOrganizationNoActionValue));
        if (this.CaseDeadlineActionValue.HasValue)
          itemActionValues.Add(new ItemActionValue(ItemActionValueType.CaseDeadline, this.CaseDeadlineActionValue.Value.ToString()));
        if (this.CaseSecurityGroupsActionValues != null)
          foreach (string t in this.CaseSecurityGroupsActionValues)
          {
            itemActionValues.Add(new ItemActionValue(ItemActionValueType.CaseSecurityGroup, t));
          }
        if (this.CaseTaskGuideScriptActionValue != null)
          itemActionValues.Add(new ItemActionValue(ItemActionValueType.CaseTaskGuideScript, this.CaseTaskGuideScriptActionValue));
        if (this.CaseConnectionCaseFieldActionValue != null)
          itemActionValues.Add(new ItemActionValue(ItemActionValueType.CaseConnectionCaseField, this.CaseConnectionCaseFieldActionValue));
        if (this.CaseConnectionCreatedCaseFieldActionValue != null)
          itemActionValues.Add(new ItemActionValue(ItemActionValueType.CaseConnectionCreatedCaseField, this.CaseConnectionCreatedCaseFieldActionValue));
        if (this.CasePartiesActionValues != null)
          foreach (string t in this.CasePartiesActionValues)
          {
            itemActionValues.Add(new ItemActionValue(ItemActionValueType.CasePartiesAction, t));
          }
      }

      // Assigned once at the end, so readers never see a half-built list.
      this.ItemActionValues = itemActionValues;
    }

    /// <summary>
    /// Restores the value properties from ItemActionValues and returns one definition per enabled
    /// part, in this order: keywords, extension data, deadline, status, navigation, progress code,
    /// responsible, access, journalized, security groups, parties, send dossier, send via, script,
    /// task guide script, created case. The Action properties come from the mapped columns and are
    /// left untouched.
    /// </summary>
    public List<ScriptAction> GenerateScriptActions()
    {
      var scriptActions = new List<ScriptAction>();

      // The multi-valued properties are reset first so repeated calls do not append duplicates.
      // Single values are overwritten only when a matching row exists, and otherwise keep their
      // current contents.
      this.KeywordValues = new List<string>();
      this.ExtensionDataValues = new Dictionary<string, string>();
      this.PartiesValues = new List<string>();
      this.SecurityGroupValues = new List<string>();
      this.CaseFieldsValueActionValues = new List<string>();
      this.CaseFieldsSourceFieldNameActionValues = new List<string>();
      this.CaseFieldsExprActionValues = new List<string>();
      this.CaseKeywordsActionValues = new List<string>();
      this.CaseSecurityGroupsActionValues = new List<string>();
      this.CasePartiesActionValues = new List<string>();

      foreach (ItemActionValue itemActionValue in ItemActionValues)
      {
        switch (itemActionValue.ActionType)
        {
          case ItemActionValueType.Keyword:
            this.KeywordValues.Add(itemActionValue.Value);
            break;
          case ItemActionValueType.ExtensionData:
            // Indexer assignment, so a repeated key overwrites the earlier value instead of
            // throwing.
            this.ExtensionDataValues[itemActionValue.Key] = itemActionValue.Value;
            break;
          case ItemActionValueType.Deadline:
            // A null value gives no deadline; any other text is expected to be an integer for
            // int.Parse.
            this.DeadlineActionValue = itemActionValue.Value == null ? (int?)null : int.Parse(itemActionValue.Value);
            break;
          case ItemActionValueType.Status:
            this.StatusActionValue = itemActionValue.Value;
            break;
          case ItemActionValueType.Navigation:
            this.NavigationActionValue = itemActionValue.Value;
            break;
          case ItemActionValueType.ProgressCode:
            this.ProgressCodeActionValue = itemActionValue.Value;
            break;
          case ItemActionValueType.ResponsiblePartyNo:
            this.ResponsiblePartyNoActionValue = itemActionValue.Value;
            break;
          case ItemActionValueType.ResponsibleOrganizationNo:
            this.ResponsibleOrganizationNoActionValue = itemActionValue.Value;
            break;
          case ItemActionValueType.Access:
            // Comparison is case-sensitive: "Involved" maps to Involved, while "involved" falls
            // back to the default access type.
            this.Access = itemActionValue.Value == "All" ? F2Dossier.AccessTypes.All : itemActionValue.Value == "Unit" ? F2Dossier.AccessTypes.Unit : itemActionValue.Value == "Involved" ? F2Dossier.AccessTypes.Involved : F2Dossier.GetDossierDefaultAccessType(false);
            break;
          case ItemActionValueType.Journalized:
            // Text that cannot be parsed gives false.
            var journalizedBoolResult = bool.TryParse(itemActionValue.Value, out bool journalizedBool);
            this.Journalized = journalizedBoolResult ? journalizedBool : false;
            break;
          case ItemActionValueType.SecurityGroup:
            this.SecurityGroupValues.Add(itemActionValue.Value);
            break;
          case ItemActionValueType.CaseTitle:
            this.CaseTitleActionValue = itemActionValue.Value;
            break;
          case ItemActionValueType.PartiesAction:
            this.PartiesValues.Add(itemActionValue.Value);
            break;
          case ItemActionValueType.SendDossier:
            var sendDossierBoolResult = bool.TryParse(itemActionValue.Value, out bool sendDossierBool);
            this.SendDossier = sendDossierBoolResult ? sendDossierBool : false;
            break;
          case ItemActionValueType.SendVia:
            // A parsed number is cast to SendViaType as is; text that is not a number, including
            // null, gives null.
            var sendViaIntResult = int.TryParse(itemActionValue.Value, out int sendViaInt);
            this.SendVia = sendViaIntResult ? (SendViaType?)sendViaInt : null;
            break;
          case ItemActionValueType.DigitalMailV3MailType:
            this.SendViaDigitalMailV3MailType = itemActionValue.Value;
            break;
          case ItemActionValueType.DigitalMailV3EvaluationType:
            var sendViaDigitalMailV3MailTypeEvaluationTypeResult = int.TryParse(itemActionValue.Value, out int sendViaDigitalMailV3MailTypeEvaluationTypeInt);
            this.SendViaDigitalMailV3MailTypeEvaluationType = sendViaDigitalMailV3MailTypeEvaluationTypeResult ? (DigitalMailV3MailTypeEvaluationType?)sendViaDigitalMailV3MailTypeEvaluationTypeInt : null;
            break;
          case ItemActionValueType.DigitalMailV3IsReplyable:
            this.SendViaDigitalMailV3IsReplyable = itemActionValue.Value;
            break;
          case ItemActionValueType.DigitalMailV3SendAsMandatory:
            this.SendViaDigitalMailV3SendAsMandatory = itemActionValue.Value;
            break;
          case ItemActionValueType.OutputManagerPostalType:
            var sendViaOutputManagerPostalTypeResult = int.TryParse(itemActionValue.Value, out int sendViaOutputManagerPostalTypeInt);
            this.SendViaOutputManagerPostalType = sendViaOutputManagerPostalTypeResult ? (PrivaVia.Product.F2.Common.OutputManager.PostalType?)sendViaOutputManagerPostalTypeInt : null;
            break;
          case ItemActionValueType.OutputManagerChannel:
            var sendViaOutputManagerChannelResult = int.TryParse(itemActionValue.Value, out int sendViaOutputManagerChannelInt);
            this.SendViaOutputManagerChannel = sendViaOutputManagerChannelResult ? (PrivaVia.Product.F2.Common.OutputManager.ChannelSelectionType?)sendViaOutputManagerChannelInt : null;
            break;
          case ItemActionValueType.CaseRelation:
            // Matches the enum names written by GenerateItemValues. Unknown text becomes None,
            // which later drops the relation from the case definition.
            switch (itemActionValue.Value)
            {
              case "Parent":
                this.CaseRelationActionValue = CaseRelationTypeEnum.Parent;
                break;
              case "Child":
                this.CaseRelationActionValue = CaseRelationTypeEnum.Child;
                break;
              case "Related":
                this.CaseRelationActionValue = CaseRelationTypeEnum.Related;
                break;
              case "None":
              default:
                this.CaseRelationActionValue = CaseRelationTypeEnum.None;
                break;
            }
            break;
          case ItemActionValueType.CaseTaskGuide:
            this.CaseTaskGuideActionValue = itemActionValue.Value;
            break;
          case ItemActionValueType.CaseFieldValue:
            this.CaseFieldsValueActionValues.Add(itemActionValue.Value);
            break;
          case ItemActionValueType.CaseFieldSourceFieldName:
            this.CaseFieldsSourceFieldNameActionValues.Add(itemActionValue.Value);
            break;
          case ItemActionValueType.CaseFieldExpr:
            this.CaseFieldsExprActionValues.Add(itemActionValue.Value);
            break;
          case ItemActionValueType.CaseJournalPlan:
            this.CaseJournalPlanActionValue = itemActionValue.Value;
            break;
          case ItemActionValueType.CaseActionCode:
            this.CaseActionCodeActionValue = itemActionValue.Value;
            break;
          case ItemActionValueType.CaseDisposalCode:
            this.CaseDisposalCodeActionValue = itemActionValue.Value;
            break;
          case ItemActionValueType.CaseKeyword:
            this.CaseKeywordsActionValues.Add(itemActionValue.Value);
            break;
          case ItemActionValueType.CaseResponsiblePartyNo:
            this.CaseResponsiblePartyNoActionValue = itemActionValue.Value;
            break;
          case ItemActionValueType.CaseResponsibleOrganizationNo:
            this.CaseResponsibleOrganizationNoActionValue = itemActionValue.Value;
            break;
          case ItemActionValueType.CaseDeadline:
            // A CaseDeadline row is written only when a value exists, so its text is expected to
            // be an integer.
            this.CaseDeadlineActionValue = int.Parse(itemActionValue.Value);
            break;
          case ItemActionValueType.CaseSecurityGroup:
            this.CaseSecurityGroupsActionValues.Add(itemActionValue.Value);
            break;
          case ItemActionValueType.CasePartiesAction:
            this.CasePartiesActionValues.Add(itemActionValue.Value);
            break;
          case ItemActionValueType.CaseTaskGuideScript:
            this.CaseTaskGuideScriptActionValue = itemActionValue.Value;
            break;
          case ItemActionValueType.CaseConnectionCaseField:
            this.CaseConnectionCaseFieldActionValue = itemActionValue.Value;
            break;
          case ItemActionValueType.CaseConnectionCreatedCaseField:
            this.CaseConnectionCreatedCaseFieldActionValue = itemActionValue.Value;
            break;
        }
      }

      // The keywords definition keeps the stored action, so Add and Replace round-trip unchanged.
      if (KeywordAction != UpdateAction.None)
        scriptActions.Add(new KeywordsDefinition { Action = KeywordAction, Keywords = this.KeywordValues.Select(k => new KeywordDefinition { Value = k }).ToList() });

      if (this.ExtensionDataAction != UpdateAction.None)
        scriptActions.Add(new ExtensionDataListDefinition { Action = this.ExtensionDataAction, ExtensionDataList = this.ExtensionDataValues.Select(edv => new ExtensionDataDefinition { Name = edv.Key, Value = edv.Value }).ToList() });

      // Needs both the deadline action and a value; an action whose value is null produces
      // nothing.
      if (DeadlineAction != UpdateTypeEnum.None && this.DeadlineActionValue.HasValue)
        scriptActions.Add(new DeadlineDefinition { UpdateType = DeadlineAction, Value = this.DeadlineActionValue.Value });

      // Status, navigation and progress code carry only their value; the action serves purely as
      // an on/off switch.
      if (StatusAction != UpdateAction.None)
        scriptActions.Add(new StatusDefinition { Value = this.StatusActionValue });

      if (NavigationAction != UpdateAction.None)
        scriptActions.Add(new NavigationDefinition { ItemKey = this.NavigationActionValue });

      if (ProgressCodeAction != UpdateAction.None)
        scriptActions.Add(new ProgressCodeDefinition { Value = this.ProgressCodeActionValue });

      // Both encodings pass through as stored; either may be null.
      if (ResponsibleAction != UpdateAction.None)
        scriptActions.Add(new ResponsibleScriptAction { PartyNoEncoding = this.ResponsiblePartyNoActionValue, OrganizationNoEncoding = this.ResponsibleOrganizationNoActionValue });

      if (this.AccessAction != UpdateAction.None)
        scriptActions.Add(new AccessDefinition { Access = this.Access });

      if (this.JournalizedAction != UpdateAction.None)
        scriptActions.Add(new JournalizedDefinition { Journalized = this.Journalized });

      if (this.SecurityGroupAction != UpdateAction.None)
        scriptActions.Add(new SecurityGroupsDefinition { Action = this.SecurityGroupAction, SecurityGroups = this.SecurityGroupValues.Select(sg => new SecurityGroupDefinition { Value = sg }).ToList() });

      // Needs a non-empty list, since the parties part has no action flag of its own.
      if (this.PartiesValues != null && this.PartiesValues.Any())
        scriptActions.Add(new CasePartiesActionDefinition { PartyTypes = this.PartiesValues.Select(t => new CasePartiesActionCopyDefinition { PartyType = t }).ToList() });

      if (this.SendDossierAction != UpdateAction.None)
        scriptActions.Add(new SendDossierDefinition());
      
      if (this.SendViaAction != UpdateAction.None)
      {
        // Added whenever the action is set. Only the member matching SendVia is filled, so a null
        // or unmatched SendVia yields a definition with no channel set.
        PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions.SendViaRelatedItemActionDefintion @SendViaRelatedItemActionDefinition = new SendViaRelatedItemActionDefintion();
        switch (this.SendVia)
        {
          case SendViaType.Email:
            @SendViaRelatedItemActionDefinition.EMail = new EMailSendViaDefinition();
            break;
          case SendViaType.DigitalMail:
            @SendViaRelatedItemActionDefinition.DigitalMail = new DigitalMailSendViaDefinition();
            break;
          case SendViaType.OutputManager:
            @SendViaRelatedItemActionDefinition.OutputManager = new OutputManagerDefinition();
            // Postal type and channel are copied together with their Specified flags, so only
            // values that were set are emitted.
            if (this.SendViaOutputManagerPostalType != null)
            {
              @SendViaRelatedItemActionDefinition.OutputManager.PostalType = this.SendViaOutputManagerPostalType.Value;
              @SendViaRelatedItemActionDefinition.OutputManager.PostalTypeSpecified = true;
            }
            if (this.SendViaOutputManagerChannel != null)
            {
              @SendViaRelatedItemActionDefinition.OutputManager.Channel = this.SendViaOutputManagerChannel.Value;
              @SendViaRelatedItemActionDefinition.OutputManager.ChannelSpecified = true;
            }
            break;
          case SendViaType.DigitalMailV3:
            @SendViaRelatedItemActionDefinition.DigitalMailV3 = new DigitalMailV3SendViaDefinition();
            @SendViaRelatedItemActionDefinition.DigitalMailV3.IsReplyable = this.SendViaDigitalMailV3IsReplyable;
            @SendViaRelatedItemActionDefinition.DigitalMailV3.SendAsMandatory = this.SendViaDigitalMailV3SendAsMandatory;

            // Without an evaluation type, the mail type text is dropped.
            if (this.SendViaDigitalMailV3MailTypeEvaluationType != null)
              @SendViaRelatedItemActionDefinition.DigitalMailV3.MailType = new DigitalMailV3MailTypeDefinition(this.SendViaDigitalMailV3MailTypeEvaluationType.Value, this.SendViaDigitalMailV3MailType);
            break;
        }
        scriptActions.Add(@SendViaRelatedItemActionDefinition);
      }

      // Ruby and F2 each get their own definition type; any other Language adds no script
      // definition.
      if (this.Script != null)
      {
        if (this.Language == ScriptLanguageType.Ruby)
        {
          scriptActions.Add(new ScriptScriptDefinition { Source = Script, IncludePartyDetails = ScriptIncludePartyDetails, Imports = this.GenerateRubyImportDefinitions(), IncludeIdentityReferences = ScriptIncludeIdentityReference });
        }
        else if (this.Language == ScriptLanguageType.F2)
        {
          scriptActions.Add(new ScriptF2ScriptDefinition { Source = new F2ScriptSourceDefinition { Source = Script }, IncludePartyDetails = ScriptIncludePartyDetails, Imports = this.GenerateF2ImportDefinitions() });
        }
      }

      // Independent of Script: a case action can carry both a script and a named task guide
      // script.
      if (this.TaskGuideScriptName != null)
        scriptActions.Add(new TaskGuideScriptScriptDefinition { Name = this.TaskGuideScriptName });

      // Each optional part of the created case is null when its value is missing. Keywords and
      // security groups always use Add, and the deadline always uses FromNow, whatever the source.
      // Responsible needs a party number, so an organization number on its own is dropped. The
      // task guide script travels only inside the task guide part. Fields are listed as value
      // fields, then source-field fields, then expression fields, and are null when all three
      // lists are empty.
      if (this.CaseAction != UpdateAction.None)
        scriptActions.Add(new CaseDefinition
        {
          Title = this.CaseTitleActionValue,
          CaseRelation = this.CaseRelationActionValue == CaseRelationTypeEnum.None ? null : new CaseRelationDefinition { CaseRelation = this.CaseRelationActionValue },
          TaskGuide = this.CaseTaskGuideActionValue == null ? null : new CreatedCaseTaskGuideDefinition { Value = this.CaseTaskGuideActionValue, ExecuteScript = this.CaseTaskGuideScriptActionValue },
          Connection = this.CaseConnectionCaseFieldActionValue == null && this.CaseConnectionCreatedCaseFieldActionValue == null ? null : new CreatedCaseConnectionDefinition { CaseField = this.CaseConnectionCaseFieldActionValue, CreatedCaseField = this.CaseConnectionCreatedCaseFieldActionValue },
          Fields = this.CaseFieldsValueActionValues.Count + this.CaseFieldsSourceFieldNameActionValues.Count + this.CaseFieldsExprActionValues.Count <= 0 ? null : new FieldValuesDefinition 
          { 
            Fields = this.CaseFieldsValueActionValues.Select(f => new FieldValueDefinition { Name = FieldValueDefinition.ExtractName(f), Value = FieldValueDefinition.ExtractValue(f) }).
              Concat(this.CaseFieldsSourceFieldNameActionValues.Select(f => new FieldValueDefinition { Name = FieldValueDefinition.ExtractName(f), SourceFieldName = FieldValueDefinition.ExtractValue(f) })).
              Concat(this.CaseFieldsExprActionValues.Select(f => new FieldValueDefinition { Name = FieldValueDefinition.ExtractName(f), Expr = FieldValueDefinition.ExtractValue(f) })).
              ToList() 
          },
          JournalPlan = this.CaseJournalPlanActionValue == null ? null : new StringValueDefinition { Value = this.CaseJournalPlanActionValue },
          ActionCode = this.CaseActionCodeActionValue == null ? null : new StringValueDefinition { Value = this.CaseActionCodeActionValue },
          DisposalCode = this.CaseDisposalCodeActionValue == null ? null : new StringValueDefinition { Value = this.CaseDisposalCodeActionValue },
          Keywords = CaseKeywordsActionValues == null || CaseKeywordsActionValues.Count <= 0 ? null : new KeywordsDefinition { Action = UpdateAction.Add, Keywords = CaseKeywordsActionValues.Select(k => new KeywordDefinition { Value = k }).ToList() },
          Deadline = this.CaseDeadlineActionValue == null ? null : new DeadlineDefinition { UpdateType = UpdateTypeEnum.FromNow, Value = this.CaseDeadlineActionValue.Value }, 
          ResponsibleScriptAction = this.CaseResponsiblePartyNoActionValue == null ? null : new ResponsibleScriptAction { PartyNoEncoding = CaseResponsiblePartyNoActionValue, OrganizationNoEncoding = this.CaseResponsibleOrganizationNoActionValue },
          SecurityGroups = CaseSecurityGroupsActionValues == null || CaseSecurityGroupsActionValues.Count <= 0 ? null : new SecurityGroupsDefinition { Action = UpdateAction.Add, SecurityGroups = CaseSecurityGroupsActionValues.Select(sg => new SecurityGroupDefinition { Value = sg }).ToList() },
          CaseParties = CasePartiesActionValues == null || !CasePartiesActionValues.Any() ? null : new CasePartiesActionDefinition { PartyTypes = CasePartiesActionValues.Select(t => new CasePartiesActionCopyDefinition { PartyType = t }).ToList() }
        });

      // Empty when no part is enabled and neither a script nor a task guide script name is set.
      return scriptActions;
    }

    /// <summary>
    /// Any language other than Ruby, not only F2, takes the F2 path.
    /// </summary>
    public IEnumerable<IScriptImportDefinition> GenerateImportDefinitions()
    {
      if (this.Language == ScriptLanguageType.Ruby)
        return this.GenerateRubyImportDefinitions();
      else
        return this.GenerateF2ImportDefinitions();
    }

    /// <summary>
    /// A null ScriptImports gives null rather than an empty list. DataSource is wrapped only when a
    /// data source value exists.
    /// </summary>
    public List<ScriptImportDefinition> GenerateRubyImportDefinitions()
    {
      return this.ScriptImports?.Select(i => new ScriptImportDefinition { FieldName = i.FieldName, ScriptName = i.ScriptName, Mode = i.Mode, DataSource = i.DataSourceValue == null ? null : new DataSourceDefinition { Value = i.DataSourceValue } }).ToList();
    }

    /// <summary>
    /// The same data source value is placed in RecordType here; a null ScriptImports again gives
    /// null.
    /// </summary>
    public List<F2ScriptCaseImportDefinition> GenerateF2ImportDefinitions()
    {
      return this.ScriptImports?.Select(i => new F2ScriptCaseImportDefinition { FieldName = i.FieldName, ScriptName = i.ScriptName, Mode = i.Mode, RecordType = i.DataSourceValue }).ToList();
    }

    #endregion
  }
}
