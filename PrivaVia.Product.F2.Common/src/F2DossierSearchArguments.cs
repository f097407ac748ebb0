/*
 * Holds the criteria for a dossier and case search as one mutable object: text and date filters,
 * tri-state and enum choices, id and person lists, and per-criterion BaseDocumentTypesSearch
 * values that choose whether a criterion applies to dossiers, cases or both. The parameterless
 * constructor builds the start state on top of the field initializers, with list criteria empty
 * and choice criteria at DontCare. The copy constructor builds a second search from an existing
 * one by assigning each property in turn. It does not chain to the parameterless constructor, so
 * anything it skips keeps only its initializer value or whatever base construction gives it.
 * Several person and unit lists are rebuilt with newly constructed elements, most other lists are
 * re-created holding the same elements, and the search template arguments go through their own
 * Copy().
 */
using PrivaVia.F2;
using PrivaVia.F2.UIRules.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using PrivaVia.Utility;
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common.ApprovalProcess.Versions;
using PrivaVia.Product.F2.Common.SearchTemplates.Utility;

namespace PrivaVia.Product.F2.Common
{
    public partial class F2DossierSearchArguments : NodeSearchArguments, ISearchArguments, ISearchTemplateArgs
    {
        /// <summary>
        /// Each criterion comes with a BaseDocumentTypesSearch value that selects whether it
        /// applies to dossiers, cases or both.
        /// </summary>
        public BaseDocumentTypesSearch ResponsibleTypeSearch { get; set; } = BaseDocumentTypesSearch.DossiersAndCases;

        private List<PersonOrUnit> _responsibles = new List<PersonOrUnit>();

        /// <summary>
        /// Unlike most of the type-search properties, this one defaults to dossiers only.
        /// </summary>
        public BaseDocumentTypesSearch ResponsibleUnitsSearchType { get; set; } = BaseDocumentTypesSearch.Dossiers;
        private List<ResponsibleUnitOrMyUnit> _responsibleUnits = new List<ResponsibleUnitOrMyUnit>();
        /// <summary>
        /// The note text, note title and note entry-participant criteria each carry their own
        /// scope, so one can target cases while another targets dossiers.
        /// </summary>
        public BaseDocumentTypesSearch NoteTextTypeSearch { get; set; } = BaseDocumentTypesSearch.DossiersAndCases;
        public BaseDocumentTypesSearch NoteTitleTypeSearch { get; set; } = BaseDocumentTypesSearch.DossiersAndCases;
        public BaseDocumentTypesSearch NoteEntryParticipantsTypeSearch { get; set; } = BaseDocumentTypesSearch.DossiersAndCases;
        /// <summary>
        /// The approval-process person lists start empty. The copy constructor gives each one a new
        /// list of the same PersonOrUnit entries, without passing them through the PersonOrUnit
        /// copy constructor the way Responsibles does.
        /// </summary>
        public List<PersonOrUnit> ApprovalProcessResponsible { get; set; } = new List<PersonOrUnit>();
        public List<PersonOrUnit> ApprovalProcessApprover { get; set; } = new List<PersonOrUnit>();
        public List<PersonOrUnit> ApprovalProcessInfoRecipients { get; set; } = new List<PersonOrUnit>();
        public List<PersonOrUnit> ApprovalProcessApproverCurrentStep { get; set; } = new List<PersonOrUnit>();
        public List<PersonOrUnit> ApprovalProcessApproverCurrentStepOrAfter { get; set; } = new List<PersonOrUnit>();
        public List<ApprovalVersionActionTypes> ApprovalProcessSearchVersionActionTypes {get;set;} = new List<ApprovalVersionActionTypes>();
        /// <summary>
        /// Like _responsibles and _responsibleUnits, this starts as an empty list; neither
        /// constructor in this file assigns these private fields by name, only the public
        /// properties CreatedBy, Responsibles and ResponsibleUnits.
        /// </summary>
        private List<CaseWorkerOrMe> _createdBy = new List<CaseWorkerOrMe>();
        /// <summary>
        /// The previous case number, supplementary units and case workers, CPR number and keyword
        /// scopes all start at DossiersAndCases, so a criterion set on them reaches both kinds of
        /// record until it is narrowed.
        /// </summary>
        public BaseDocumentTypesSearch PreviousCaseNumberTypeSearch { get; set; } = BaseDocumentTypesSearch.DossiersAndCases;
        public BaseDocumentTypesSearch SupplementaryUnitsTypeSearch { get; set; } = BaseDocumentTypesSearch.DossiersAndCases;
        public BaseDocumentTypesSearch SupplementaryCaseWorkersTypeSearch { get; set; } = BaseDocumentTypesSearch.DossiersAndCases;
        public BaseDocumentTypesSearch CprNumberTypeSearch { get; set; } = BaseDocumentTypesSearch.DossiersAndCases;
        public BaseDocumentTypesSearch KeyWordTypeSearch { get; set; } = BaseDocumentTypesSearch.DossiersAndCases;
        /// <summary>
        /// Title scope uses its own TitleTypesSearch type rather than BaseDocumentTypesSearch,
        /// though its default is also named DossiersAndCases.
        /// </summary>
        public TitleTypesSearch TitleTypeSearch { get; set; } = TitleTypesSearch.DossiersAndCases;
        public List<ResponsibleUnitOrMyUnit> RequisitionReceiverUnits
        {
            get;
            set;
        } = new List<ResponsibleUnitOrMyUnit>();

