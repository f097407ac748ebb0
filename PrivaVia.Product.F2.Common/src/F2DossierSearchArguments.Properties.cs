/*
 * Holds the criteria of a dossier search as settable properties, with three small classes for
 * person, unit and case worker criteria, and lets a search be copied and compared. Copy hands the
 * instance to the copy constructor. SameSearch serializes both instances with Json.NET and
 * compares the two texts, so what counts is exactly what the serializer writes: list order, null
 * against an empty list, string case and stamps such as LastUpdated. HasActiveFilter builds a
 * fresh instance on each call and runs that comparison against it.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.ApprovalProcess.Secretariat;
using PrivaVia.Product.F2.Common.ProgressCodes;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Product.F2.Common.SearchTemplates.Utility;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// The criteria of a dossier search. WhereExpression (F2DossierSearchArguments.Sql.cs) turns them
    /// into SQL and SetBindVariables binds their values as parameters.
    /// </summary>
    public partial class F2DossierSearchArguments
    {
        /// <summary>
        /// A person or unit criterion; "me" and "my unit" are replaced by the server with the
        /// current user's ids. The lowercase fields are the names XmlDataSerializer reads.
        /// </summary>
        public class PersonOrUnit
        {
            /// <summary>
            /// These are public fields, not hidden backing fields. DocId and IsUndefined below read
            /// and write these same two, so a value set under one name is seen under the other, and
            /// a reader of fields and a reader of properties get the same values.
            /// </summary>
            public int? docId;
            public bool undefined;

            public int? DocId { get => docId; set => docId = value; }
            public string Name { get; set; }
            public bool IsUndefined { get => undefined; set => undefined = value; }
            public bool IsMe { get; set; }
            public bool IsMyUnit { get; set; }
            public bool SelectedParties { get; set; }

            public PersonOrUnit() { }

            /// <summary>
            /// Copies all six values one by one. Each is a string, a bool or a nullable int, so
            /// after the copy, changing one object never changes the other. A null copyFrom throws
            /// NullReferenceException on the first read.
            /// </summary>
            public PersonOrUnit(PersonOrUnit copyFrom)
            {
                docId = copyFrom.docId;
                undefined = copyFrom.undefined;
                Name = copyFrom.Name;
                IsMe = copyFrom.IsMe;
                IsMyUnit = copyFrom.IsMyUnit;
                SelectedParties = copyFrom.SelectedParties;
            }

            /// <summary>
            /// Takes only the party's DocId and DisplayTitle; undefined, IsMe, IsMyUnit and
            /// SelectedParties keep their default false. For a party with DocId 42 and title "Unit
            /// A", the result has DocId 42, Name "Unit A" and all four flags false.
            /// </summary>
            public PersonOrUnit(EsdhParty party)
            {
                docId = party.DocId;
                Name = party.DisplayTitle;
            }
        }

        /// <summary>
        /// A responsible unit criterion, or the current user's unit.
        /// </summary>
        public class ResponsibleUnitOrMyUnit
        {
            /// <summary>
            /// Same shape as PersonOrUnit, but the field behind DocId is named responsibleUnitId,
            /// so code that reads this class by field name sees responsibleUnitId, not docId.
            /// </summary>
            public int? responsibleUnitId;
            public bool undefined;

            public int? DocId { get => responsibleUnitId; set => responsibleUnitId = value; }
            public string Name { get; set; }
            public bool IsUndefined { get => undefined; set => undefined = value; }
            public bool IsMyUnit { get; set; }
            public bool SelectedParties { get; set; }

            public ResponsibleUnitOrMyUnit() { }

            /// <summary>
            /// Copies all five values; unlike PersonOrUnit there is no IsMe to copy and no
            /// constructor from EsdhParty.
            /// </summary>
            public ResponsibleUnitOrMyUnit(ResponsibleUnitOrMyUnit copyFrom)
            {
                responsibleUnitId = copyFrom.responsibleUnitId;
                undefined = copyFrom.undefined;
                Name = copyFrom.Name;
                IsMyUnit = copyFrom.IsMyUnit;
                SelectedParties = copyFrom.SelectedParties;
            }
        }

        /// <summary>
        /// A case worker criterion, or the current user.
        /// </summary>
        public class CaseWorkerOrMe
        {
            /// <summary>
            /// Has only auto-properties: no public fields and no copy constructor, unlike the two
            /// classes above, so copying one means setting DocId, Name and IsMe by hand.
            /// </summary>
            public int? DocId { get; set; }
            public string Name { get; set; }
            public bool IsMe { get; set; }
        }

        public bool UtilizeReadAccessToAllDossiers { get; set; }
        public int? OrgId { get; set; }
        public string AllFields { get; set; }
        public string AllFieldsDocumentNumber { get; set; }
        public string PreSelect { get; set; }
        public string Content { get; set; }
        public string Title { get; set; }
        public NamedOrRegularDate DeadLineFrom { get; set; }
        public NamedOrRegularDate DeadLineTo { get; set; }
        /// <summary>
        /// DeadlineType, like the other enum criteria without a question mark, has no null state.
        /// If never assigned, it holds the enum's zero value, and that value is what SameSearch
        /// compares.
        /// </summary>
        public DeadlineTypes DeadlineType { get; set; }
        public NamedOrRegularDate LetterDateFrom { get; set; }
        public NamedOrRegularDate LetterDateTo { get; set; }
        public StatusTypesSearch Status { get; set; }
        public BaseDocumentTypesSearch StatusTypeSearch { get; set; }
        public BaseDocumentTypesSearch ClosedDateTypeSearch { get; set; }
        public NamedOrRegularDate ClosedDateFrom { get; set; }
        public NamedOrRegularDate ClosedDateTo { get; set; }
        public YesNoDontCareType Sent { get; set; }

        /// <summary>
        /// Backed by the _responsibles field rather than an auto-property, so the class's own code
        /// using the field and callers using the property share one list reference; assigning null
        /// here leaves the field null.
        /// </summary>
        public List<PersonOrUnit> Responsibles
        {
            get => _responsibles;
            set => _responsibles = value;
        }

        public YesNoDontCareType ResponsibleSeen { get; set; }

        /// <summary>
        /// Backed by _responsibleUnits, in the same way as Responsibles.
        /// </summary>
        public List<ResponsibleUnitOrMyUnit> ResponsibleUnits
        {
            get => _responsibleUnits;
            set => _responsibleUnits = value;
        }

        public DocumentTypesSearch DocumentType { get; set; }
        public YesNoDontCareType Read { get; set; }
        public AccessTypesSearch AccessType { get; set; }
        public List<PersonOrUnit> From { get; set; }
        public List<string> FromEmails { get; set; }
        public List<PersonOrUnit> To { get; set; }
        public List<string> ToEmails { get; set; }
        public string CaseNumber { get; set; }
        public YesNoDontCareType QualityStamped { get; set; }
        /// <summary>
        /// Nullable, so no document number (null) stays apart from a number of 0, both here and in
        /// the compared JSON.
        /// </summary>
        public long? DocumentNumber { get; set; }
        public ProgressCode DossierNumber { get; set; }
        public YesNoDontCareType Archived { get; set; }
        public PersonOrUnit Receiver { get; set; }
        public YesNoAllSomeType ReceiverSeen { get; set; }
        public StandardSearch StandardSearch { get; set; }
        public int? Flag { get; set; }
        public FlagLocations FlagLocation { get; set; }
        public List<int> Flags { get; set; }
        public bool HasEndorsement { get; set; }
        public bool HasChat { get; set; }
        public string EndorsementText { get; set; }
        public string ChatText { get; set; }
        public PersonOrUnit ChatParticipant { get; set; }
        public string ChatTitle { get; set; }
        public List<PersonOrUnit> ChatEntryParticipants { get; set; }
        public bool HasNote { get; set; }
        public string NoteText { get; set; }
        public PersonOrUnit NoteParticipant { get; set; }
        public string NoteTitle { get; set; }
        public List<PersonOrUnit> NoteEntryParticipants { get; set; }
        public bool HasApprovalProcess { get; set; }
        public NamedOrRegularDate ApprovalProcessFinishedDateFrom { get; set; }
        public NamedOrRegularDate ApprovalProcessFinishedDateTo { get; set; }
        public NamedOrRegularDate ApprovalProcessDeadLineFrom { get; set; }
        public NamedOrRegularDate ApprovalProcessDeadLineTo { get; set; }
        public NamedOrRegularDate ApprovalProcessStepDeadLineFrom { get; set; }
        public NamedOrRegularDate ApprovalProcessStepDeadLineTo { get; set; }
        public NamedOrRegularDate ApprovalProcessStartDateFrom { get; set; }
        public NamedOrRegularDate ApprovalProcessStartDateTo { get; set; }
        public YesNoDontCareType ApprovalProcessUrgent { get; set; }
        public YesNoDontCareType ApprovalProcessStarted { get; set; }
        public YesNoDontCareType ApprovalProcessFinished { get; set; }
        public YesNoDontCareType ApprovalProcessCancelled { get; set; }
        public int? ApprovalProcessType { get; set; }
        public ApprovalStateType ApprovalState { get; set; }
        public DateTime? ApprovalProcessSearchFromDate { get; set; }
        public int? ApprovalProcessSearchStaffId { get; set; }
        public int? ApprovalProcessInfoRecipientDocId { get; set; }
        public bool IsApprovalProcessInfoRecipient { get; set; }
        public bool IsApprovalChatOriented { get; set; }
        /// <summary>
        /// A nullable bool has three states, and null, false and true each serialize differently,
        /// so SameSearch treats a search with false here as different from one left null. The same
        /// holds for the bool? criteria further down.
        /// </summary>
        public bool? ShowInactive { get; set; }
        public bool IncludeListProperties { get; set; }
        public NamedOrRegularDate RemindDateFrom { get; set; }
        public NamedOrRegularDate RemindDateTo { get; set; }
        public NamedOrRegularDate ReceivedDateFrom { get; set; }
        public NamedOrRegularDate ReceivedDateTo { get; set; }
        public BaseDocumentTypesSearch CreatedSearchType { get; set; }
        public BaseDocumentTypesSearch CreatedBySearchType { get; set; }
        public NamedOrRegularDate CreatedDate { get; set; }
        public NamedOrRegularDate CreatedDateTo { get; set; }

        /// <summary>
        /// Backed by _createdBy like Responsibles, but its items are CaseWorkerOrMe, which has no
        /// unit, undefined or selected-parties flag.
        /// </summary>
        public List<CaseWorkerOrMe> CreatedBy
        {
            get => _createdBy;
            set => _createdBy = value;
        }

        public bool RelatedDocuments { get; set; }
        public string PreviousCaseNumber { get; set; }
        public EnumTypeItem AccessRestriction { get; set; }
        public List<PersonOrUnit> SupplementaryUnits { get; set; }
        public List<PersonOrUnit> SupplementaryCaseWorkers { get; set; }
        public List<PersonOrUnit> CcReceivers { get; set; }
        public List<PersonOrUnit> BccReceivers { get; set; }
        public string CprNumber { get; set; }
        public string ExternalCaseId { get; set; }
        public SearchArgumentJunctionOperator KeywordsJunctionOperator { get; set; }
        public List<int> KeywordIds { get; set; }
        /// <summary>
        /// Despite its name this is a SearchArgumentJunctionOperator, the same type as
        /// KeywordsJunctionOperator, not a bool, so it holds a junction operator value.
        /// </summary>
        public SearchArgumentJunctionOperator InvolvedPartiesLogicAnd { get; set; }
        /// <summary>
        /// With AllInvolvedParties and SelectedProcessSteps, one of only three auto-property lists
        /// here that have an initializer (an empty list). Since SameSearch compares JSON text, an
        /// empty list writes [] and a null one writes null, so a search whose InvolvedParties was
        /// set to null differs from one whose list is still empty.
        /// </summary>
        public List<PersonOrUnit> InvolvedParties { get; set; } = new List<PersonOrUnit>();
        public List<PersonOrUnit> AllInvolvedParties { get; set; } = new List<PersonOrUnit>();
        public bool? IsRequisition { get; set; }
        public bool? IsRequisitionPerformed { get; set; }
        public bool? IsRequisitionCompleted { get; set; }
        public NamedOrRegularDate RequisitionFromDeadLine { get; set; }
        public NamedOrRegularDate RequisitionToDeadLine { get; set; }
        public NamedOrRegularDate RequisitionFromInternalDeadline { get; set; }
        public NamedOrRegularDate RequisitionToInternalDeadline { get; set; }
        public PersonOrUnit RequisitionCreatedByUnit { get; set; }
        public PersonOrUnit RequisitionReceiver { get; set; }
        public PersonOrUnit RequisitionPerformer { get; set; }
        public string RequisitionTypeKey { get; set; }
        public PersonOrUnit RequisitionCreator { get; set; }
        public PersonOrUnit RequisitionExecutor { get; set; }
        public PersonOrUnit RequisitionReturnTo { get; set; }
        public string RequisitionText { get; set; }
        /// <summary>
        /// Nullable enum, so no status (null) is kept apart from the enum's zero value.
        /// </summary>
        public RequisitionStatusTypes? RequisitionStatus { get; set; }
        public string RequisitionNumber { get; set; }
        public long? ActiveNodeId { get; set; }
        public SearchTypes SearchType { get; set; }
        public long? FolderNodeId { get; set; }
        /// <summary>
        /// Values here are serialized like any criterion, so two searches alike in every criterion
        /// but different in LastUpdated or LinkCreated are not the same search for SameSearch.
        /// </summary>
        public DateTime? LastUpdated { get; set; }
        public DateTime? LinkCreated { get; set; }
        public long? BucketId { get; set; }
        public string TaskGuideKey { get; set; }
        public List<EnumTypeItem> SelectedProcessSteps { get; set; } = new List<EnumTypeItem>();
        public List<int> AdvancedCaseKeywordIds { get; set; }
        public List<int> ActionCodeIds { get; set; }
        public List<int> DisposalCodeIds { get; set; }
        public ProgressCode ProgressCode { get; set; }
        public long? CaseFolderId { get; set; }
        public bool? Bool01 { get; set; }
        public bool? Bool02 { get; set; }
        public bool? Bool03 { get; set; }
        public bool? Bool04 { get; set; }
        public bool? Bool05 { get; set; }
        public string Text01 { get; set; }
        public string Text02 { get; set; }
        public string Text03 { get; set; }
        public string Text04 { get; set; }
        public string Text05 { get; set; }
        public string Text06 { get; set; }
        public string Text07 { get; set; }
        public string Text08 { get; set; }
        public string Text09 { get; set; }
        public string Text10 { get; set; }
        public bool? CaseBool01 { get; set; }
        public bool? CaseBool02 { get; set; }
        public bool? CaseBool03 { get; set; }
        public bool? CaseBool04 { get; set; }
        public bool? CaseBool05 { get; set; }
        public string CaseText01 { get; set; }
        public string CaseText02 { get; set; }
        public string CaseText03 { get; set; }
        public string CaseText04 { get; set; }
        public string CaseText05 { get; set; }
        public string CaseText06 { get; set; }
        public string CaseText07 { get; set; }
        public string CaseText08 { get; set; }
        public string CaseText09 { get; set; }
        public string CaseText10 { get; set; }
        public List<ExtensionDataSearchableElementConstituent> ExtensionDataConstituent { get; set; }
        public List<long> DossierNodeIds { get; set; }
        public long? ListId { get; set; }
        public string ListTitle { get; set; }
        /// <summary>
        /// A nested object; SameSearch compares whatever Json.NET writes for it, so its own
        /// serialized values count as well, and null differs from an empty instance.
        /// </summary>
        public SearchTemplateSearchArgs SearchTemplateSearchArgs { get; set; }
        public string DossierFilterTitle { get; set; }
        public string DossierFilterResponsible { get; set; }
        public string DossierFilterTo { get; set; }
        public string DossierFilterFrom { get; set; }
        public long? DossierFilterDocumentNumber { get; set; }
        public string DossierFilterCreatedBy { get; set; }
        public DateTime? DossierFilterCreatedDateFrom { get; set; }
        public DateTime? DossierFilterCreatedDateTo { get; set; }
        public bool? DossierFilterArchived { get; set; }
        public int? DossierFilterFlagId { get; set; }
        public bool? DossierFilterIsUnread { get; set; }
        public bool? DossierFilterHasChatsNotes { get; set; }
        public bool? DossierFilterHasDocuments { get; set; }
        public string DossierFilterAllFields { get; set; }
        public string DossierFilterCase { get; set; }
        public long? SecretariatDocId { get; set; }
        public SecretariatSearchEnum SecretariatSearchType { get; set; }
        public SecretariatActorTypeSearchEnum SecretariatActorType { get; set; }
        public string ExchangeEntryId { get; set; }
        public bool SearchOnlyMyArchive { get; set; }

        /// <summary>
        /// Returns the interface type, but the object built here is always an
        /// F2DossierSearchArguments, so it passes the type test in SameSearch.
        /// </summary>
        public ISearchArguments Copy() => new F2DossierSearchArguments(this);

        /// <summary>
        /// Two searches are the same when every criterion has the same value.
        /// </summary>
        public bool SameSearch(ISearchArguments sa) =>
            sa is F2DossierSearchArguments other && JsonConvert.SerializeObject(this) == JsonConvert.SerializeObject(other);

        /// <summary>
        /// A search filters when any criterion differs from those of a new, empty search.
        /// </summary>
        public bool HasActiveFilter() => !SameSearch(new F2DossierSearchArguments());
    }
}
