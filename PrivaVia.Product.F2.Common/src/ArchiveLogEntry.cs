/*
 * Models one entry of an archive audit log and turns it into localized display text. An entry is
 * filled by the long constructor, which also looks up the untranslated operation text by enum
 * value, by copying another entry, or by setting properties directly. ToString switches on the
 * operation type to choose which stored fields to show. Before-and-after attribute changes go to
 * BuildChangeDescription, which uses reflection on the domain classes and dynamic-enum lookups to
 * decide how values are worded and whether they are translated. The static set of detail-bearing
 * operations is also exposed as a comma-joined list of codes, and GetIdentifier and AreEqual let
 * collection views track entries that share one log row id.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Data.SqlClient;
using PrivaVia.Parsing;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{
	/// <summary>
	/// Implementing ICollectionViewItemIdentifier lets views track entries through GetIdentifier
	/// and AreEqual. With [Serializable], every instance field is part of the serialized state
	/// unless it is marked NonSerialized, and that includes the localizer delegate field.
	/// </summary>
	[Serializable]
	public class ArchiveLogEntry : ICollectionViewItemIdentifier
	{
		/// <summary>
		/// Short alias for the localizer so the many display strings read as _("text") or _("format
		/// {0}", args).
		/// </summary>
		private LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

		/// <summary>
		/// Shared by all instances and, being protected, also reachable from derived classes.
		/// </summary>
		protected static readonly PrivaVia.Log.ILog Logger = PrivaVia.Log.LogManager.GetLogger(typeof(ArchiveLogEntry));
		/// <summary>
		/// Untranslated display text per operation, indexed by the integer value of
		/// ArchiveLogOperationTypes. Entry 0 is a placeholder so the indices line up; new
		/// operations must be appended here in the same position as their enum value.
		/// </summary>
		public static readonly string[] ArchiveLogOperationTypesToString = new string[]
		{
			"", // no op
			"Document Seen", // 1
			"Create Case", // 2 
			"Change Case Properties", // 3 
			"Create Dossier", // 4 
			"Change Dossier Properties", // 5 
			"Journalize Email", // 6
			"Journalize Draft", // 7 
			"De-Journalize", // 8
			"Create Case From Draft", // 9
			"Re-journalize", // 10 
			"Mail Deleted", // 11
			"Reply Mail", // 12
			"Dossier Sent", // 13
			"Attached To Outgoing Mail", // 14
            "Create Meeting", // 15
			"Change Meeting Properties", // 16
			"Close Meeting", // 17
			"Create Agenda", // 18
			"Create Minutes",  // 19
			"Add Party To Case",  // 20
			"Remove Party From Case",  // 21
			"Add Party To Dossier",  // 22
			"Remove Party From Dossier",  // 23
			"Document Moved", // 24
			"Document Copied", // 25
			"Mail Forwarded", // 26
			"New Mail Created", // 27
			"Document Deleted", // 28
			"Manual Pdf Uploaded", // 29
			"Delete Dossier", // 30
			"Create New Dossier Version", // 31
			"Send Dossier", // 32
			"Change Document Properties", // 33
			"Create New Document Version", // 34
			"Document Created", // 35
			"Create Endorsement", // 36			
			"Edit Endorsement", // 37
			"Delete Endorsement", // 38
			"Endorsement Seen", // 39
			"Create Message", // 40
			"Edit Message", // 41
			"Delete Message", // 42
			"Message Seen", // 43
			"Node Party Updated", // 44
			"Keyword Added", // 45
			"Keyword Removed", // 46
			"Keyword Updated", // 47
			"Archive Search", // 48
			"Dossier Seen", // 49
			"Dossier Status Changed", // 50
			"Dossier Archived Changed", // 51
			"Access group added", // 52
			"Access group removed", // 53
			"Create Requisition", // 54
			"Edit Requisition", // 55
			"Delete Requisition", // 56
			"Requisition Seen", // 57
			"Create Dossier from Mail", // 58
			"Extension Data Created", // 59
			"Extension Data Updated", // 60
			"Create Dossier from Folder", // 61
		    "Create Dossier from Scanner", // 62
		    "Resend Dossier", // 63
		    "Requisition deadline edited", // 64
		    "Create new requisition", // 65
		    "Edit new requisition", // 66
            "Delete new requisition", // 67
            "See new requisition", // 68
            "Requisition Deadline Changed", // 69
            "Requisition Sent", // 70
            "Requisition Distributed", // 71
            "Requisition Retracted", // 72 
            "Requisition Executed", // 73
            "Requisition Assessed", // 74 
            "Approval process created", // 75
            "Approval process design updated", // 76 
            "Approval process started", // 77 
            "Approval process approved", // 78 
            "Approval process returned", // 79 
            "Approval process resumed", // 80
            "Approval process retracted", // 81
            "Copy dossier to case", // 82 
            "Requisition answer created", // 83
            "External requisition received", // 84
            "Requisition received in external authority", // 85
            "Requisition synchronization received", // 86
            "Requisition answer from external received", // 87
            "Requisition answer sent",  // 88
            "Requisition info mail created", // 89
            "External requisition created", // 90
            "Requisition answer from external added", // 91
            "Approval process cancelled", // 92
            "Approval process uncancelled",  // 93
            "Approval process deleted",  // 94
            "Folder addet to case", // 95
            "Rename case folder", // 96
            "Delete case folder", // 97
            "Move case folder", // 98
            "QualityStamp created", // 99
            "QualityStamp description changed", // 100
            "QualityStamp deleted", // 101
              "Dossier Undeleted", // 102
              "Note created", // 103
              "Note deleted", // 104
            "Requisition receiver assessed", // 105
            "Requisition receiver changed", // 106
            "Requisition answer removed", // 107
            "Dossier associated as requisition answer", // 108
            "Approval process seen", // 109
            "Malware quarantined", // 110
            "Timeregistration created", // 111
            "Timeregistration edited", // 112
            "TimeRegistration deleted", // 113
            "Distributed requisition updated", // 114
            "Distributed requisition operation invalid", // 115
            "Distributed requisition operation failed", // 116
            "Distributed requisition received", // 117
            "Dossier read for unit", // 118
            "Dossier unread for unit", // 119
            "Added task guide to case", // 120
            "Deleted task guide from case", // 121
            "Changed task completion status", // 122
            "Created simple note", // 123
            "Updated simple note", // 124
            "Updated task guide field data", // 125
            "Updated task guide group active", // 126
            "Assigned dossier to task", // 127
            "Unassigned dossier from task", // 128
            "Created new form version", // 129
            "Deleted form version", // 130
            "Created task guide field data", // 131
            "Approval process overruled", // 132
            "Requisition internal deadline changed", // 133
			"Executed task", // 134
            "Executed task action", // 135
            "New PDF for public disclosure dossier item created", // 136
            "New public disclosure created", // 137
            "Dossier added to public disclosure", // 138
            "Dossier removed from public disclosure", // 139
            "Comment to public disclosure dossier added", // 140
            "Public disclosure dossier excluded", // 141
            "Public disclosure document excluded", // 142
            "Public disclosure requisition excluded", // 143
            "Public disclosure endorsement excluded", // 144
            "Public disclosure dossier included", // 145
            "Public disclosure document included", // 146
            "Public disclosure requisition included", // 147
            "Public disclosure endorsement included", // 148
            "Comment to public disclosure document added", // 149
            "Comment to public disclosure requisition added", // 150
            "Comment to public disclosure endorsement added", // 151
            "Public disclosure finalized", // 152
            "Public disclosure content settings saved", // 153
            "Public disclosure PDF created", // 154
            "PublicDisclosureCopied", // 155
            "PublicDisclosureImported", // 156
            "Dossier manually removed from outbook", // 157
            "Executed Ruby debug script", // 158
            "Case Seen", // 159
            "Extension record updated", // 160
            "Extension row added:", // 161
            "Extension row updated:", // 162
            "Extension row deleted:", // 163
            "Unit flag changed for dossier", // 164
            "Unit deadline changed for dossier", // 165
            "Task guide script started", // 166
            "Task guide script completed", // 167
            "Task guide script step error ignored", // 168
            "Task guide script failed", // 169
            "Extension list deleted:", // 170
            "Case import finished", // 171
            "Dossier import finished", // 172
            "Approval secretariat action", // 173
            "Requisition rejected",//174
            "Requisition execution comment saved",//175
            "Requisition executor set",//176
            "Forced cancelling editing document",//177
            "Forced cancelling editing dossier",//178
            "Recalled sent dossier", // 179
            "Extension record created", // 180
            "Extension record deleted", // 181
            "Task guide changed", // 182
            "Dossier added to unit inbox",//183
            "Dossier removed from unit inbox",//184
            "Dossier added to unit desktop",//185
            "Dossier removed from unit desktop", // 186
		};
		
		/// <summary>
		/// The integer values are fixed so stored entries keep their meaning; existing values must
		/// not be renumbered, and each must have a matching text at the same index of
		/// ArchiveLogOperationTypesToString.
		/// </summary>
		public enum ArchiveLogOperationTypes
		{
			/// <summary>
			/// No member is declared for 0. An entry made with the parameterless constructor
			/// therefore has OperationType 0 until it is set, and the long constructor given 0
			/// would pick the placeholder at index 0 of the text table.
			/// </summary>
			DocumentSeen = 1, 
			/// <summary>
			/// Its table text reads "Create Case", but ToString shows the fixed phrase "Case
			/// Created" for this value.
			/// </summary>
			CreateEsdhCase = 2,
			ChangeCaseProperties = 3,
			CreateDossier = 4,
			ChangeDossierProperties = 5,
			JournalizeEmail = 6,
			JournalizeDraft = 7,
			DeJournalizeDraft = 8,
			/// <summary>
			/// ToString has no case for this value, so it displays only its localized table text.
			/// </summary>
			CreateEsdhCaseFromDraft = 9,
			ReJournalize = 10,	
			DeleteMail = 11,
			ReplyMail = 12,
			/// <summary>
			/// Separate from SendDossier (32) and ResendDossier (63). None of these three has a
			/// ToString case, so each shows its own table text.
			/// </summary>
			SendDossiers = 13,
			AttachedToOutgoingMail = 14,
            CreateMeeting = 15,
			ChangeMeetingProperties = 16,
			CloseMeeting = 17,
			CreateAgenda = 18,
			CreateMinutes = 19,
			AddPartyToCase = 20,
			RemovePartyFromCase = 21,
			AddPartyToDossier = 22,
			RemovePartyFromDossier = 23,
			DocumentMoved = 24,
			DocumentCopied = 25,
			MailForwarded = 26,
			NewMailCreated = 27,
			DocumentDeleted = 28,
			ManualPdfUploaded = 29,
			/// <summary>
			/// Displayed with Title, which prefers the node title and falls back to the node name,
			/// rather than with DossierTitle.
			/// </summary>
			DeleteDossier = 30,
			CreateNewDossierVersion = 31,
			SendDossier = 32,
			ChangeDocumentProperties = 33,
			CreateNewDocumentVersion = 34,
			DocumentCreated = 35,
			CreateEndorsement = 36,
			EditEndorsement = 37,
			DeleteEndorsement = 38,
			EndorsementSeen = 39,
			CreateMessage = 40,
			EditMessage = 41,
			DeleteMessage = 42,
			MessageSeen = 43,
			NodePartyUpdated = 44,
			KeyWordAdded = 45,
			KeyWordRemoved = 46,
			KeyWordUpdated = 47,
			ArchiveSearch = 48,
			DossierSeen = 49,
			DossierStatusChanged = 50,
			DossierArchivedChanged = 51,
			AccessGroupAdded = 52,
			AccessGroupRemoved = 53,
			/// <summary>
			/// Has no ToString case, unlike CreateNewRequisition (65), so it shows its table text
			/// without the Description.
			/// </summary>
			CreateRequisition = 54,
			EditRequisition = 55,
			DeleteRequisition = 56,
			RequisitionSeen = 57,
			CreateDossierFromMail = 58,
			ExtensionDataCreated = 59,
			ExtensionDataUpdated = 60,
			/// <summary>
			/// Unlike the mail and scanner variants, ToString has no case for this value, so the
			/// dossier title is not appended.
			/// </summary>
			CreateDossierFromFolder = 61,
			CreateDossierFromScanner = 62,
			ResendDossier = 63,
			EditRequisitionDeadline = 64,
			CreateNewRequisition = 65,
			EditNewRequisition = 66,
			DeleteNewRequisition = 67,
			SeeNewRequisition = 68,
			/// <summary>
			/// Its display text says "deadline changed", which keeps it apart from
			/// EditRequisitionDeadline, whose text says "edited".
			/// </summary>
			ForcedChangeDeadlineRequisition = 69,
			RequisitionSent = 70,
			RequisitionDistributed = 71,
			RequisitionRetracted = 72,
			RequisitionExecuted = 73,
			RequisitionAssessed = 74,
			ApprovalProcessCreated = 75,
			ApprovalProcessDesignUpdated = 76,
			ApprovalProcessStarted = 77,
			ApprovalProcessApproved = 78,
			ApprovalProcessReturned = 79,
			ApprovalProcessResumed = 80,
			ApprovalProcessRetracted = 81,
			CreateDossierCopyToNewCase = 82,
			RequisitionAnswerCreated = 83,
			ExternalRequisitionReceived = 84,
			RequisitionReceivedInExternalAuthority = 85,
			RequisitionSynchronizationReceived = 86,
			RequisitionAnswerFromExternalReceived = 87,
			RequisitionAnswerSent = 88,
			RequisitionInfoMailCreated = 89,
			ExternalRequisitionCreated = 90,
			RequisitionAnswerFromExternalAdded = 91,
			ApprovalProcessCancelled = 92,
			ApprovalProcessUnCancelled = 93,
			ApprovalProcessDeleted = 94,
			AddFolderToCase = 95,
			RenameCaseFolder = 96,
			DeleteCaseFolder = 97,
			/// <summary>
			/// Used by its name as declared; ToString returns the stored Description for it
			/// unchanged and without localization.
			/// </summary>
			MovaCaseFolder = 98,
			CreatedQualityStamp = 99,
			ChangedQualityStampDescription = 100,
			DeletedQualityStamp = 101,
			DossierUndeleted = 102,
            NoteCreated = 103,
			NoteDeleted = 104,
			/// <summary>
			/// This value and ForcedChangedReceiverRequisition (106) both reach ToString's default
			/// branch and show only their table text.
			/// </summary>
			RequisitionReceiverAssessed = 105,
			ForcedChangedReceiverRequisition = 106,
			RequisitionAnswerRemoved = 107,
			DossierAssociatedAsRequisitionAnswer = 108,
			ApprovalProcessSeen = 109,
			MalwareQuarantined = 110,
			TimeRegistrationCreated = 111,
			TimeRegistrationEdited = 112,
			TimeRegistrationDeleted = 113,
			DistributedRequisitionUpdated = 114,
			DistributedRequisitionOperationInvalid = 115,
			DistributedRequisitionOperationFailed = 116,
			DistributedRequisitionReceived = 117,
			DossierReadForUnit = 118,
			DossierUnreadForUnit = 119,
            AddedTaskGuideToCase = 120,
            DeletedTaskGuideFromCase = 121,
            ChangedTaskCompletionStatus = 122,
            CreatedSimpleNote = 123,
            UpdatedSimpleNote = 124,
            UpdatedTaskGuideFieldData = 125,
            UpdatedTaskGuideGroupActive = 126,
            AssignedDossierToTask = 127,
            UnassignedDossierFromTask = 128,
            CreatedNewFormVersion = 129,
            DeletedFormVersion = 130,
            CreatedTaskGuideFieldData = 131,
            ApprovalProcessOverruled = 132,
            RequisitionInternalDeadlineChanged = 133,
			ExecutedTask = 134,
			ExecutedTaskAction = 135,
			NewPDFForPublicDisclosureDossierItemCreated = 136,
			NewPublicDisclosureCreated = 137,
			DossierAddedToPublicDisclosure = 138,
			DossierRemovedFromPublicDisclosure = 139,
			CommentToPublicDisclosureDossierAdded = 140,
			PublicDisclosureDossierExcluded = 141,
			PublicDisclosureDocumentExcluded = 142,
			PublicDisclosureRequisitionExcluded = 143,
			PublicDisclosureEndorsementExcluded = 144,
			PublicDisclosureDossierIncluded = 145,
			PublicDisclosureDocumentIncluded = 146,
			PublicDisclosureRequisitionIncluded = 147,
			PublicDisclosureEndorsementIncluded = 148,
			CommentToPublicDisclosureDocumentAdded = 149,
			CommentToPublicDisclosureRequisitionAdded = 150,
			CommentToPublicDisclosureEndorsementAdded = 151,
			PublicDisclosureFinalized = 152,
			PublicDisclosureContentSettingsSaved = 153,
			PublicDisclosurePDFCreated = 154,
			PublicDisclosureCopied = 155,
			PublicDisclosureImported = 156,
			/// <summary>
			/// ToString puts PartName in as the owner of the outbox.
			/// </summary>
			DossierManuallyRemovedFromOutbox = 157,
			ExecutedRubyDebugScript = 158,
			CaseSeen = 159,
			ExtensionRecordUpdated = 160,
			/// <summary>
			/// The table text for this value and for ExtensionRowUpdated and ExtensionRowDeleted
			/// ends with a colon, because ToString appends a space and the Description or the
			/// change sentence after it.
			/// </summary>
			ExtensionRowAdded = 161,
			ExtensionRowUpdated = 162,
			ExtensionRowDeleted = 163,
			DossierUnitFlagChanged = 164,
			DossierUnitDeadlineChanged = 165,
			TaskGuideScriptStarted = 166,
			TaskGuideScriptCompleted = 167,
			TaskGuideScriptStepErrorIgnored = 168,
			TaskGuideScriptFailed = 169,
			ExtensionListDeleted = 170,
			/// <summary>
			/// This value and DossierImportFinished have no ToString case and show only their table
			/// text.
			/// </summary>
			CaseImportFinished = 171,
			DossierImportFinished = 172,
			ApprovalSecretariatAction = 173,
			RequisitionRejected = 174,
			RequisitionExecutionCommentSaved = 175,
			RequisitionExecutorSet = 176,
			ForcedCancelDocumentEdit = 177,
			ForcedCancelDossierEdit = 178,
			/// <summary>
			/// ExtensionRecordCreated (180) and this value both fall to ToString's default branch.
			/// ExtensionRecordDeleted, by contrast, has its own case with a change description.
			/// </summary>
			RecalledSentDossier = 179,
			ExtensionRecordCreated = 180,
			ExtensionRecordDeleted = 181,
			TaskGuideChanged = 182,
            DossierAddedToUnitInbox = 183,
            DossierRemovedFromUnitInbox = 184,
            DossierAddedToUnitDesktop = 185,
            /// <summary>
            /// The highest value. A new operation takes the next integer, its text is appended to
            /// the table, and if it stores before-and-after details it also goes into
            /// OperationTypesWithLogDetails.
            /// </summary>
            DossierRemovedFromUnitDesktop = 186, 

		};

		/// <summary>
		/// Operations whose entries carry attribute before-and-after values in a details record,
		/// and so can appear more than once per log row.
		/// </summary>
		private static HashSet<ArchiveLogOperationTypes> OperationTypesWithLogDetails = new HashSet<ArchiveLogOperationTypes>()
		{
			ArchiveLogOperationTypes.ChangeCaseProperties, ArchiveLogOperationTypes.ChangeDossierProperties, ArchiveLogOperationTypes.ChangeDocumentProperties,
			ArchiveLogOperationTypes.NodePartyUpdated, ArchiveLogOperationTypes.ChangeMeetingProperties, ArchiveLogOperationTypes.ExtensionDataUpdated, ArchiveLogOperationTypes.ExtensionRecordUpdated, ArchiveLogOperationTypes.ExtensionRecordDeleted, ArchiveLogOperationTypes.ExtensionRowUpdated,
			ArchiveLogOperationTypes.DossierUnitDeadlineChanged, ArchiveLogOperationTypes.DossierUnitFlagChanged,
			ArchiveLogOperationTypes.ChangedTaskCompletionStatus, ArchiveLogOperationTypes.UpdatedTaskGuideGroupActive, ArchiveLogOperationTypes.CreatedTaskGuideFieldData,
			ArchiveLogOperationTypes.UpdatedTaskGuideFieldData,
			ArchiveLogOperationTypes.ReJournalize,
			ArchiveLogOperationTypes.DocumentCopied,
			ArchiveLogOperationTypes.DossierStatusChanged, ArchiveLogOperationTypes.CreatedSimpleNote, ArchiveLogOperationTypes.UpdatedSimpleNote,
			ArchiveLogOperationTypes.AssignedDossierToTask, ArchiveLogOperationTypes.UnassignedDossierFromTask,
            ArchiveLogOperationTypes.CreatedNewFormVersion, ArchiveLogOperationTypes.DeletedFormVersion, ArchiveLogOperationTypes.DossierArchivedChanged,
            ArchiveLogOperationTypes.ApprovalSecretariatAction
        };



		/// <summary>
		/// A comma-separated list of the integer codes above, e.g. "3,5,33,...", ready to drop into
		/// an SQL IN clause. It is built once at type load, so the set must be declared before this
		/// property.
		/// </summary>
		public static string OperationTypesWithLogDetailsString { get; private set; } = 
			string.Join(",", OperationTypesWithLogDetails.Select(e => ((int)e).ToString()));

		public long Id { get; set; }
		/// <summary>
		/// Part of the equality check in AreEqual together with both ids.
		/// </summary>
		public DateTime EventTime { get; set; }
		public string Username { get; set; }
		public string LogOnUserName { get; set; }
		public string ExternalActor { get; set; }
		/// <summary>
		/// Setting this property does not refresh OperationTypeText; only the long constructor
		/// derives it. Code that sets the two separately must keep them consistent, or ToString
		/// will show text for a different operation.
		/// </summary>
		public ArchiveLogOperationTypes OperationType { get; set; }
		/// <summary>
		/// Holds the untranslated table text. ToString passes it through the localizer at display
		/// time, so the stored value stays language-neutral.
		/// </summary>
		public string OperationTypeText { get; set; }
		public string DossierTitle { get; set; }
		public string NodeName { get; set; }
		public string NodeTitle { get; set; }
		public int? PartId { get; set; }
		public string PartName { get; set; }
		/// <summary>
		/// When this has a value, the party operations name the localized enum member; when it is
		/// null they fall back to the table text.
		/// </summary>
		public PartyType? PartType { get; set; }
		public string Description { get; set; }
		/// <summary>
		/// Compared case-insensitively in BuildChangeDescription against ESDHDOSSIER, F2DOSSIER,
		/// F2CASE, NODEPARTY and APPROVALSECRETARIAT. Any other value, or null, leads to the
		/// generic change sentence.
		/// </summary>
		public string ObjectType { get; set; }
		/// <summary>
		/// Used three ways: an empty value means the entry has no change data, the text is the
		/// property name looked up by reflection, and it is also the localized label in the
		/// sentence.
		/// </summary>
		public string AttributeName { get; set; }
		/// <summary>
		/// Stored as text. BuildChangeDescription may read it as an integer code, a boolean, an
		/// enum name or a date-like string depending on object type and attribute, and shows raw
		/// values when none applies.
		/// </summary>
		public string FromValue { get; set; }
		public string ToValue { get; set; }
		/// <summary>
		/// Only the ArchiveSearch branch of ToString reads this.
		/// </summary>
		public string SearchArguments { get; set; }
		/// <summary>
		/// Read only by the AssignedDossierToTask branch; FromValueAsNodeIdTitle is read only by
		/// UnassignedDossierFromTask.
		/// </summary>
		public string ToValueAsNodeIdTitle { get; set; }
		public string FromValueAsNodeIdTitle { get; set; }
		public long? NodeId { get; set; }
		/// <summary>
		/// Nullable, and AreEqual compares it with ==, so two entries of the same row that both
		/// have null here match on Id and EventTime alone.
		/// </summary>
		public long? ArchiveLogDetailsId { get; set; }

		/// <summary>
		/// Leaves every property at its default. OperationType is 0 and OperationTypeText is null
		/// until a caller sets them; nothing here fills the text from the table.
		/// </summary>
		public ArchiveLogEntry()
        {
        }

		/// <summary>
		/// Copies every field, including the cached OperationTypeText, so the copy renders exactly
		/// like the source without recomputing anything.
		/// </summary>
		public ArchiveLogEntry(ArchiveLogEntry copyFrom)
		{
			// A null copyFrom throws NullReferenceException here. Every member is a string, a
			// value type or a nullable value, so copying member by member leaves no mutable state
			// shared with the source.
			Id = copyFrom.Id;
			EventTime = copyFrom.EventTime;
			Username = copyFrom.Username;
			LogOnUserName = copyFrom.LogOnUserName;
			ExternalActor = copyFrom.ExternalActor;
			OperationType = copyFrom.OperationType;
			OperationTypeText = copyFrom.OperationTypeText;
			DossierTitle = copyFrom.DossierTitle;
			NodeName = copyFrom.NodeName;
			NodeTitle = copyFrom.NodeTitle;
			PartId = copyFrom.PartId;
			PartName = copyFrom.PartName;
			PartType = copyFrom.PartType;
			Description = copyFrom.Description;
			ObjectType = copyFrom.ObjectType;
			AttributeName = copyFrom.AttributeName;
			FromValue = copyFrom.FromValue;
			ToValue = copyFrom.ToValue;
			SearchArguments = copyFrom.SearchArguments;
			ToValueAsNodeIdTitle = copyFrom.ToValueAsNodeIdTitle;
			FromValueAsNodeIdTitle = copyFrom.FromValueAsNodeIdTitle;
			NodeId = copyFrom.NodeId;
			ArchiveLogDetailsId = copyFrom.ArchiveLogDetailsId;
		}

		/// <summary>
		/// OperationTypeText is derived from the operation type here rather than passed in; the two
		/// node-id title fields are left null and must be set afterwards.
		/// </summary>
		public ArchiveLogEntry(long id, DateTime eventTime, string username, string logOnUserName, string externalActor,
			ArchiveLogOperationTypes operationType, string dossierTitle,
			string nodeName, string nodeTitle, int? partId, string partName, PartyType? partType,
			string description, string objectType, string attributeName, string fromValue,
			string toValue, string searchArguments, long? nodeId, long? archiveLogDetailsId)
        {
			// Arguments are stored as given, without validation. A null string later shows as
			// blank where ToString concatenates it, or as "<empty>" where a helper substitutes
			// that text.
			Id = id;
			EventTime = eventTime;
			Username = username;
			LogOnUserName = logOnUserName;
			ExternalActor = externalActor;
			OperationType = operationType;
			// The enum value doubles as the array index, so the text table must have an entry at
			// every enum value; a value beyond the table throws IndexOutOfRangeException here.
			OperationTypeText = ArchiveLogOperationTypesToString[(int)operationType];
			DossierTitle = dossierTitle;
			NodeName = nodeName;
			NodeTitle = nodeTitle;
			PartId = partId;
			PartName = partName;
			PartType = partType;
			Description = description;
			ObjectType = objectType;
			AttributeName = attributeName;
			FromValue = fromValue;
			ToValue = toValue;
			SearchArguments = searchArguments;
			NodeId = nodeId;
			ArchiveLogDetailsId = archiveLogDetailsId;
        }

		/// <summary>
		/// Produces the translated, human-readable line for this entry. Each operation picks which
		/// fields to show; property-change operations defer to BuildChangeDescription, and any
		/// operation without its own case shows its localized operation text.
		/// </summary>
		public override string ToString()
		{
			// Each branch assigns this. Branches that return a raw field, such as RenameCaseFolder
			// or RequisitionAnswerRemoved, hand back null if that field is null.
			string returnString = null;
			
			// Only the operation type selects the branch here. ObjectType and AttributeName matter
			// only inside BuildChangeDescription.
			switch (OperationType)
			{
				case ArchiveLogOperationTypes.DocumentSeen:
					// Title prefers NodeTitle and falls back to NodeName. With NodeTitle empty and
					// NodeName "scan.pdf", this gives the localized "Document Seen" followed by "
					// (scan.pdf)".
					returnString = _(OperationTypeText) + " (" + Title + ")";
					break;
				case ArchiveLogOperationTypes.CreateEsdhCase:
					returnString = _("Case Created");
					break;
				// The whole text comes from BuildChangeDescription, so an entry with no
				// AttributeName renders as an empty string.
				case ArchiveLogOperationTypes.ChangeCaseProperties:
					returnString = BuildChangeDescription();
					break;
				// The three dossier-creation cases share one format. For a title "Offer", the
				// result is the localized operation text followed by " (Offer)".
				case ArchiveLogOperationTypes.CreateDossier:
					returnString = _(OperationTypeText) + " (" + DossierTitle + ")";
					break;
				case ArchiveLogOperationTypes.CreateDossierFromMail:
					returnString = _(OperationTypeText) + " (" + DossierTitle + ")";
					break;
				case ArchiveLogOperationTypes.CreateDossierFromScanner:
					returnString = _(OperationTypeText) + " (" + DossierTitle + ")";
					break;
				case ArchiveLogOperationTypes.ChangeDossierProperties:
					returnString = BuildChangeDescription();
					break;
				// The journalize and de-journalize cases use DossierTitle in brackets in the same
				// way as dossier creation.
				case ArchiveLogOperationTypes.JournalizeEmail:
					returnString = _(OperationTypeText) + " (" + DossierTitle + ")";
					break;
				case ArchiveLogOperationTypes.JournalizeDraft:
					returnString = _(OperationTypeText) + " (" + DossierTitle + ")";
					break;
				case ArchiveLogOperationTypes.DeJournalizeDraft:
					returnString = _(OperationTypeText) + " (" + DossierTitle + ")";
					break;
				// Joins the localized operation text and the change sentence with a space. With no
				// AttributeName, only the operation text and the space remain.
				case ArchiveLogOperationTypes.ReJournalize:
					returnString = _(OperationTypeText) + " " + BuildChangeDescription();
					break;
				// Uses Title, the node title or node name, rather than DossierTitle.
				case ArchiveLogOperationTypes.AttachedToOutgoingMail:
					returnString = _(OperationTypeText) + " (" + Title + ")";
					break;
				case ArchiveLogOperationTypes.ChangeMeetingProperties:
					returnString = BuildChangeDescription();
					break;
				case ArchiveLogOperationTypes.CreateAgenda:
					returnString = _(OperationTypeText) + " (" + DossierTitle + ")";
					break;
				case ArchiveLogOperationTypes.CreateMinutes:
					returnString = _(OperationTypeText) + " (" + DossierTitle + ")";
					break;
				case ArchiveLogOperationTypes.AddPartyToCase:
					// Party operations name the party type when one is known, otherwise they fall
					// back to the generic operation text with the party name in brackets.
					returnString = (PartType != null) ? _("Added {0} {1} to case", _(PartType.ToString()), PartName) : _(OperationTypeText) + " (" + PartName + ")";
					break;
				// Mirrors the add wording. When PartType has a value, its enum member name is
				// localized and placed before PartName.
				case ArchiveLogOperationTypes.RemovePartyFromCase:
					returnString = (PartType != null) ? _("Removed {0} {1} from case", _(PartType.ToString()), PartName) : _(OperationTypeText) + " (" + PartName + ")";
					break;
				case ArchiveLogOperationTypes.AddPartyToDossier:
					returnString = (PartType != null) ? _("Added {0} {1} to dossier", _(PartType.ToString()), PartName) : _(OperationTypeText) + " (" + PartName + ")";
					break;
				case ArchiveLogOperationTypes.RemovePartyFromDossier:
					returnString = (PartType != null) ? _("Removed {0} {1} from dossier", _(PartType.ToString()), PartName) : _(OperationTypeText) + " (" + PartName + ")";
					break;
				// FromValue and ToValue hold the old and new locations and are shown as stored.
				// They do not pass through BuildChangeDescription, so no "<empty>" substitution
				// happens.
				case ArchiveLogOperationTypes.DocumentMoved:
					returnString = _("Moved document '") + Title + "' " + _("from") + "'" + FromValue + "' " + _("to") + " '" + ToValue + "'";
					break;
				// Shares the move wording. Although this operation is in the details set, its text
				// is built here from Title, FromValue and ToValue.
				case ArchiveLogOperationTypes.DocumentCopied:
					returnString = _("Copied document '") + Title + "' " + _("from") + "'" + FromValue + "' " + _("to") + " '" + ToValue + "'";
					break;
				// DossierTitle fills the mail slot and PartName the recipient slot.
				case ArchiveLogOperationTypes.MailForwarded:
					returnString = _("Mail '{0}' forwarded to {1}", DossierTitle, PartName);
					break;
				case ArchiveLogOperationTypes.NewMailCreated:
					returnString = _("Created new mail '{0}'", DossierTitle);
					break;
				// The delete and upload cases name the node through Title, not through
				// DossierTitle.
				case ArchiveLogOperationTypes.DocumentDeleted:
					returnString = _("Deleted document '{0}'", Title);
					break;
				case ArchiveLogOperationTypes.ManualPdfUploaded:
					returnString = _("Uploaded pdf version for document '{0}'", Title);
					break;
				case ArchiveLogOperationTypes.DeleteDossier:
					returnString = _("Deleted dossier '{0}'", Title);
					break;
				// With an ObjectType that matches no case, AttributeName "Subject", FromValue "A"
				// and ToValue "B", this gives "Document 'X' changed: Changed Subject from 'A' to
				// 'B'", with the attribute name printed as stored.
				case ArchiveLogOperationTypes.ChangeDocumentProperties:
					returnString = _("Document '{0}' changed: {1}", Title, BuildChangeDescription());
					break;
				case ArchiveLogOperationTypes.CreateNewDocumentVersion:
					returnString = _("Created new document version: '{0}'", Title);
					break;
				case ArchiveLogOperationTypes.DocumentCreated:
					returnString = _("Created document '{0}'", Title);
					break;
				// The endorsement, requisition and message cases put the stored Description into a
				// fixed localized sentence and do not change it.
				case ArchiveLogOperationTypes.CreateEndorsement:
					returnString = _("Endorsement created: {0}", Description);
					break;
				case ArchiveLogOperationTypes.EditEndorsement:
					returnString = _("Endorsement edited: {0}", Description);
					break;
				case ArchiveLogOperationTypes.DeleteEndorsement:
					returnString = _("Endorsement deleted: {0}", Description);
					break;
				case ArchiveLogOperationTypes.EndorsementSeen:
					returnString = _("Endorsement seen: {0}", Description);
					break;
				case ArchiveLogOperationTypes.EditRequisition:
					returnString = _("Requisition edited: {0}", Description);
					break;
				case ArchiveLogOperationTypes.EditRequisitionDeadline:
					returnString = _("Requisition deadline edited: {0}", Description);
					break;
				case ArchiveLogOperationTypes.DeleteRequisition:
					returnString = _("Requisition deleted: {0}", Description);
					break;
				case ArchiveLogOperationTypes.RequisitionSeen:
					returnString = _("Requisition seen: {0}", Description);
					break;
				case ArchiveLogOperationTypes.CreateNewRequisition:
					returnString = _("Requisition created: {0}", Description);
					break;
				// Shares its wording with EditRequisition, and the delete and seen pairs below
				// likewise share theirs, so the display is the same while the stored OperationType
				// differs.
				case ArchiveLogOperationTypes.EditNewRequisition:
					returnString = _("Requisition edited: {0}", Description);
					break;
				case ArchiveLogOperationTypes.DeleteNewRequisition:
					returnString = _("Requisition deleted: {0}", Description);
					break;
				case ArchiveLogOperationTypes.SeeNewRequisition:
					returnString = _("Requisition seen: {0}", Description);
					break;
				case ArchiveLogOperationTypes.RequisitionAnswerCreated:
					returnString = _("Requisition answer created: {0}", Description);
					break;
                case ArchiveLogOperationTypes.ForcedChangeDeadlineRequisition:
					returnString = _("Requisition deadline changed: {0}", Description);
					break;
				case ArchiveLogOperationTypes.RequisitionSent:
					returnString = _("Requisition sent: {0}", Description);
					break;
				case ArchiveLogOperationTypes.RequisitionDistributed:
					returnString = _("Requisition distributed: {0}", Description);
					break;
				case ArchiveLogOperationTypes.RequisitionRetracted:
					returnString = _("Requisition retracted: {0}", Description);
					break;
				case ArchiveLogOperationTypes.RequisitionExecuted:
					returnString = _("Requisition executed: {0}", Description);
					break;
				case ArchiveLogOperationTypes.RequisitionAssessed:
					returnString = _("Requisition assessed: {0}", Description);
					break;
				case ArchiveLogOperationTypes.ExternalRequisitionReceived:
					returnString = _("External requisition received: {0}", Description);
					break;
				case ArchiveLogOperationTypes.RequisitionReceivedInExternalAuthority:
					returnString = _("Requisition received in external authority: {0}", Description);
					break;
				case ArchiveLogOperationTypes.RequisitionSynchronizationReceived:
					returnString = _("Requisition synchronization received: {0}", Description);
					break;
				case ArchiveLogOperationTypes.RequisitionAnswerFromExternalReceived:
					returnString = _("Requisition answer from external received: {0}", Description);
					break;
				case ArchiveLogOperationTypes.RequisitionAnswerFromExternalAdded:
					returnString = _("Requisition answer from external added: {0}", Description);
					break;
				case ArchiveLogOperationTypes.RequisitionAnswerSent:
					returnString = _("Requisition answer sent: {0}", Description);
					break;
				case ArchiveLogOperationTypes.RequisitionInfoMailCreated:
					returnString = _("Requisition info mail created: {0}", Description);
					break;
				// Description goes in the middle of the sentence here, not after a colon.
				case ArchiveLogOperationTypes.RequisitionRejected:
					returnString = _("Requisition {0} rejected", Description);
					break;
                case ArchiveLogOperationTypes.RequisitionExecutionCommentSaved:
                    returnString = _("Requisition execution comment saved for {0}", Description);
                    break;
                case ArchiveLogOperationTypes.RequisitionExecutorSet:
                    returnString = _("Requisition executor set on {0}", Description);
                    break;
				case ArchiveLogOperationTypes.ExternalRequisitionCreated:
					returnString = _("External requisition created: {0}", Description);
					break;
				case ArchiveLogOperationTypes.CreateMessage:
					returnString = _("Message created: {0}", Description);
					break;
				case ArchiveLogOperationTypes.EditMessage:
					returnString = _("Message edited: {0}", Description);
					break;
				case ArchiveLogOperationTypes.DeleteMessage:
					returnString = _("Message deleted: {0}", Description);
					break;
				case ArchiveLogOperationTypes.MessageSeen:
					returnString = _("Message seen: {0}", Description);
					break;
				// With PartType null, the first slot is blank and the text begins with a space.
				// PartName "Party A" then gives " Party A: " followed by the change sentence.
				case ArchiveLogOperationTypes.NodePartyUpdated:
					returnString = _("{0} {1}: {2}",
						PartType != null ? _(PartType.ToString()) : "",
						PartName,
						BuildChangeDescription());
					break;
				case ArchiveLogOperationTypes.KeyWordAdded:
					returnString = _("Added keyword (group): {0}", Description);
					break;
				case ArchiveLogOperationTypes.KeyWordRemoved:
					returnString = _("Deleted keyword (group): {0}", Description);
					break;
				case ArchiveLogOperationTypes.KeyWordUpdated:
					returnString = _("Updated keyword (group): {0}", Description);
					break;
				// Uses DossierTitle, while DocumentSeen uses Title.
				case ArchiveLogOperationTypes.DossierSeen:
					returnString = _("Dossier seen: {0}", DossierTitle);
					break;
				// SearchArguments is shown as stored, without localization.
				case ArchiveLogOperationTypes.ArchiveSearch:
					returnString = _("Archive search: {0}", SearchArguments);
					break;
				// Both the status and the archived-flag cases defer entirely to
				// BuildChangeDescription, so ObjectType and AttributeName decide the wording.
				case ArchiveLogOperationTypes.DossierStatusChanged:
					returnString = BuildChangeDescription();
					break;
				case ArchiveLogOperationTypes.DossierArchivedChanged:
					returnString = BuildChangeDescription();
					break;
                // In the unit inbox and desktop cases, PartName carries the unit's name.
                case ArchiveLogOperationTypes.DossierAddedToUnitInbox:
                    returnString = _("Dossier added to inbox of unit {0}.", PartName);
                    break;
                case ArchiveLogOperationTypes.DossierAddedToUnitDesktop:
                    returnString = _("Dossier added to desktop of unit {0}.", PartName);
                    break;
                case ArchiveLogOperationTypes.DossierRemovedFromUnitInbox:
                    returnString = _("Dossier removed from inbox of unit {0}.", PartName);
                    break;
                case ArchiveLogOperationTypes.DossierRemovedFromUnitDesktop:
                    returnString = _("Dossier removed from desktop of unit {0}.", PartName);
                    break;
				case ArchiveLogOperationTypes.AccessGroupAdded:
					returnString = _("Access group added: {0}", Description);
					break;
				case ArchiveLogOperationTypes.AccessGroupRemoved:
					returnString = _("Access group removed: {0}", Description);
					break;
				case ArchiveLogOperationTypes.ExtensionDataCreated:
					// Description is localized here as a label and omitted entirely when empty, so
					// no stray ": " prefix appears.
					returnString = (string.IsNullOrEmpty(Description) ? "" : _(Description) + ": ") + _(OperationTypeText);
					break;
				// With Description "Budget" and a change from "1" to "2" on attribute "Amount",
				// the result is the localized "Budget", then ": ", then the generic change
				// sentence.
				case ArchiveLogOperationTypes.ExtensionDataUpdated:
					returnString = (string.IsNullOrEmpty(Description) ? "" : _(Description) + ": ") + BuildChangeDescription();
					break;
				// ": " is appended even when the change description is empty, so the text then
				// ends in a colon.
				case ArchiveLogOperationTypes.ExtensionRecordUpdated:
					returnString = _(OperationTypeText);
					var extensionRecordUpdatedChangeDescription = BuildChangeDescription();
					returnString += ": " + extensionRecordUpdatedChangeDescription;
					break;
				case ArchiveLogOperationTypes.ExtensionRecordDeleted:
					returnString = _(OperationTypeText);
					var extensionRecordDeletedChangeDescription = BuildChangeDescription();
					returnString += ": " + extensionRecordDeletedChangeDescription;
					break;
				// The table text already ends with a colon, so only a space is added before the
				// stored Description.
				case ArchiveLogOperationTypes.ExtensionRowAdded:
					returnString = _(OperationTypeText) + " " + Description;
					break;
				// Unlike the added and deleted row cases, this appends the change sentence rather
				// than Description.
				case ArchiveLogOperationTypes.ExtensionRowUpdated:
					returnString = _(OperationTypeText) + " " + BuildChangeDescription();
					break;
				case ArchiveLogOperationTypes.ExtensionRowDeleted:
					returnString = _(OperationTypeText) + " " + Description;
					break;
				case ArchiveLogOperationTypes.ExtensionListDeleted:
					returnString = _(OperationTypeText) + " " + Description;
					break;
				// Created, design-updated and started use fixed phrases without Description.
				// Approved, returned, resumed and retracted include it.
				case ArchiveLogOperationTypes.ApprovalProcessCreated:
					returnString = _("Approval process created");
					break;
				case ArchiveLogOperationTypes.ApprovalProcessDesignUpdated:
					returnString = _("Approval process design updated");
					break;
				case ArchiveLogOperationTypes.ApprovalProcessStarted:
					returnString = _("Approval process started");
					break;
				case ArchiveLogOperationTypes.ApprovalProcessApproved:
					returnString = _("Approval process approved: {0}", Description);
					break;
				case ArchiveLogOperationTypes.ApprovalProcessReturned:
					returnString = _("Approval process returned: {0}", Description);
					break;
				case ArchiveLogOperationTypes.ApprovalProcessResumed:
					returnString = _("Approval process resumed: {0}", Description);
					break;
				case ArchiveLogOperationTypes.ApprovalProcessRetracted:
					returnString = _("Approval process retracted: {0}", Description);
					break;
				case ArchiveLogOperationTypes.ApprovalProcessCancelled:
					returnString = _("Approval process cancelled");
					break;
				case ArchiveLogOperationTypes.ApprovalProcessUnCancelled:
					returnString = _("Approval process uncancelled");
					break;
				case ArchiveLogOperationTypes.ApprovalProcessDeleted:
					returnString = _("Approval process deleted");
					break;
                case ArchiveLogOperationTypes.ApprovalProcessOverruled:
                    // Description itself is used as the format string, with FromValue and ToValue
                    // filled into its placeholders.
                    returnString = _("Approval process overruled: {0}", _(Description, FromValue, ToValue));
                    break;

				// Description holds the id of the source dossier.
				case ArchiveLogOperationTypes.CreateDossierCopyToNewCase:
					returnString = _("Dossier created by copying dossier with id: {0}", Description);
					break;
				case ArchiveLogOperationTypes.AddFolderToCase:
					returnString = _("Folder '{0}' created", Description);
					break;
				// The rename and move cases return Description unchanged and without localization.
				// The create and delete cases wrap it in a localized sentence.
				case ArchiveLogOperationTypes.RenameCaseFolder:
					returnString = Description;
					break;
				case ArchiveLogOperationTypes.DeleteCaseFolder:
					returnString = _("Folder '{0}' deleted", Description);
					break;
				case ArchiveLogOperationTypes.MovaCaseFolder:
					returnString = Description;
					break;
				// The quality stamp cases use fixed phrases and read no entry fields.
				case ArchiveLogOperationTypes.CreatedQualityStamp:
					returnString = _("QualityStamp created on case");
					break;
				case ArchiveLogOperationTypes.ChangedQualityStampDescription:
					returnString = _("QualityStamp description changed");
					break;
				case ArchiveLogOperationTypes.DeletedQualityStamp:
					returnString = _("QualityStamp deleted on case");
					break;
				case ArchiveLogOperationTypes.DossierUndeleted:
					returnString = _("Dossier Undeleted");
					break;
				case ArchiveLogOperationTypes.NoteCreated:
					returnString = _("Note created: {0}", Description);
					break;
				case ArchiveLogOperationTypes.NoteDeleted:
					returnString = _("Note deleted: {0}", Description);
					break;
				// Returned as stored, like the folder rename and move cases.
				case ArchiveLogOperationTypes.RequisitionAnswerRemoved:
					returnString = Description;
					break;
				case ArchiveLogOperationTypes.DossierAssociatedAsRequisitionAnswer:
					returnString = _(OperationTypeText) + ": " + Description;
					break;
				case ArchiveLogOperationTypes.ApprovalProcessSeen:
					returnString = _("Approval process Seen: {0}", Description);
					break;
				// Combines the node's Title with the stored Description in one localized sentence.
				case ArchiveLogOperationTypes.MalwareQuarantined:
					returnString = _("Malware detected and quarantined in document '{0}': {1}", Title, Description);
					break;
				// Created shows only the table text, edited goes through BuildChangeDescription,
				// and deleted adds Description in brackets.
				case ArchiveLogOperationTypes.TimeRegistrationCreated:
					returnString = _(OperationTypeText);
					break;
				case ArchiveLogOperationTypes.TimeRegistrationEdited:
					returnString = BuildChangeDescription();
					break;
				case ArchiveLogOperationTypes.TimeRegistrationDeleted:
					returnString = _(OperationTypeText) + " (" + Description + ")";
					break;
				case ArchiveLogOperationTypes.DistributedRequisitionUpdated:
					returnString = _("Requisition updated from remote system: {0}", Description);
					break;
				// Invalid and failed operations share one wording.
				case ArchiveLogOperationTypes.DistributedRequisitionOperationInvalid:
					returnString = _("Requisition operation failed. {0}", Description);
					break;
				case ArchiveLogOperationTypes.DistributedRequisitionOperationFailed:
					returnString = _("Requisition operation failed. {0}", Description);
					break;
				case ArchiveLogOperationTypes.DistributedRequisitionReceived:
					returnString = _("Requisition received from remote system. {0}", Description);
					break;
				// PartName names the unit the read state applies to.
				case ArchiveLogOperationTypes.DossierReadForUnit:
					returnString = _("Dossier marked as read for {0}", PartName);
					break;
				case ArchiveLogOperationTypes.DossierUnreadForUnit:
					returnString = _("Dossier marked as unread for {0}", PartName);
					break;
                case ArchiveLogOperationTypes.AddedTaskGuideToCase:
                    // Task guide names get a "{noext}" suffix before lookup, so they are
                    // translated through a separate key from plain text of the same wording.
                    returnString = _("Added the task guide '{0}' to case", _(Description + "{noext}"));
					break;
                case ArchiveLogOperationTypes.DeletedTaskGuideFromCase:
                    returnString = _("Removed the task guide '{0}' from the case", _(Description + "{noext}"));
					break;
                // Only ToValue is read; FromValue is ignored. ToValue "True" gives "completed" and
                // "false" gives "not completed", both localized, and any other value throws from
                // bool.Parse inside the helper.
                case ArchiveLogOperationTypes.ChangedTaskCompletionStatus:
                    returnString = _("Marked the task '{0}' as '{1}'", _(Description + "{noext}"), TaskCompletionBoolStringToDisplayString(ToValue));
					break;
                // The note text is taken from ToValue, and an empty or null value is shown as the
                // localized "<empty>".
                case ArchiveLogOperationTypes.CreatedSimpleNote:
                    returnString = _("Created new simple note on the task '{0}', with the text '{1}'", Description, StringEmptyConversion(ToValue));
					break;
                case ArchiveLogOperationTypes.UpdatedSimpleNote:
                    returnString = _("Updated simple note on the task '{0}', from '{1}' to '{2}'", Description, StringEmptyConversion(FromValue), StringEmptyConversion(ToValue));
					break;
                // Description names the field, and an empty name becomes the localized
                // "<Unknown>". The values are never localized.
                case ArchiveLogOperationTypes.UpdatedTaskGuideFieldData:
                    returnString = _("Updated fieldData '{0}' from '{1}' to '{2}'", FieldNameIfUnknown(Description), StringEmptyConversion(FromValue), StringEmptyConversion(ToValue));
					break;
                case ArchiveLogOperationTypes.UpdatedTaskGuideGroupActive:
                    // bool.Parse throws when either stored value is missing or not a boolean, so
                    // these entries must always carry both values.
                    returnString = _("Updated group activation for '{0}' from '{1}' to '{2}'", _(Description + "{noext}"), GroupActivationBoolToString(bool.Parse(FromValue)), GroupActivationBoolToString(bool.Parse(ToValue)));
					break;
                // Shows the resolved dossier title rather than the raw ToValue.
                case ArchiveLogOperationTypes.AssignedDossierToTask:
                    returnString = _("Assigned the dossier '{0}' to the task '{1}'", ToValueAsNodeIdTitle, Description);
                    break;
                case ArchiveLogOperationTypes.UnassignedDossierFromTask:
                    returnString = _("Unassigned the dossier '{0}' from the task '{1}'", FromValueAsNodeIdTitle, Description);
                    break;
                case ArchiveLogOperationTypes.CreatedNewFormVersion:
                    returnString = _("Created new version of the form: '{0}'", Description);
                    break;
                case ArchiveLogOperationTypes.DeletedFormVersion:
                    returnString = _("Removed version of the form: '{0}'", Description);
                    break;
                // Only the new value is shown, since a created field has no previous one.
                case ArchiveLogOperationTypes.CreatedTaskGuideFieldData:
                    returnString = _("Created fieldData '{0}' with value '{1}'", FieldNameIfUnknown(Description), StringEmptyConversion(ToValue));
					break;
                // Worded as a generic requisition update rather than as a deadline change.
                case ArchiveLogOperationTypes.RequisitionInternalDeadlineChanged:
                    returnString = _("Requisition updated: {0}", Description);
					break;
				case ArchiveLogOperationTypes.ExecutedTask:
					returnString = _("Executed task: '{0}'", _(Description + "{noext}"));
					break;
				case ArchiveLogOperationTypes.ExecutedTaskAction:
					// The Description holds serialized task action data; the helper turns it back
					// into display text.
					returnString = _("Executed action: {0}", TaskGuideUtility.TryDeserializeAndLocalize(Description, true));
					break;
				case ArchiveLogOperationTypes.ExecutedRubyDebugScript:
					returnString = _("Executed Ruby debug script: '{0}'", _(Description + "{noext}"));
					break;
				// The four script lifecycle cases translate the script name through its "{noext}"
				// key, as the task guide cases do.
				case ArchiveLogOperationTypes.TaskGuideScriptStarted:
					returnString = _("Task guide script '{0}' started", _(Description + "{noext}"));
					break;
				case ArchiveLogOperationTypes.TaskGuideScriptCompleted:
					returnString = _("Task guide script '{0}' completed", _(Description + "{noext}"));
					break;
				case ArchiveLogOperationTypes.TaskGuideScriptStepErrorIgnored:
					returnString = _("Task guide script '{0}' continues after failed step", _(Description + "{noext}"));
					break;
				case ArchiveLogOperationTypes.TaskGuideScriptFailed:
					returnString = _("Task guide script '{0}' failed", _(Description + "{noext}"));
					break;

				// Among the public disclosure cases, only this one, the three comment cases and
				// PublicDisclosureCopied include Description; the others are fixed phrases.
				case ArchiveLogOperationTypes.NewPDFForPublicDisclosureDossierItemCreated:
					returnString = _("New PDF for public disclosure dossier item created: {0}", Description);
					break;

				case ArchiveLogOperationTypes.NewPublicDisclosureCreated:
					returnString = _("New public disclosure created");
					break;

				case ArchiveLogOperationTypes.DossierAddedToPublicDisclosure:
					returnString = _("Dossier added to public disclosure");
					break;
				case ArchiveLogOperationTypes.DossierRemovedFromPublicDisclosure:
					returnString = _("Dossier removed from public disclosure");
					break;
				case ArchiveLogOperationTypes.CommentToPublicDisclosureDossierAdded:
					returnString = _("Comment to public disclosure dossier added: {0}", Description);
					break;
				case ArchiveLogOperationTypes.PublicDisclosureDossierExcluded:
					returnString = _("Public disclosure dossier excluded");
					break;
				case ArchiveLogOperationTypes.PublicDisclosureDocumentExcluded:
					returnString = _("Public disclosure document excluded");
					break;
				case ArchiveLogOperationTypes.PublicDisclosureRequisitionExcluded:
					returnString = _("Public disclosure requisition excluded");
					break;
				case ArchiveLogOperationTypes.PublicDisclosureEndorsementExcluded:
					returnString = _("Public disclosure endorsement excluded");
					break;
				case ArchiveLogOperationTypes.PublicDisclosureDossierIncluded:
					returnString = _("Public disclosure dossier included");
					break;
				case ArchiveLogOperationTypes.PublicDisclosureDocumentIncluded:
					returnString = _("Public disclosure document included");
					break;
				case ArchiveLogOperationTypes.PublicDisclosureRequisitionIncluded:
					returnString = _("Public disclosure requisition included");
					break;
				case ArchiveLogOperationTypes.PublicDisclosureEndorsementIncluded:
					returnString = _("Public disclosure endorsement included");
					break;
				case ArchiveLogOperationTypes.CommentToPublicDisclosureDocumentAdded:
					returnString = _("Comment to public disclosure document added: {0}", Description);
					break;
				case ArchiveLogOperationTypes.CommentToPublicDisclosureRequisitionAdded:
					returnString = _("Comment to public disclosure requisition added: {0}", Description);
					break;
				case ArchiveLogOperationTypes.CommentToPublicDisclosureEndorsementAdded:
					returnString = _("Comment to public disclosure endorsement added: {0}", Description);
					break;
				case ArchiveLogOperationTypes.PublicDisclosureFinalized:
					returnString = _("Public disclosure finalized");
					break;
				case ArchiveLogOperationTypes.PublicDisclosureContentSettingsSaved:
					returnString = _("Public disclosure content settings saved");
					break;
				case ArchiveLogOperationTypes.PublicDisclosurePDFCreated:
					returnString = _("Public disclosure PDF created");
					break;
				// PublicDisclosureImported has no case of its own and falls to the default branch,
				// which localizes its table text.
				case ArchiveLogOperationTypes.PublicDisclosureCopied:
					returnString = _("Public disclosure copied: {0}", Description);
					break;
				case ArchiveLogOperationTypes.DossierManuallyRemovedFromOutbox:
					returnString = _("Dossier manually removed from {0}'s outbox", PartName);
					break;

				// The unit flag and unit deadline cases defer to the F2DOSSIER branch of
				// BuildChangeDescription, which adds the unit name from PartName.
				case ArchiveLogOperationTypes.DossierUnitFlagChanged :
					returnString = BuildChangeDescription();
					break;

				case ArchiveLogOperationTypes.DossierUnitDeadlineChanged :
					returnString = BuildChangeDescription();
					break;

				// Defers to the APPROVALSECRETARIAT branch, which prefixes the sentence with
				// Description.
				case ArchiveLogOperationTypes.ApprovalSecretariatAction:
					returnString = BuildChangeDescription();
					break;

				// Both forced-cancel cases read NodeTitle directly, without the fallback to
				// NodeName that Title provides.
				case ArchiveLogOperationTypes.ForcedCancelDocumentEdit:
					returnString = _("Forced cancelling of editing '{0}'", NodeTitle);
					break;

				case ArchiveLogOperationTypes.ForcedCancelDossierEdit:
					returnString = _("Forced cancelling of editing '{0}'", NodeTitle);
					break;
				case ArchiveLogOperationTypes.TaskGuideChanged:
					returnString = _("Changed task guide on case to '{0}'", _(Description + "{noext}"));
					break;

				// Covers operations with no dedicated wording as well as any value, such as 0, for
				// which only the table text exists.
				default:
					returnString = _(OperationTypeText);
				    break;
			}
			return returnString;
		}

		/// <summary>
		/// Resolves the declared type of the named property on the given class, unwrapping Nullable
		/// so an int? property reports int. Returns null when no type is given or the property
		/// lookup throws ArgumentException.
		/// </summary>
		private Type GetEntryType(Type type, string attributename)
		{
			Type entryType = null;
			if (type != null)
			{
				try
				{
					entryType = ReflectionHelper.ReadPropertyType(attributename, type);
				}
				catch (ArgumentException)
				{
					return null;
				} 
				
				if (entryType.IsGenericType)
				{
					if (entryType.GetGenericTypeDefinition() == typeof(Nullable<>))
					{
						// For example, int? becomes int and DateTime? becomes DateTime. A
						// non-nullable generic type is returned unchanged.
						entryType = entryType.GetGenericArguments()[0];
					}
				}	
			}
			return entryType;
		}

		/// <summary>
		/// Turns AttributeName, FromValue and ToValue into one sentence. ObjectType picks the
		/// domain class whose property type is looked up by reflection, and some attribute names
		/// get special wording. When none applies, the generic "Changed {0} from '{1}' to '{2}'"
		/// sentence is used, translating values only for enum or bool properties. ToString calls
		/// this for every property-change operation.
		/// </summary>
		protected string BuildChangeDescription()
		{
			// Entries without an attribute name carry no before-and-after data, so callers get an
			// empty string rather than a "Changed  from ..." sentence.
			if (string.IsNullOrEmpty(AttributeName))
				return "";
			
			// An empty value means no special wording has been chosen yet; the fallback at the end
			// tests exactly that.
			string returnString = "";
			// Stays null for APPROVALSECRETARIAT and for unmatched object types. A null type makes
			// the fallback print the attribute name and values as stored.
			Type entryType = null;

			// Both values are parsed up front because the dynamic-enum branches need them; a
			// missing or non-numeric value gives null, which those branches render as "<empty>".
			int? fromValueInt = FromValue.ParseNullableInt();
			int? toValueInt = ToValue.ParseNullableInt();

			// The null-conditional keeps a missing object type from throwing; it then matches no
			// case and goes straight to the generic fallback.
			switch (ObjectType?.ToUpper())
			{
				// ESDHDOSSIER entries look up properties on the same F2Dossier class as F2DOSSIER
				// entries, but only their DOSSIERTYPE and PARENT attributes get special wording.
				case "ESDHDOSSIER":
					entryType = GetEntryType(typeof(F2Dossier), AttributeName);
					// The empty-AttributeName guard at the top ensures AttributeName is not null
					// here, so ToUpper cannot throw.
					switch (AttributeName.ToUpper())
					{
						case "DOSSIERTYPE":
							// Only a change to type 3 produces text; every other dossier type
							// change falls through to the generic "Changed ... from ... to ..."
							// sentence.
							if (toValueInt != null && toValueInt.Value == 3)
								returnString = _("Dossier Locked");

							break;

						// Produces a fragment without a "Changed" prefix. FromValue "" and ToValue
						// "Case B" give "from case '<empty>' to case 'Case B'", localized.
						case "PARENT":
							returnString = _("from case") + " '" + (string.IsNullOrEmpty(FromValue) ? _("<empty>") : FromValue) + "' " +
											_("to case") + " '" + (string.IsNullOrEmpty(ToValue) ? _("<empty>") : ToValue) + "'";
							break;

					}
					break;

				case "F2DOSSIER":
					// Declared at case level because all sections of a switch statement share one
					// scope; only the UNITDEADLINE section assigns them.
					string tempFrom;
					string tempTo;
					entryType = GetEntryType(typeof(F2Dossier), AttributeName);
					switch (AttributeName.ToUpper())
					{
						// The values are integer codes of a dynamic enum, resolved to item titles
						// rather than shown as numbers.
						case "DOCUMENTACCESSTYPE":
							returnString = BuildChangeDescription_DocumentAccessType(fromValueInt, toValueInt);
							break;
						case "M4LIMITATIONTYPE":
							returnString = BuildChangeDescription_M4LimitationType(fromValueInt, toValueInt);
							break;
						// FromValue "" and ToValue "Red" with PartName "Unit A" give "Changed
						// UnitFlag from '<empty>' to 'Red' for 'Unit A'", with the attribute name
						// localized.
						case "UNITFLAG":
							returnString = _("Changed {0} from '{1}' to '{2}' for '{3}'", _(AttributeName)
											 , StringEmptyConversion(FromValue)
											 , StringEmptyConversion(ToValue), PartName);
							break;
						// Deadlines are shown as the stored strings; nothing here parses or
						// reformats them as dates.
						case "UNITDEADLINE":
							tempFrom = StringEmptyConversion(FromValue);
							tempTo = StringEmptyConversion(ToValue);

							returnString = _("Changed {0} from '{1}' to '{2}' for '{3}'", _(AttributeName)
								, tempFrom
								, tempTo, PartName);
							break;
					}

					break;

				case "F2CASE":
					entryType = GetEntryType(typeof(F2Case), AttributeName);
					switch (AttributeName.ToUpper())
					{
						case "STATUS":
							// Status is compared against the enum names as strings; a status other
							// than Open or Closed leaves the text empty and falls to the generic
							// description.
							if (ToValue == CaseBase.CaseStatus.Open.ToString())
								returnString = _("Case Reopened");
							else if (ToValue == CaseBase.CaseStatus.Closed.ToString())
								returnString = _("Case Closed");
							break;
						// Cases use the same dynamic-enum lookup for access type as dossiers do.
						case "DOCUMENTACCESSTYPE":
							returnString = BuildChangeDescription_DocumentAccessType(fromValueInt, toValueInt);
							break;
					}
					break;
				case "NODEPARTY":
					entryType = GetEntryType(typeof(EsdhParty), AttributeName);
					switch (AttributeName.ToUpper())
					{
						// Both values are passed through the localizer here, whereas the generic
						// fallback translates values only for enum or bool typed properties.
						case "ISSENDER":
							returnString = string.Format(_("Changed '{0}' from '{1}' to '{2}'"), _(AttributeName), _(FromValue), _(ToValue));
							break;
					}
					break;
				case "APPROVALSECRETARIAT":
					// These start as the raw values, with "<empty>" for blanks. The branches below
					// replace them only when both sides pass their acceptance check.
					string fromString = StringEmptyConversion(FromValue);
					string toString = StringEmptyConversion(ToValue);
					switch (AttributeName.ToUpper())
					{
						case "FLAG":
							// A failed TryParse leaves the out value at 0, so the parse result,
							// not the number, decides whether a side is used.
							bool fromValueFlagBool = int.TryParse(FromValue, out int fromValueFlag);
							bool toValueFlagBool = int.TryParse(ToValue, out int toValueFlag);

							// Flags are resolved to titles only when each side is either a
							// parsable integer or null; any other text in either side leaves the
							// raw values, with "<empty>" for blanks, in the output.
							bool shouldSetFlags = false;
							// FromValue "2" with ToValue null is accepted, as is FromValue null
							// with ToValue "5". FromValue "2" with ToValue "x" is not, and the raw
							// strings are kept.
							if (fromValueFlagBool)
							{
								if (toValueFlagBool || ToValue == null)
									shouldSetFlags = true;
							}
							if (toValueFlagBool && FromValue == null)
								shouldSetFlags = true;

							if (shouldSetFlags)
							{
								// Only sides that parsed are looked up. A null result, taken here
								// to mean an unknown id, is handled by the check below.
								EnumTypeItem flagFrom = fromValueFlagBool ? DynamicEnums.Impl.GetApprovalSecretariatFlag(fromValueFlag, true) : null;
								EnumTypeItem flagTo = toValueFlagBool ? DynamicEnums.Impl.GetApprovalSecretariatFlag(toValueFlag, true) : null;
								// If neither integer maps to a known flag, both sides collapse to
								// "<empty>" rather than showing the raw integers.
								if (flagFrom != null || flagTo != null)
								{
									fromString = StringEmptyConversion(flagFrom?.Title);
									toString = StringEmptyConversion(flagTo?.Title);
								}
								else
								{
									fromString = StringEmptyConversion(null);
									toString = StringEmptyConversion(null);
								}
							}
							break;
						case "CURRENTLOCATION":
							// Enum.TryParse without ignoreCase matches member names
							// case-sensitively and also accepts numeric strings, including numbers
							// that match no declared member.
							bool fromValueBool = Enum.TryParse(FromValue, out Common.ApprovalProcess.Secretariat.SecretariatLocation fromValue);
							bool toValueBool = Enum.TryParse(ToValue, out Common.ApprovalProcess.Secretariat.SecretariatLocation toValue);

							// Same acceptance rule as for flags: each side must parse as a
							// SecretariatLocation or be null, otherwise the raw strings are shown.
							bool shouldSetValue = false;
							if (fromValueBool)
							{
								if (toValueBool || ToValue == null)
									shouldSetValue = true;
							}
							if (toValueBool && FromValue == null)
								shouldSetValue = true;

							if (shouldSetValue)
							{
								// The location's member name is localized as a key, so a numeric
								// string that parsed but matches no member is shown as its digits.
								fromString = StringEmptyConversion(fromValueBool ? _(fromValue.ToString()) : null);
								toString = StringEmptyConversion(toValueBool ? _(toValue.ToString()) : null);
							}
							break;
						// Any attribute whose upper-cased name begins with FASTTRACK is treated as
						// a boolean, under the same rule that each side must parse or be null.
						case string attribute when attribute.StartsWith("FASTTRACK"):
							// bool.TryParse accepts "True" or "false" in any casing and ignores
							// surrounding whitespace; anything else fails that side.
							bool fromBoolValue1 = bool.TryParse(FromValue, out bool fromBoolValue);
							bool toBoolValue1 = bool.TryParse(ToValue, out bool toBoolValue);

							bool shouldSetBoolValue = false;
							if (fromBoolValue1)
							{
								if (toBoolValue1 || ToValue == null)
									shouldSetBoolValue = true;
							}
							if (toBoolValue1 && FromValue == null)
								shouldSetBoolValue = true;

							if (shouldSetBoolValue)
							{
								fromString = StringEmptyConversion(fromBoolValue1 ? _(fromBoolValue.ToString()) : null);
								toString = StringEmptyConversion(toBoolValue1 ? _(toBoolValue.ToString()) : null);
							}
							break;
					}
					// Every approval secretariat change, including attributes not matched above,
					// is prefixed with Description and ends up here, so the generic fallback below
					// is never reached for this object type.
					if (string.IsNullOrEmpty(PartName))
						returnString = Description + ": " + _("Changed {0} from '{1}' to '{2}'", _(AttributeName), fromString, toString);
					else
						returnString = Description + ": " + _("Changed {0} from '{1}' to '{2}' for '{3}'", _(AttributeName), fromString, toString, PartName);
					break;
			}
			// Reached when the object type is unknown, the attribute has no special case, or a
			// special case deliberately left the text empty, e.g. a DOSSIERTYPE change to any
			// value other than 3.
			if (string.IsNullOrEmpty(returnString))
			{
				// Raw values are the default, with blanks shown as the localized "<empty>". The
				// enum and bool branch below replaces both sides.
				string tempFrom = (string.IsNullOrEmpty(FromValue) ? _("<empty>") : FromValue);
				string tempTo = (string.IsNullOrEmpty(ToValue) ? _("<empty>") : ToValue);
				
				if (entryType != null)
				{
					// The type was already unwrapped when it was looked up; this repeats the
					// unwrapping so the check below also works if the type came from elsewhere.
					if (entryType.IsGenericType)
					{
						if (entryType.GetGenericTypeDefinition() == typeof(Nullable<>))
						{
							entryType = entryType.GetGenericArguments()[0];
						}
					}

					if (entryType != null)
					{
						// Enum and bool values are stored as their names, so they are passed
						// through the localizer; other property types are shown verbatim because
						// translating free text such as a title would be wrong.
						if (entryType.IsEnum || entryType == typeof(bool))
						{
							tempFrom = _(FromValue);
							tempTo = _(ToValue);
						}
					}
				}
				// The attribute name is only localized when it resolved to a real property, so
				// unknown names from other object types are printed as stored.
				var tempAttributeName = entryType != null ? _(AttributeName) : AttributeName;
				// With entryType null, AttributeName "Foo", FromValue null and ToValue "Bar", the
				// result is "Changed Foo from '<empty>' to 'Bar'", with only the sentence pattern
				// localized.
				returnString = _("Changed {0} from '{1}' to '{2}'", tempAttributeName, tempFrom, tempTo);
			}
			return returnString;
		}

		/// <summary>
		/// Both wrappers pass a DynamicEnums.Impl lookup method as the getter and differ only in
		/// which dynamic enum is searched.
		/// </summary>
		private string BuildChangeDescription_M4LimitationType(int? fromValueInt, int? toValueInt)
		{
			return BuildChangeDescription_DynamicEnum(DynamicEnums.Impl.GetM4LimitationItemType, fromValueInt, toValueInt);
		}

		private string BuildChangeDescription_DocumentAccessType(int? fromValueInt, int? toValueInt)
		{
			return BuildChangeDescription_DynamicEnum(DynamicEnums.Impl.GetF2DocumentAccessItemType, fromValueInt, toValueInt);
		}

		/// <summary>
		/// Renders a change between two integer codes of a dynamic enum by looking up each code's
		/// title. A null code shows as "&lt;empty&gt;" and a code with no matching item as
		/// "&lt;Unknown&gt;", so the sentence is always complete.
		/// </summary>
		private string BuildChangeDescription_DynamicEnum(Func<int, EnumTypeItem> EnumTypeItemGetter, int? fromValueInt, int? toValueInt)
		{
			EnumTypeItem item;

			string returnFormat;
			string fromValueString = "";
			string toValueString = "";

			// From 2 to null gives the title of item 2 and "<empty>". From 99, with no item found,
			// gives "<Unknown>" on that side.
			if (fromValueInt != null)
			{
				item = EnumTypeItemGetter(fromValueInt.Value);
				fromValueString = item != null ? item.Title : _("<Unknown>");
			}
			else
				fromValueString = _("<empty>");

			if (toValueInt != null)
			{
				item = EnumTypeItemGetter(toValueInt.Value);
				toValueString = item != null ? item.Title : _("<Unknown>");
			}
			else
				toValueString = _("<empty>");

			returnFormat = _("Changed {0} from '{1}' to '{2}'");

			// The format string is localized once at 1296 and then again as the key here; the
			// second call also fills in the placeholders.
			return _(returnFormat, _(AttributeName), fromValueString, toValueString);
		}

		/// <summary>
		/// Prefers the node title and falls back to the node name when the title is null or empty.
		/// </summary>
		private string Title
		{
			get
			{
				return string.IsNullOrEmpty(NodeTitle) ? NodeName : NodeTitle;
			}
		}

		/// <summary>
		/// Translates the keys "active" and "inactive", so the wording is controlled by the
		/// localization data.
		/// </summary>
		private string GroupActivationBoolToString(bool activated) => _(activated ? "active" : "inactive");

		/// <summary>
		/// Throws FormatException if the stored value is not "True" or "False" in any casing, and
		/// ArgumentNullException if it is null.
		/// </summary>
		private string TaskCompletionBoolStringToDisplayString(string isComplete) => _(bool.Parse(isComplete) ? "completed" : "not completed");

		/// <summary>
		/// Only null and "" are replaced; a whitespace-only value is shown as it is.
		/// </summary>
		private string StringEmptyConversion(string str) => string.IsNullOrEmpty(str) ? _("<empty>") : str;

		/// <summary>
		/// Used for field names, so a missing name reads "&lt;Unknown&gt;" rather than
		/// "&lt;empty&gt;".
		/// </summary>
		private string FieldNameIfUnknown(string str) => string.IsNullOrEmpty(str) ? _("<Unknown>") : str;

		/// <summary>
		/// The identifier combines the log row id with the details id, because one log row with
		/// several changed properties yields several entries sharing the same Id.
		/// </summary>
		public int GetIdentifier()
		{
			// The ValueTuple hash mixes both members, and a null ArchiveLogDetailsId hashes
			// consistently. Entries that AreEqual accepts always get the same identifier, but
			// equal identifiers do not prove equality.
			return (Id, ArchiveLogDetailsId).GetHashCode();
		}

		/// <summary>
		/// EventTime is compared as well as both ids, so two entries with equal ids but different
		/// times are treated as distinct items.
		/// </summary>
		public bool AreEqual(ICollectionViewItemIdentifier obj)
		{
			// Returns false for null and for any other implementing type, because of the type
			// pattern.
			return obj is ArchiveLogEntry o 
				&& Id == o.Id
				&& ArchiveLogDetailsId == o.ArchiveLogDetailsId
				&& EventTime == o.EventTime;
		}

		/// <summary>
		/// Builds the actor text: "X on behalf of Y" when an impersonating logon user is recorded,
		/// otherwise just the username, with "via Z" appended when an external actor is set.
		/// </summary>
		public string GetCreator()
		{
			// LogOnUserName "admin", Username "clerk" and ExternalActor "portal" give "admin on
			// behalf of clerk via portal", with both connecting phrases localized.
			var creator = !string.IsNullOrEmpty(LogOnUserName)
					? _("{0} on behalf of {1}", LogOnUserName, Username)
					: Username;

			if (!ExternalActor.IsNullOrEmpty())
				creator += " " + _("via {0}", ExternalActor);

			return creator;
		}

	}
}