        public List<ResponsibleUnitOrMyUnit> RequisitionCreatorUnits
        {
            get;
            set;
        } = new List<ResponsibleUnitOrMyUnit>();

        public BaseDocumentTypesSearch InvolvedPartiesType {
            get;
            set;
        } =  BaseDocumentTypesSearch.DossiersAndCases;

        public BaseDocumentTypesSearch AllInvolvedPartiesType {
            get;
            set;
        } = BaseDocumentTypesSearch.DossiersAndCases;

        public BaseDocumentTypesSearch AccessRestrictionSearchType
        {
            get;
            set;
        } = BaseDocumentTypesSearch.DossiersAndCases;

        /// <summary>
        /// Defaults to dossiers only, like ResponsibleUnitsSearchType.
        /// </summary>
        public BaseDocumentTypesSearch DocumentAccessSearchType
        {
            get;set;
        } = BaseDocumentTypesSearch.Dossiers;

        /// <summary>
        /// Holds an EnumTypeItem id. It starts as EnumTypeItem.Empty.Id, which marks that no access
        /// type is selected.
        /// </summary>
        public int DocumentAccessType
        {
            get; set;
        } = EnumTypeItem.Empty.Id;

        /// <summary>
        /// Hidden from the debugger so that inspecting an instance does not show these cache
        /// fields. Neither constructor sets them, so they start as null in every new instance,
        /// copies included.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool? _cachedFirstFlag = null;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool? _cachedSecondFlag = null;
        /// <summary>
        /// Result order defaults to descending, and the copy constructor leaves it at that default.
        /// </summary>
        public ListSortDirection SortOrder { get; set; } = ListSortDirection.Descending;

