/*
 * Holds the settings shared by task-guide items that assign or create dossiers: button texts and
 * validations, the send channel, and the digital mail options. PopulateDTO copies these settings
 * into a DossierTaskBaseDTO for the client. LoadDynamicData fills AssignedDossiers for one
 * task-guide instance. Derived tasks use the protected helpers to resolve the sender and
 * responsible parties, to check that required mail receivers can be resolved, and to merge case
 * data, dossier data and task field values into dossier content.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using log4net;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.Templates;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.OpenXml;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using System.Security;
using PrivaVia.Product.F2.Common.OutputManager;
using PrivaVia.F2.Messages;
using System.Threading.Tasks;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Utility;
using Antlr.Runtime;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.Dossiers;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.Instance;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    /// <summary>
    /// Abstract base whose own columns the Relation attribute maps to TaskGuideDossierTaskBaseItem,
    /// joined to the base task row through TaskGuideTaskItem_Id.
    /// </summary>
    [Relation("TaskGuideDossierTaskBaseItem", BaseTypeRelationColumn = "TaskGuideTaskItem_Id")]
    public abstract class DossierTaskBase : Task
    {
        /// <summary>
        /// This is translation key for "AssignButtonText"
        /// </summary>
        public string AssignButtonText { get; protected set; }

        /// <summary>
        /// Assign as "Recipient/Recipient cc/BCC" for any of a dossiers' parties.
        /// </summary>
        public AssignAsEnum? AssignButtonAssignAs { get; set; }

        /// <summary>
        /// This is translation key for "AssignedDossierHeaderText"
        /// </summary>
        public string AssignedDossiersHeaderText { get; protected set; }

        /// <summary>
        /// This is translation key for "RemoveAssignedButtonText"
        /// </summary>
        public string RemoveAssignedButtonText { get; protected set; }

        /// <summary>
        /// This is translation key for "ExecuteOneButtonText"
        /// </summary>
        public string ExecuteOneButtonText { get; protected set; }

        /// <summary>
        /// Specifies which type to send the document via, default None
        /// </summary>
        public SendViaType SendVia { get; protected set; }

        /// <summary>
        /// Skrivelype av type Pdf, Tilbakemelding, Brev, NotatUtgaaende, Eøettersendelse
        /// </summary>
        public PostalType? PostalType { get; protected set; }

        /// <summary>
        /// Digital type, Sikker digital post, Digital post, E-mail, Automatisk
        /// </summary>
        public ChannelSelectionType? Channel { get; protected set; }

        /// <summary>
        /// This is a property with the DigitalMailV3MailType const value from the xml data
        /// </summary>
        public string DigitalMailV3MailTypeValue { get; protected set; }

        /// <summary>
        /// DigitalMailV3 can be reply to
        /// </summary>
        public string DigitalMailV3IsReplyable { get; protected set; }

        /// <summary>
        /// DigitalMailV3 can send as mail
        /// </summary>
        public string DigitalMailV3SendAsMandatory { get; protected set; }

        /// <summary>
        /// DigitalMailV3 evaluated mail type
        /// </summary>
        public DigitalMailV3MailTypeEvaluationType? DigitalMailV3MailTypeEvaluationType { get; protected set; }

        /// <summary>
        /// Skip setting a sender.
        /// </summary>
        public bool NoSender { get; protected set; }

        /// <summary>
        /// These lists are excluded from mapping and must be assigned before PopulateDTO, which
        /// projects each entry with CreateDTO.
        /// </summary>
        [Mapping(Field.Ignored)]
        public List<StateValidation> AssignButtonValidations { get; protected set; }

        [Mapping(Field.Ignored)]
        public List<StateValidation> RemoveAssignedButtonValidations { get; protected set; }

        [Mapping(Field.Ignored)]
        public List<StateValidation> ExecuteOneButtonValidations { get; protected set; }

        /// <summary>
        /// Excluded from mapping and filled per instance by LoadDynamicData; the argument
        /// constructor starts it as an empty list.
        /// </summary>
        [Mapping(Field.Ignored)]
        public List<AssignedDossierDTO> AssignedDossiers { get; protected set; }

        /// <summary>
        /// CanExecute walks this list to find required receivers that cannot be resolved.
        /// </summary>
        [Mapping(Field.Ignored)]
        public List<MailReceiver> Receivers { get; protected set; }

        /// <summary>
        /// Non-null only when SendVia is DigitalMailV3 and the evaluation type is Text, so it and
        /// DigitalMailV3MailTypeExpr are never both set.
        /// </summary>
        [Mapping(Field.Ignored)]
        public DigitalMailV3MailTypeEnum? DigitalMailV3MailTypeConst
        {
            get
            {
                if (SendVia != SendViaType.DigitalMailV3 || DigitalMailV3MailTypeEvaluationType != PrivaVia.Cabinet.Server.Server.TaskManagement.Utility.DigitalMailV3MailTypeEvaluationType.Text)
                    return null;
                // The stored value is parsed as the integer of the enum, so "2" yields
                // (DigitalMailV3MailTypeEnum)2 without checking that such a member exists.
                if (DigitalMailV3MailTypeValue != null && int.TryParse(DigitalMailV3MailTypeValue, out int value))
                    return (DigitalMailV3MailTypeEnum)value;
                // A null or non-numeric value, such as "abc", falls back to Ordinary instead of
                // null.
                return DigitalMailV3MailTypeEnum.Ordinary;
            }
        }

        /// <summary>
        /// Expression counterpart of DigitalMailV3MailTypeConst: it returns the raw stored string
        /// for later evaluation, and null unless the evaluation type is Expression.
        /// </summary>
        [Mapping(Field.Ignored)]
        public String DigitalMailV3MailTypeExpr
        {
            get
            {
                if (SendVia != SendViaType.DigitalMailV3 || DigitalMailV3MailTypeEvaluationType != PrivaVia.Cabinet.Server.Server.TaskManagement.Utility.DigitalMailV3MailTypeEvaluationType.Expression)
                    return null;
                return DigitalMailV3MailTypeValue;
            }
        }


        /// <summary>
        /// Leaves every property at its default, so AssignedDossiers stays null until
        /// LoadDynamicData assigns it.
        /// </summary>
        public DossierTaskBase()
        {
        }

        /// <summary>
        /// NoSender and Receivers are not touched here. AssignedDossiers gets an empty list so that
        /// PopulateDTO has something to pass on before any load.
        /// </summary>
        public DossierTaskBase(TaskConstructorArgs args) : base(args)
        {
            AssignButtonText = null;
            AssignButtonAssignAs = null;
            AssignedDossiersHeaderText = null;
            AssignButtonValidations = null;
            RemoveAssignedButtonText = null;
            RemoveAssignedButtonValidations = null;
            ExecuteOneButtonText = null;
            ExecuteOneButtonValidations = null;
            AssignedDossiers = new List<AssignedDossierDTO>();
            PostalType = null;
            Channel = null;
            DigitalMailV3MailTypeValue = null;
            DigitalMailV3MailTypeEvaluationType = null;
            DigitalMailV3IsReplyable = null;
            DigitalMailV3SendAsMandatory = null;
            SendVia = SendViaType.None;
        }

        public override void PopulateDTO(TaskGuideItemDTO item, PopulateTaskGuideItemDTOArgs args)
        {
            // The base fills the common fields first. The cast below then throws
            // InvalidCastException unless the caller passed a DossierTaskBaseDTO.
            base.PopulateDTO(item, args);

            var dossierTaskBase = (DossierTaskBaseDTO)item;
            // The stored texts are translation keys, resolved here for the language in args.
            dossierTaskBase.AssignButtonText = LocalizeForPopulateDTO(AssignButtonText, args);
            dossierTaskBase.AssignButtonAssignAs = AssignButtonAssignAs;
            dossierTaskBase.AssignButtonValidations = AssignButtonValidations.Select(v => v.CreateDTO()).ToList();
            dossierTaskBase.RemoveAssignedButtonText = LocalizeForPopulateDTO(RemoveAssignedButtonText, args);
            dossierTaskBase.RemoveAssignedButtonValidations = RemoveAssignedButtonValidations.Select(v => v.CreateDTO()).ToList();
            dossierTaskBase.ExecuteOneButtonText = LocalizeForPopulateDTO(ExecuteOneButtonText, args);
            dossierTaskBase.ExecuteOneButtonValidations = ExecuteOneButtonValidations.Select(v => v.CreateDTO()).ToList();
            dossierTaskBase.AssignedDossiersHeaderText = LocalizeForPopulateDTO(AssignedDossiersHeaderText, args);
            // The same list object is handed over, not a copy, so later changes to either side are
            // visible in both.
            dossierTaskBase.AssignedDossiers = AssignedDossiers;
            dossierTaskBase.SendVia = SendVia;
            // A missing postal type is filled from the OutputManager app settings only when
            // SendVia is OutputManager. For example, a null PostalType with SendVia OutputManager
            // sends DefaultPostalType.Value, while any other SendVia leaves it null.
            dossierTaskBase.PostalType = PostalType ?? (SendVia == SendViaType.OutputManager ? (PrivaVia.Product.F2.Common.OutputManager.PostalType?)global::OutputManager.Server.OutputManagerAppSettings.DefaultPostalType.Value : null);
            // Same fallback as the postal type, using DefaultChannel.
            dossierTaskBase.Channel = Channel ?? (SendVia == SendViaType.OutputManager ? (PrivaVia.Product.F2.Common.OutputManager.ChannelSelectionType?)global::OutputManager.Server.OutputManagerAppSettings.DefaultChannel.Value : null);
            dossierTaskBase.DigitalMailV3MailTypeConst = DigitalMailV3MailTypeConst;
            dossierTaskBase.DigitalMailV3MailTypeExpr = DigitalMailV3MailTypeExpr;
            dossierTaskBase.DigitalMailV3IsReplyable = DigitalMailV3IsReplyable;
            dossierTaskBase.DigitalMailV3SendAsMandatory = DigitalMailV3SendAsMandatory;
        }

        protected override void SaveDynamicData(TaskGuideInstance taskGuideInstance)
        {
            base.SaveDynamicData(taskGuideInstance);
        }

        protected override void LoadDynamicData(LoadDynamicDataArgs args)
        {
            base.LoadDynamicData(args);

            if (args.AssignedDossiers != null)
            {
                // Dossiers preloaded by the caller are used as they are, which skips the service
                // query.
                AssignedDossiers = args.AssignedDossiers;
            }
            else
            {
                var assignedDossierService = new AssignedDossierService();
                // Otherwise they are looked up by the task-guide instance id together with this
                // item's key.
                AssignedDossiers = assignedDossierService.GetAssignedDossiers(args.TaskGuideInstance.Id, ItemKey);
            }
        }

        /// <summary>
        /// Converts the sender information to the EsdhParty it corresponds to, i.e. if the sender is to be set to a specific organization
        /// based on the party number, this method will do the conversion from party no to party. In addition this method deals with issues
        /// such as what to set as sender if no sender is defined in the FieldList for a given task, and that ESDH requires that a party is returned.
        /// In this case it will find the default sender to be, and if that does not exist either it will give a warning saying sender could not be defined.
        /// </summary>
        protected EsdhParty ConvertSenderToEsdhParty(IReadOnlyDictionary<string, object> fields, long caseNodeId, List<string> warnings, string createdDossierSenderPartyNo, string createdDossierSenderOrganizationNo, bool noSender)
        {
            // The parties named in the fields or the configured numbers are tried first, and a
            // failure message is supplied for that step.
            var esdhFrom = ConvertPartyNumbersToEsdhParty(fields, warnings, createdDossierSenderPartyNo, createdDossierSenderOrganizationNo, true, _("Failed to set sender."));
            // The fallback runs only when nothing was resolved and noSender is false. With
            // noSender set, a null sender is returned without any warning.
            if (esdhFrom == null && !noSender)
            {
                var f2UserSettings = ObjectContainer.Instance.Resolve<IF2UserSettingsHandler>().GetSettingsForUser(0, null);
                // The DefaultSender user setting chooses the fallback.
                switch (f2UserSettings.DefaultSender)
                {
                    case DefaultSenderEnum.CurrentUnit:
                        // CurrentUnit uses the current user's organization from the party
                        // registry. Any other setting falls through to the current user's own
                        // party.
                        esdhFrom = EsdhPartyHandler.GetPartyFromPartyRegistry(CurrentUserInformation.CurrentOrganizationId, CurrentUserInfo);
                        break;
                    default:
                        esdhFrom = Party.PartyReference.FromUserInfo(CurrentUserInfo).GetEsdhParty();
                        break;
                }
                // Both steps failed: the warning goes to the log and to the caller's warnings
                // list, and null is still returned.
                if (esdhFrom == null)
                {
                    Logger.Warn("Task guide error: Matter task sender could not be uniquely determined. Skipping setting sender.");
                    warnings.Add(_("Sender could not be identified. Skipped setting Sender."));
                }
            }

            return esdhFrom;
        }

        /// <summary>
        /// Method for adding Responsible party constraint information to EsdhParty info.
        /// </summary>
        protected EsdhParty ConvertResponsibleToEsdhParty(IReadOnlyDictionary<string, object> fields, long caseNodeId, List<string> warnings, string partyNo, string organizationNo)
        {
            // Unlike the sender, the responsible party has no default fallback, so a failed
            // conversion returns null as it is.
            var esdhResponsible = ConvertPartyNumbersToEsdhParty(fields, warnings, partyNo, organizationNo, true, _("Failed to set responsible."));
            return esdhResponsible;
        }

        /// <summary>
        /// Only required receivers of type CaseInfo or CaseParty are checked, and the first one
        /// that resolves to null fails with a message specific to its type. Optional receivers and
        /// receivers of any other type never block, and an empty list gives Success.
        /// </summary>
        protected CanResult CanExecute(IReadOnlyDictionary<string, object> fields, Guid? extensionRowId, TaskGuideInstance taskGuideInstance)
        {
            foreach (var r in Receivers)
            {
                if (r.Type == MailReceiver.MailReceiverType.CaseInfo && r.Required)
                {
                    var receiver = r.GetPartyReference(fields, extensionRowId, taskGuideInstance);
                    if (receiver == null)
                        return CanResult.Failure(_("Email address of receiver must be defined in the case information before the mail can be created."));
                }
                if (r.Type == MailReceiver.MailReceiverType.CaseParty && r.Required)
                {
                    var receiver = r.GetPartyReference(fields, extensionRowId, taskGuideInstance);
                    if (receiver == null)
                        return CanResult.Failure(_("A party must be selected in the related task, before the mail can be created."));
                }
            }

            return CanResult.Success;
        }

        protected Hashtable ExtractCaseMergeData(F2Case f2Case, InfoFieldsDefinition infoFields, VarCalculationEnvironment calculationEnvironment)
        {
            // The case's fields are taken from the given info fields and calculation environment.
            var infoFieldValues = new CaseMergeDataExtractor().ExtractCaseMergeDataNew(
                f2Case: f2Case,
                preloadedInfoFields: infoFields,
                existingCalculationEnvironment: calculationEnvironment);
            // The returned table is meant as the caseMergeData argument of
            // MergeAndUpdateDossierContent.
            return infoFieldValues;
        }

        protected void MergeAndUpdateDossierContent(long dossierNodeId, string content, IReadOnlyDictionary<string, object> fields, Hashtable caseMergeData, F2DossierHandler dossierHandler)
        {
            // The dossier's own merge data leaves out case data, because the caller supplies that
            // separately in caseMergeData.
            var dossier = dossierHandler.Read(dossierNodeId, true);
            var dossierInfoFieldValues = new DossierMergeDataExtractor().ExtractMergeData(
                dossier: dossier,
                includeCaseMergeData: false);
            // Case data is combined with the dossier data first.
            dossierInfoFieldValues = dossierInfoFieldValues.Merge(caseMergeData);
            // Task field values are added last and only fill keys that are still missing.
            dossierInfoFieldValues = Merge(dossierInfoFieldValues, fields);
            // The handler receives the fully merged table together with the content to merge into
            // the dossier.
            dossierHandler.MergeAndUpdateDossierContent(dossier, content, dossierInfoFieldValues);
        }

        /// <summary>
        /// Builds a new table and leaves both inputs unchanged. On duplicate keys the first table
        /// wins, so {A:1} merged with {A:2, B:3} gives {A:1, B:3}.
        /// </summary>
        private Hashtable Merge(Hashtable firstTable, IReadOnlyDictionary<string, object> secondTable)
        {
            Hashtable mergedHashtable = new Hashtable();

            foreach (DictionaryEntry kv in firstTable)
                mergedHashtable.Add(kv.Key, kv.Value);

            foreach (KeyValuePair<string, object> kv in secondTable)
            {
                // This check avoids the ArgumentException that Hashtable.Add throws on an existing
                // key. Keys compare with the default case-sensitive equality, so "a" and "A" are
                // both kept.
                if (!mergedHashtable.Contains(kv.Key))
                {
                    mergedHashtable.Add(kv.Key, kv.Value);
                }
            }
            return mergedHashtable;
        }
    }
}
