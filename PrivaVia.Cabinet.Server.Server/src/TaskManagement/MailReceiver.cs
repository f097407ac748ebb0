/*
 * Holds one mail recipient of a task guide item and resolves it into a PartyReference. The
 * constructor accepts one of four parsed definition types, which fixes Type and which columns are
 * filled. RegisterExternals attaches the owning item so that RegisterForeignKeys can copy its Id.
 * GetPartyReference dispatches on Type: Register and CaseInfo resolve against the supplied field
 * values, Email uses its stored address, and CaseParty reads the case party task's list data and
 * the party registry. A case that cannot be resolved yields null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Castle;
using PrivaVia.Utility;
using PrivaVia.Cabinet.Server.Server.Instance;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    [Relation("TaskGuideMailReceiver")]
    public class MailReceiver
    {
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Used for Required when the definition does not mark Required as specified.
        /// </summary>
        private const bool DefaultRequired = false;

        /// <summary>
        /// Values 1 and 4 have no branch in any switch here, so those receivers give no party
        /// reference, a null raw title and an UNKNOWN ToString.
        /// </summary>
        public enum MailReceiverType
        {
            Register = 0,
            OBSOLETE1 = 1,
            Email = 2,
            CaseInfo = 3,
            OBSOLETE2 = 4,
            CaseParty = 5,
        }

        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }

        public long? TaskGuideTaskItem_Id { get; protected set; }

        public MailReceiverType Type { get; protected set; }

        public string PartyNo { get; protected set; }

        public string OrganizationNo { get; protected set; }

        public string Name { get; protected set; }

        public string Email { get; protected set; }

        public string CPR { get; protected set; }

        public string CVRP { get; protected set; }

        public string CasePartyItemKey { get; protected set; }

        public bool Required { get; protected set; }

        [Mapping(Field.Ignored)]
        public TaskGuideItem Parent { get; protected set; }

        /// <summary>
        /// True only for CaseInfo, whose Email, CPR, CVRP and Name hold field keys rather than
        /// values.
        /// </summary>
        [Mapping(Field.Ignored)]
        public bool NeedsFields => Type == MailReceiverType.CaseInfo;

        #region Constructors

        public MailReceiver() {}

        public MailReceiver(object receiver)
        {
            // A null or unrecognized receiver leaves every property at its default, so Type is
            // Register (0) and PartyNo is null.
            if (receiver == null) return;

            if (receiver is MailRegisterReceiverDefinition reg)
            {
                // The encoded forms are stored unchanged and are merged with field values only in
                // GetRegisterPartyReference.
                PartyNo = reg.GetEncodedPartyNo();
                OrganizationNo = reg.GetEncodedOrganizationNo();
                Type = MailReceiverType.Register;
            }
            else if (receiver is MailEmailReceiverDefinition e)
            {
                Email = e.Email;
                Name = e.Name;
                Type = MailReceiverType.Email;
            }
            else if (receiver is MailCaseInfoReceiverDefinition ci)
            {
                // For this type these properties store keys into the fields dictionary, and
                // GetCaseInfoPartyReference looks them up there.
                Email = ci.Email;
                CPR = ci.CPR;
                CVRP = ci.CVRP;
                Name = ci.Name;
                Required = ci.RequiredSpecified ? ci.Required : DefaultRequired;
                Type = MailReceiverType.CaseInfo;
            }
            else if (receiver is MailCasePartyReceiverDefinition cp)
            {
                Required = cp.RequiredSpecified ? cp.Required : DefaultRequired;
                CasePartyItemKey = cp.CasePartyItemKey;
                Type = MailReceiverType.CaseParty;
            }
        }

        #endregion

        #region Externals

        public void RegisterExternals(TaskGuideItem parent)
        {
            Parent = parent;
        }

        #endregion

        #region ForeignKeys
        public void RegisterForeignKeys()
        {
            // RegisterExternals must have set Parent first; otherwise this dereferences null.
            TaskGuideTaskItem_Id = Parent.Id;
        }
        #endregion

        #region Logic
        /// <summary>
        /// Only Register and CaseInfo use fields, only CaseParty uses extensionRowId and
        /// taskGuideInstance, and Email uses none of them.
        /// </summary>
        public PartyReference GetPartyReference(IReadOnlyDictionary<string, object> fields, Guid? extensionRowId,
            TaskGuideInstance taskGuideInstance)
        {
            PartyReference partyReference = null;

            switch (Type)
            {
                case MailReceiverType.Register:
                    partyReference = GetRegisterPartyReference(fields);
                    break;

                case MailReceiverType.Email:
                    partyReference = GetEmailPartyReference();
                    break;

                case MailReceiverType.CaseInfo:
                    partyReference = GetCaseInfoPartyReference(fields);
                    break;

                case MailReceiverType.CaseParty:
                    partyReference = GetCasePartyReference(extensionRowId, taskGuideInstance);
                    break;
            }

            return partyReference;
        }

        #region RegisterReceiver

        /// <summary>
        ///  This<br/>
        ///  <RegisterReceiver PartyNo="FieldList.DynamicListData.Field('Example 1', PartyNo) " OrganizationNo="1"></RegisterReceiver><br/>
        ///  is equivalent to this<br />
        ///  <RegisterReceiver PartyNo="Example1.PartyNo" OrganizationNo="Example1.OrganizationNo"></RegisterReceiver><br />
        ///  and
        ///  <RegisterReceiver PartyNo="FieldList.DynamicListData.PartyNo('Example 1') " OrganizationNo="1"></RegisterReceiver><br/>
        ///  <br />
        ///  If you use the #numbers# syntax, then you can and must append a @ as a suffix on either PartyNo or OrganizationNo
        ///  like this: "#YourField@#"
        /// </summary>
        private PartyReference GetRegisterPartyReference(IReadOnlyDictionary<string, object> fields)
        {
            PartyReference partyReference = null;

            var mergedValue = FieldRefUtility.GetMergedValue(PartyNo, fields);

            int? partyNumber = default;

            // NumberStyles.None accepts digits only: "123" parses, but " 123", "-5" or "1,000"
            // fail and leave partyNumber null.
            if(int.TryParse(mergedValue, NumberStyles.None, CultureInfo.InvariantCulture, out int outPartyNumber))
                partyNumber = outPartyNumber;

            // The warning is skipped when no PartyNo is configured; either way, an unparsed party
            // number yields a null reference.
            if (!partyNumber.HasValue && PartyNo != null)
            {
                Logger.Warn($"Could not resolve RegisterReceiver in Matter task: {FieldRefUtility.FieldRefInfo(PartyNo, mergedValue, nameof(PartyNo))}. Party number should be an integer.");
            }

            if (partyNumber.HasValue)
            {
                var organizationMergedValue = FieldRefUtility.GetMergedValue(OrganizationNo, fields);

                int? organizationNumber = default;

                if(int.TryParse(organizationMergedValue, NumberStyles.None, CultureInfo.InvariantCulture, out int outOrganizationNumber))
                    organizationNumber = outOrganizationNumber;

                // An empty organization value gives a null organization number without a warning.
                // A non-numeric value is logged, and the reference is still built with a null
                // organization.
                if (!organizationNumber.HasValue && !string.IsNullOrEmpty(organizationMergedValue))
                {
                    Logger.Warn($"Could not resolve RegisterReceiver in Matter task: {FieldRefUtility.FieldRefInfo(OrganizationNo, organizationMergedValue, nameof(OrganizationNo))}. Organization number should be a number");
                }

                partyReference = PartyReference.FromPartyNumber(partyNumber.Value, organizationNumber, PartyReference.PartyReferenceKind.WithOrganization);
            }

            return partyReference;
        }

        #endregion

        #region EmailReceiver

        private PartyReference GetEmailPartyReference()
        {
            PartyReference partyReference = null;

            // Here Email and Name are literal values, not field keys; without an Email no
            // reference is made.
            if (Email != null)
                partyReference = Name != null ? PartyReference.FromNameEMail(Name, Email) : PartyReference.FromEMail(Email);

            return partyReference;
        }

        #endregion

        #region CaseInfoReceiver

        private PartyReference GetCaseInfoPartyReference(IReadOnlyDictionary<string, object> fields)
        {
            PartyReference partyReference = null;

            // A configured key that is absent from fields gives null, just as an unconfigured one
            // does.
            var email = Email != null && fields.ContainsKey(Email) ? FieldRefUtility.DisplayValue(fields[Email]) : null;
            var cpr = CPR != null && fields.ContainsKey(CPR) ? FieldRefUtility.DisplayValue(fields[CPR]) : null;
            var cvr = CVRP != null && fields.ContainsKey(CVRP) ? FieldRefUtility.DisplayValue(fields[CVRP]) : null;
            var name = Name != null && fields.ContainsKey(Name) ? FieldRefUtility.DisplayValue(fields[Name]) : null;

            // CPR takes precedence: with a CPR value, the reference is built from CPR and CVR and
            // any email is ignored, while a CVR without a CPR yields nothing. Example: a blank CPR
            // with both email and name present gives FromNameEMail.
            if (!string.IsNullOrWhiteSpace(cpr))
                partyReference = PartyReference.FromCVRCPR(cpr, cvr);
            else if (!string.IsNullOrWhiteSpace(email))
            {
                if (!string.IsNullOrWhiteSpace(name))
                    partyReference = PartyReference.FromNameEMail(name, email);
                else
                    partyReference = PartyReference.FromEMail(email);
            }

            return partyReference;
        }

        #endregion
        #region CasePartyReceiver

        private PartyReference GetCasePartyReference(Guid? extensionRowId, TaskGuideInstance taskGuideInstance)
        {
            // The current user is resolved from the container on every call and passed to the
            // party registry lookup.
            var esdhUserInfo = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            PartyReference partyReference = null;

            if (CasePartyItemKey != null)
            {
                // The item key must name a CasePartyTask in this guide; any other task type, or no
                // task, yields null.
                var taskHandler = new TaskHandler(TaskTypeMetaManager.AllEntityTypes);
                var task = taskHandler.GetTaskForTaskGuide(taskGuideInstance.TaskGuideId, CasePartyItemKey, typeof(CasePartyTask));
                if (task is CasePartyTask casePartyTask)
                {
                    // The row id is matched only when the case party task has a data source;
                    // otherwise the list data entry with a null ExtensionRowId is wanted.
                    var casePartyExtensionRowId = casePartyTask.HasDataSource ? extensionRowId : null;

                    var candidate = new TaskDynamicListDataHandler().Get<CasePartyDynamicListData>(
                        taskGuideInstance.Id, CasePartyItemKey);

                    // If several entries share the row id, the first one is used.
                    var dynamicListData = candidate.FirstOrDefault(cpdld =>
                        cpdld.ExtensionRowId == casePartyExtensionRowId);

                    if (dynamicListData?.CasePartyDocId != null)
                    {
                        int? partyNumber = dynamicListData.CasePartyDocId.Value;
                        int? docSearchId = null;

                        // CasePartyDocId is looked up as a party number with no doc search id; a
                        // party missing from the registry yields null.
                        var party = EsdhPartyHandler.GetPartyFromPartyRegistry(partyNumber.Value, docSearchId,
                            esdhUserInfo);
                        if (party != null)
                        {
                            // The registry party's DocSearchId replaces the stored number as the
                            // reference's party number, and the reference is built with no doc
                            // search id and kind OnlyPerson.
                            partyNumber = party.DocSearchId.Value;
                            docSearchId = null;

                            partyReference =
                                PartyReference.FromPartyNumber(partyNumber.Value, docSearchId, PartyReference.PartyReferenceKind.OnlyPerson);
                        }
                    }
                }
            }

            return partyReference;
        }

        #endregion
        #endregion

        #region RawDisplayTitle

        /// <summary>
        /// Shows the configured templates and keys, not resolved values; the obsolete types return
        /// null.
        /// </summary>
        public string RawDisplayTitle()
        {
            string title = null;

            switch (Type)
            {
                case MailReceiverType.Register:
                    title = $"RegisterReceiver(PartyNo={PartyNo}, OrganizationNo={OrganizationNo})";
                    break;

                case MailReceiverType.Email:
                    title = $"EmailReceiver(Email={Email}, Name={Name})";
                    break;

                case MailReceiverType.CaseInfo:
                    title = $"CaseInfoReceiver(Email={Email}, CPR={CPR}, CVRP={CVRP}, Name={Name}, Required={Required})";
                    break;

                case MailReceiverType.CaseParty:
                    title = $"CasePartyReceiver(CasePartyItemKey={CasePartyItemKey}, Required={Required})";
                    break;
            }

            return title;
        }

        #endregion

        public override string ToString()
        {
            // CaseParty and the obsolete types fall to the default branch, and the CaseInfo text
            // leaves out CVRP and Required.
            switch (Type)
            {
                case MailReceiverType.Register:
                    return $"MailReceiver(Type=Register, PartyNo={PartyNo}, OrganizationNo={OrganizationNo})";

                case MailReceiverType.Email:
                    return $"MailReceiver(Type=Email, Email={Email}, Name={Name})";

                case MailReceiverType.CaseInfo:
                    return $"MailReceiver(Type=CaseInfo, CPR={CPR}, Email={Email}, Name={Name})";

                default:
                    return "MailReceiver(Type=UNKNOWN)";
            }

        }
        protected static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(MailReceiver));
    }
}