        /// <summary>
        /// A new search starts with no restrictions: the tri-state and enum criteria are DontCare,
        /// and the list criteria are empty rather than null, so callers can enumerate or add to
        /// them without null checks.
        /// </summary>
        public F2DossierSearchArguments() : base()
        {
            // Status, created date and created-by searches default to dossiers only. Most other
            // type-search properties default to DossiersAndCases through their initializers.
            StatusTypeSearch = BaseDocumentTypesSearch.Dossiers;
            // PreSelect is cleared only here. The copy constructor neither copies nor clears it,
            // so a copy keeps whatever value construction gave it.
            PreSelect = null;
            // KeywordIds and DossierNodeIds start as empty lists rather than null. The copy
            // constructor uses ?.ToList() on both, so a source that has set one of them to null
            // passes null on to the copy.
            KeywordIds = new List<int>();
            CreatedSearchType = BaseDocumentTypesSearch.Dossiers;
            CreatedBySearchType = BaseDocumentTypesSearch.Dossiers;

            DossierNodeIds = new List<long>();
            Status = StatusTypesSearch.DontCare;
            DocumentType = DocumentTypesSearch.DontCare;
            Read = YesNoDontCareType.DontCare;
            AccessType = AccessTypesSearch.DontCare;
            // The PersonOrUnit lists and their e-mail string lists must stay non-null for the copy
            // constructor, which calls Select or the List<string> constructor on them with no null
            // check, and either call throws on null.
            From = new List<PersonOrUnit>();
            FromEmails = new List<string>();
            To = new List<PersonOrUnit>();
            ToEmails = new List<string>();
            // Set to empty lists here so a new search can be added to directly; copies instead get
            // the ?.ToList() result of the source list.
            AdvancedCaseKeywordIds = new List<int>();
            ActionCodeIds = new List<int>();
            DisposalCodeIds = new List<int>();
            ChatEntryParticipants = new List<PersonOrUnit>();
            NoteEntryParticipants = new List<PersonOrUnit>();
            ApprovalProcessUrgent = YesNoDontCareType.DontCare;
            ApprovalProcessStarted = YesNoDontCareType.DontCare;
            ApprovalProcessFinished = YesNoDontCareType.DontCare;
            ApprovalProcessCancelled = YesNoDontCareType.DontCare;
            // These lists already have field initializers, so assigning them again here only
            // replaces the empty lists with other empty lists.
            ApprovalProcessApprover = new List<PersonOrUnit>();
            ApprovalProcessInfoRecipients = new List<PersonOrUnit>();
            ApprovalProcessApproverCurrentStep = new List<PersonOrUnit>();
            ApprovalProcessApproverCurrentStepOrAfter = new List<PersonOrUnit>();
            ApprovalProcessSearchVersionActionTypes = new List<ApprovalVersionActionTypes>();

            // Both keyword matching and involved-parties matching start with OR, so any one
            // selected keyword or party is enough for a match until the operator is changed.
            KeywordsJunctionOperator = SearchArgumentJunctionOperator.OR();
            InvolvedPartiesLogicAnd = SearchArgumentJunctionOperator.OR();
        }

        /// <summary>
        /// Builds a new search from an existing one, property by property. Members not assigned
        /// here, such as SortOrder and the two cached flags, keep their field initializer values:
        /// Descending and null. A property added to this class or its base is not carried over
        /// until it is added here too.
        /// </summary>
        public F2DossierSearchArguments(F2DossierSearchArguments e)
        {
            // The source must not be null, because this first read dereferences e. This
            // constructor does not call the parameterless one, so the defaults set there
            // (dossier-only scopes, empty lists, OR junctions) reach the copy only when e still
            // holds them.
            UtilizeReadAccessToAllDossiers = e.UtilizeReadAccessToAllDossiers;
            OrgId = e.OrgId;
            // Node identity and bin state are copied as is, so the copy describes the same node
            // context as the source.
            NodeId = e.NodeId;
            Name = e.Name;
            NodeType = e.NodeType;
            ParentId = e.ParentId;
            Deleted = e.Deleted;
            Inherit = e.Inherit;
            InBin = e.InBin;
            BinnedBy = e.BinnedBy;
            BinnedDate = e.BinnedDate;
            // ParentIds gets a new list with the same ids. For a source holding [5, 7], adding 9
            // to the copy leaves the source at two entries. A null source list stays null.
            ParentIds = e.ParentIds?.ToList();
            AllFields = e.AllFields;
            Content = e.Content;
            Title = e.Title;
            DeadLineFrom = e.DeadLineFrom;
            DeadLineTo = e.DeadLineTo;
            DeadlineType = e.DeadlineType;
            LetterDateFrom = e.LetterDateFrom;
            LetterDateTo = e.LetterDateTo;
            Status = e.Status;
            StatusTypeSearch = e.StatusTypeSearch;
            ClosedDateTypeSearch = e.ClosedDateTypeSearch;
            ClosedDateFrom = e.ClosedDateFrom;
            ClosedDateTo = e.ClosedDateTo;
            Sent = e.Sent;
            ResponsibleTypeSearch = e.ResponsibleTypeSearch;
            // Responsibles, ResponsibleUnits, From, To, InvolvedParties, AllInvolvedParties, the
            // requisition unit lists and SelectedProcessSteps get new lists of new element
            // objects, so editing an element in the copy leaves the source untouched. FromEmails
            // and ToEmails get new lists of the same strings.
            Responsibles = new List<PersonOrUnit>(e.Responsibles.Select(pou => new PersonOrUnit(pou)));
            ResponsibleSeen = e.ResponsibleSeen;
            ResponsibleUnitsSearchType = e.ResponsibleUnitsSearchType;
            ResponsibleUnits = new List<ResponsibleUnitOrMyUnit>(e.ResponsibleUnits.Select(pou => new ResponsibleUnitOrMyUnit(pou)));
            // DocumentType, Read and AccessType are copied as is, so a copy keeps any non-DontCare
            // choice the source made.
            DocumentType = e.DocumentType;
            Read = e.Read;
            AccessType = e.AccessType;
            From = new List<PersonOrUnit>(e.From.Select(pou => new PersonOrUnit(pou)));
            FromEmails = new List<string>(e.FromEmails);
            To = new List<PersonOrUnit>(e.To.Select(pou => new PersonOrUnit(pou)));
            ToEmails = new List<string>(e.ToEmails);
            CaseNumber = e.CaseNumber;
            QualityStamped = e.QualityStamped;
            DocumentNumber = e.DocumentNumber;
            DossierNumber = e.DossierNumber;
            Archived = e.Archived;
            Receiver = e.Receiver;
            ReceiverSeen = e.ReceiverSeen;
            StandardSearch = e.StandardSearch;
            Flag = e.Flag;
            FlagLocation = e.FlagLocation;
            // Flags keeps null as null and otherwise gets a new list; the single Flag and
            // FlagLocation values are copied directly.
            Flags = e.Flags?.ToList();
            HasEndorsement = e.HasEndorsement;
            HasChat = e.HasChat;
            EndorsementText = e.EndorsementText;
            ChatText = e.ChatText;
            ChatParticipant = e.ChatParticipant;
            ChatTitle = e.ChatTitle;
            // List properties such as ChatEntryParticipants, NoteEntryParticipants,
            // the ApprovalProcess person lists, ApprovalProcessSearchVersionActionTypes,
            // KeywordIds, AdvancedCaseKeywordIds, ActionCodeIds, DisposalCodeIds and
            // DossierNodeIds get new lists of the same elements. Adding to or clearing one of
            // them on the copy leaves the source search untouched.
            ChatEntryParticipants = e.ChatEntryParticipants?.ToList();
            HasNote = e.HasNote;
            NoteTextTypeSearch = e.NoteTextTypeSearch;
            NoteText = e.NoteText;
            NoteParticipant = e.NoteParticipant;
            NoteTitleTypeSearch = e.NoteTitleTypeSearch;
            NoteTitle = e.NoteTitle;
            NoteEntryParticipantsTypeSearch = e.NoteEntryParticipantsTypeSearch;
            NoteEntryParticipants = e.NoteEntryParticipants?.ToList();
            HasApprovalProcess = e.HasApprovalProcess;
            ApprovalProcessFinishedDateFrom = e.ApprovalProcessFinishedDateFrom;
            ApprovalProcessFinishedDateTo = e.ApprovalProcessFinishedDateTo;
            ApprovalProcessDeadLineFrom = e.ApprovalProcessDeadLineFrom;
            ApprovalProcessDeadLineTo = e.ApprovalProcessDeadLineTo;
            ApprovalProcessStepDeadLineFrom = e.ApprovalProcessStepDeadLineFrom;
            ApprovalProcessStepDeadLineTo = e.ApprovalProcessStepDeadLineTo;
            ApprovalProcessStartDateFrom = e.ApprovalProcessStartDateFrom;
            ApprovalProcessStartDateTo = e.ApprovalProcessStartDateTo;
            ApprovalProcessUrgent = e.ApprovalProcessUrgent;
            ApprovalProcessStarted = e.ApprovalProcessStarted;
            ApprovalProcessFinished = e.ApprovalProcessFinished;
            ApprovalProcessCancelled = e.ApprovalProcessCancelled;
            // Only the list object is new for the approval person lists. The entries are the same
            // PersonOrUnit values the source holds.
            ApprovalProcessResponsible = e.ApprovalProcessResponsible?.ToList();
            ApprovalProcessInfoRecipients = e.ApprovalProcessInfoRecipients?.ToList();
            ApprovalProcessApprover = e.ApprovalProcessApprover?.ToList();
            ApprovalProcessApproverCurrentStep = e.ApprovalProcessApproverCurrentStep?.ToList();
            ApprovalProcessApproverCurrentStepOrAfter = e.ApprovalProcessApproverCurrentStepOrAfter?.ToList();
            ApprovalProcessType = e.ApprovalProcessType;
            ApprovalState = e.ApprovalState;
            ApprovalProcessSearchFromDate = e.ApprovalProcessSearchFromDate;
            ApprovalProcessSearchVersionActionTypes = e.ApprovalProcessSearchVersionActionTypes?.ToList();
            ApprovalProcessSearchStaffId = e.ApprovalProcessSearchStaffId;
            ApprovalProcessInfoRecipientDocId = e.ApprovalProcessInfoRecipientDocId;
            IsApprovalProcessInfoRecipient = e.IsApprovalProcessInfoRecipient;
            IsApprovalChatOriented = e.IsApprovalChatOriented;
            ShowInactive = e.ShowInactive;
            IncludeListProperties = e.IncludeListProperties;
            RemindDateFrom = e.RemindDateFrom;
            RemindDateTo = e.RemindDateTo;
            ReceivedDateFrom = e.ReceivedDateFrom;
            ReceivedDateTo = e.ReceivedDateTo;
            CreatedSearchType = e.CreatedSearchType;
            CreatedBySearchType = e.CreatedBySearchType;
            CreatedDate = e.CreatedDate;
            CreatedDateTo = e.CreatedDateTo;
            // CreatedBy and RelatedDocuments are assigned directly with no new list made here, so
            // the copy receives whatever object the source property returns.
            CreatedBy = e.CreatedBy;
            RelatedDocuments = e.RelatedDocuments;
            PreviousCaseNumberTypeSearch = e.PreviousCaseNumberTypeSearch;
            PreviousCaseNumber = e.PreviousCaseNumber;
            AccessRestrictionSearchType = e.AccessRestrictionSearchType;
            AccessRestriction = e.AccessRestriction;
            SupplementaryUnitsTypeSearch = e.SupplementaryUnitsTypeSearch;
            SupplementaryUnits = e.SupplementaryUnits?.ToList();
            SupplementaryCaseWorkersTypeSearch = e.SupplementaryCaseWorkersTypeSearch;
            SupplementaryCaseWorkers = e.SupplementaryCaseWorkers?.ToList();
            CcReceivers = e.CcReceivers?.ToList();
            BccReceivers = e.BccReceivers?.ToList();
            CprNumberTypeSearch = e.CprNumberTypeSearch;
            CprNumber = e.CprNumber;
            ExternalCaseId = e.ExternalCaseId;
            // The junction operator is taken from the source, as is InvolvedPartiesLogicAnd below.
            // A copy therefore keeps the source's matching mode rather than the OR() value the
            // parameterless constructor sets.
            KeywordsJunctionOperator = e.KeywordsJunctionOperator;
            KeyWordTypeSearch = e.KeyWordTypeSearch;
            KeywordIds = e.KeywordIds?.ToList();
            TitleTypeSearch = e.TitleTypeSearch;
            InvolvedPartiesType = e.InvolvedPartiesType;
            InvolvedPartiesLogicAnd = e.InvolvedPartiesLogicAnd;
            // InvolvedParties and AllInvolvedParties are cloned element by element like
            // Responsibles, so both must be non-null in the source.
            InvolvedParties = new List<PersonOrUnit>(e.InvolvedParties.Select(pou => new PersonOrUnit(pou)));
            AllInvolvedPartiesType = e.AllInvolvedPartiesType;
            AllInvolvedParties = new List<PersonOrUnit>(e.AllInvolvedParties.Select(pou => new PersonOrUnit(pou)));
            IsRequisition = e.IsRequisition;
            IsRequisitionPerformed = e.IsRequisitionPerformed;
            IsRequisitionCompleted = e.IsRequisitionCompleted;
            RequisitionFromDeadLine = e.RequisitionFromDeadLine;
            RequisitionToDeadLine = e.RequisitionToDeadLine;
            RequisitionFromInternalDeadline = e.RequisitionFromInternalDeadline;
            RequisitionToInternalDeadline = e.RequisitionToInternalDeadline;
            RequisitionCreatedByUnit = e.RequisitionCreatedByUnit;
            RequisitionReceiver = e.RequisitionReceiver;
            RequisitionPerformer = e.RequisitionPerformer;
            RequisitionTypeKey = e.RequisitionTypeKey;
            RequisitionCreator = e.RequisitionCreator;
            RequisitionExecutor = e.RequisitionExecutor;
            RequisitionReturnTo = e.RequisitionReturnTo;
            RequisitionText = e.RequisitionText;
            RequisitionStatus = e.RequisitionStatus;
            RequisitionNumber = e.RequisitionNumber;
            // The requisition unit lists are rebuilt through the ResponsibleUnitOrMyUnit copy
            // constructor and must be non-null in the source. The single-value requisition fields
            // above are copied directly.
            RequisitionCreatorUnits = new List<ResponsibleUnitOrMyUnit>(e.RequisitionCreatorUnits.Select(rcu=> new ResponsibleUnitOrMyUnit(rcu)));
            RequisitionReceiverUnits = new List<ResponsibleUnitOrMyUnit>(e.RequisitionReceiverUnits.Select(rru=> new ResponsibleUnitOrMyUnit(rru)));
            ActiveNodeId = e.ActiveNodeId;
            SearchType = e.SearchType;
            AccessRestriction = e.AccessRestriction;
            FolderNodeId = e.FolderNodeId;
            LastUpdated = e.LastUpdated;
            LinkCreated = e.LinkCreated;
            BucketId = e.BucketId;
            TaskGuideKey = e.TaskGuideKey;
            // SelectedProcessSteps is cloned through the EnumTypeItem copy constructor, so a null
            // list in the source makes the copy throw.
            SelectedProcessSteps = new List<EnumTypeItem>(e.SelectedProcessSteps.Select(p => new EnumTypeItem(p)));
            AdvancedCaseKeywordIds = e.AdvancedCaseKeywordIds?.ToList();
            ActionCodeIds = e.ActionCodeIds?.ToList();
            DisposalCodeIds = e.DisposalCodeIds?.ToList();
            ProgressCode = e.ProgressCode;
            CaseFolderId = e.CaseFolderId;
            // The numbered Bool, Text, CaseBool and CaseText values are copied one by one. A new
            // numbered field survives a copy only when a matching line is added to this run.
            Bool01 = e.Bool01;
            Bool02 = e.Bool02;
            Bool03 = e.Bool03;
            Bool04 = e.Bool04;
            Bool05 = e.Bool05;
            Text01 = e.Text01;
            Text02 = e.Text02;
            Text03 = e.Text03;
            Text04 = e.Text04;
            Text05 = e.Text05;
            Text06 = e.Text06;
            Text07 = e.Text07;
            Text08 = e.Text08;
            Text09 = e.Text09;
            Text10 = e.Text10;
            CaseBool01 = e.CaseBool01;
            CaseBool02 = e.CaseBool02;
            CaseBool03 = e.CaseBool03;
            CaseBool04 = e.CaseBool04;
            CaseBool05 = e.CaseBool05;
            CaseText01 = e.CaseText01;
            CaseText02 = e.CaseText02;
            CaseText03 = e.CaseText03;
            CaseText04 = e.CaseText04;
            CaseText05 = e.CaseText05;
            CaseText06 = e.CaseText06;
            CaseText07 = e.CaseText07;
            CaseText08 = e.CaseText08;
            CaseText09 = e.CaseText09;
            CaseText10 = e.CaseText10;
            // ExtensionDataConstituent follows the ?.ToList() rule: null stays null, otherwise the
            // copy gets a new list of the same items.
            ExtensionDataConstituent = e.ExtensionDataConstituent?.ToList();

            // The @ prefix is the C# verbatim identifier marker, so @DossierNodeIds names the same
            // DossierNodeIds property set in the parameterless constructor.
            @DossierNodeIds = e.DossierNodeIds?.ToList();
            ListId = e.ListId;
            ListTitle = e.ListTitle;
            DocumentAccessSearchType = e.DocumentAccessSearchType;
            // Only the id is copied, so a source still at EnumTypeItem.Empty.Id gives a copy with
            // no access type selected.
            DocumentAccessType = e.DocumentAccessType;

            // When the source has no template arguments, the copy keeps whatever its own
            // initialisation set. Otherwise it gets its own Copy(), so template changes on the
            // copy stay separate from the source.
            if (e.SearchTemplateSearchArgs != null)
                SearchTemplateSearchArgs = e.SearchTemplateSearchArgs.Copy();

            // The DossierFilter values are copied one by one in the same way as the main criteria.
            DossierFilterTitle = e.DossierFilterTitle;
            DossierFilterResponsible = e.DossierFilterResponsible;
            DossierFilterTo = e.DossierFilterTo;
            DossierFilterFrom = e.DossierFilterFrom;
            DossierFilterDocumentNumber = e.DossierFilterDocumentNumber;
            DossierFilterCreatedBy = e.DossierFilterCreatedBy;
            DossierFilterCreatedDateFrom = e.DossierFilterCreatedDateFrom;
            DossierFilterCreatedDateTo = e.DossierFilterCreatedDateTo;
            DossierFilterArchived = e.DossierFilterArchived;
            DossierFilterFlagId = e.DossierFilterFlagId;
            DossierFilterIsUnread = e.DossierFilterIsUnread;
            DossierFilterHasChatsNotes = e.DossierFilterHasChatsNotes;
            DossierFilterHasDocuments = e.DossierFilterHasDocuments;
            DossierFilterAllFields = e.DossierFilterAllFields;
            DossierFilterCase = e.DossierFilterCase;

            // The Secretariat values, ExchangeEntryId and SearchOnlyMyArchive are the last members
            // carried over. Anything in the class that is not listed in this constructor falls
            // back to its initializer in the copy.
            SecretariatDocId = e.SecretariatDocId;
            SecretariatSearchType = e.SecretariatSearchType;
            SecretariatActorType = e.SecretariatActorType;
            ExchangeEntryId = e.ExchangeEntryId;
            SearchOnlyMyArchive = e.SearchOnlyMyArchive;
        }
    }
}
