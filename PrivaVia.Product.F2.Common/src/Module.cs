/*
 * Holds the data classes for two kinds of node, an attached dossier and a case, plus a
 * working-document type that shows the state of the stored document it would overwrite, and small
 * carrier types for case creation, dossier editors, grid settings, case folders and mass
 * operations. Both node classes keep static events with matching static Do… methods, so any code
 * that creates, updates, deletes or selects a node notifies every subscriber in the process
 * through shared static state. Properties marked Field.Derived carry SQL text that reads their
 * values from related tables, while Field.Ignored ones are computed in code. CaseHelpEventBuilder
 * turns a ClientCaseHelpConfig and a context into one combined case-help event, falling back to a
 * default "none" event. The remaining classes are case-help settings, and ClientCaseHelpStatus
 * turns a status setting into zero or one suggested status change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using log4net;
using PrivaVia.Utility;
using PrivaVia.Linq;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.Cases;
using PrivaVia.Product.F2.Common.TaskManagement;

namespace PrivaVia.Product.F2.Common
{

	/// <summary>
	/// A node that links one dossier to another, stored in the AttachedDossier table, which is
	/// joined to the base node data through its nodeId column; its title and number are read from
	/// the linked dossier rather than stored here.
	/// </summary>
	[Serializable]
    [Relation("AttachedDossier", BaseTypeRelationColumn = "nodeId")]
    public class AttachedDossier : NodeBase
	{	
        /// <summary>
        /// Binds the localizer that DisplayTitle needs and leaves the cached title null, so the
        /// first read of DisplayTitle builds it.
        /// </summary>
        public AttachedDossier()
        {
            _ = FileLocalizer.Default.Localize;
            _displayTitle = null;

        }
	
		#region Copy
        /// <summary>
        /// The localizer and the null title are set before copying, so after the copy the display
        /// title is built from the copied id number and title on its first read.
        /// </summary>
        public AttachedDossier(AttachedDossier copyFrom) 
        {
            _ = FileLocalizer.Default.Localize;
            _displayTitle = null;
            CopyAllFrom(copyFrom);
        }


        /// <summary>
        /// Copies all properties of AttachedDossier from copyFrom into this.
        /// </summary>
        public void CopyAllFrom(AttachedDossier copyFrom) {
            // Copies property by property through the shared PropertyInfo array, which
            // typeof(AttachedDossier).GetProperties() fills once per type with every public
            // property, inherited ones included.
            ReflectionHelper.MapProperties(copyFrom, this, typeof(AttachedDossier), _propertyInfo);
        }
        #endregion
    
		#region Event handlers.
        /// <summary>
        /// Created listeners get the new node's id and its parent's id, so they can refresh the
        /// parent that now holds the attachment.
        /// </summary>
        public delegate void AttachedDossierCreatedHandler(object sender, long nodeId, long parentNodeId);

        /// <summary>
        /// This is an event that is fired whenever a new AttachedDossier is created.
        /// </summary>
        public static event AttachedDossierCreatedHandler AttachedDossierCreated;


        public delegate void AttachedDossierUpdatedHandler(object sender, long nodeId);

        /// <summary>
        /// This is an event that is fired whenever an AttachedDossier is updated.
        /// </summary>
        public static event AttachedDossierUpdatedHandler AttachedDossierUpdated;


        public delegate void AttachedDossierDeletedHandler(object sender, long nodeId);

        /// <summary>
        /// This is an event that is fired whenever an AttachedDossier is deleted.
        /// </summary>
        public static event AttachedDossierDeletedHandler AttachedDossierDeleted;


        /// <summary>
        /// The id is nullable, so raising this with null tells listeners that nothing is selected
        /// any more.
        /// </summary>
        public delegate void AttachedDossierSelectedHandler(object sender, long? nodeId);

        /// <summary>
        /// This is an event that is fired whenever a AttachedDossier is selected.
        /// </summary>
        public static event AttachedDossierSelectedHandler AttachedDossierSelected;


        /// <summary>
        /// Safe way to notify listeners that an AttachedDossier have been created.
        /// </summary>
        public static void DoAttachedDossierCreated(object sender, long nodeId, long parentNodeId)
        {
            // Raises the event only when at least one handler is attached, so calling this with no
            // subscribers does nothing. Because the event is static, a handler stays attached for
            // every instance until it is removed.
            if (AttachedDossierCreated != null)
                AttachedDossierCreated(sender, nodeId, parentNodeId);
        }


        /// <summary>
        /// Safe way to notify listeners that an AttachedDossier have been updated.
        /// </summary>
        public static void DoAttachedDossierUpdated(object sender, long nodeId)
        {
            if (AttachedDossierUpdated != null)
                AttachedDossierUpdated(sender, nodeId);
        }

        /// <summary>
        /// Safe way to notify listeners that an AttachedDossier is deleted.
        /// </summary>
        public static void DoAttachedDossierDeleted(object sender, long nodeId)
        {
            if (AttachedDossierDeleted != null)
                AttachedDossierDeleted(sender, nodeId);
        }


        /// <summary>
        /// Safe way to notify listeners that an AttachedDossier have been selected.
        /// </summary>
        public static void DoAttachedDossierSelected(object sender, long? nodeId)
        {
            if (AttachedDossierSelected != null)
                AttachedDossierSelected(sender, nodeId);
        }
        #endregion

        #region Naming
        /// <summary>
        /// The localizer, named "_" so that DisplayTitle can call it like a translation function;
        /// it is set in both constructors.
        /// </summary>
        private LocalizeFormatDelegate _;
        /// <summary>
        /// Built once for the type and shared by every CopyAllFrom call.
        /// </summary>
        private static PropertyInfo[] _propertyInfo = typeof(AttachedDossier).GetProperties();
        #endregion
	
        #region Properties
		private long? _attachedDossierNodeId;
		private string _attachedDossierTitle;
		private long _attachedDossierIdNr;
		/// <summary>
		/// Cache for DisplayTitle; null or empty means it must still be built.
		/// </summary>
		private string _displayTitle;

        /// <summary>
        /// Node id of the dossier this attachment points to; the derived SQL for the title and id
        /// number joins on this column, so a null here leaves nothing to join to.
        /// </summary>
        public long? AttachedDossierNodeId 
        {
            get { return _attachedDossierNodeId; }
            set { _attachedDossierNodeId = value; }
        }

        /// <summary>
        /// Get the AttachedDossierTitle from the related node via SQL.
        /// </summary>
        [Mapping(Field.Derived, Sql = "select Title from EsdhDossierBase where EsdhDossierBase.nodeId = AttachedDossier.attachedDossierNodeId")]
        public string AttachedDossierTitle
        {
            get { return _attachedDossierTitle; }
            set { _attachedDossierTitle = value; }
        }

        /// <summary>
        /// Get the AttachedDossierIdNr from the related node via SQL.
        /// </summary>
        [Mapping(Field.Derived, Sql = "select DocumentNumber from F2Dossier where F2Dossier.nodeId = AttachedDossier.attachedDossierNodeId")]
        public long AttachedDossierIdNr
        {
            get { return _attachedDossierIdNr; }
            set { _attachedDossierIdNr = value; }
        }

        /// <summary>
        /// Get the AttachedDossierDocumentId from the related node via SQL.
        /// </summary>
        [Mapping(Field.Derived, Sql = "select DocumentId from Documents join node docnode on Documents.NodeId = docnode.Id and docnode.ParentId=node.Id where active=1 and F2DocumentType=5")]
        public long AttachedDossierDocumentId { get; set; }

        /// <summary>
        /// Get the AttachedDossierDocumentNodeId from the related node via SQL.
        /// </summary>
        [Mapping(Field.Derived, Sql = "select NodeId from Documents join node docnode on Documents.NodeId = docnode.Id and docnode.ParentId=node.Id where active=1 and F2DocumentType=5")]
        public long AttachedDossierDocumentNodeId { get; set; }

        /// <summary>
        /// Get the AttachedDossierDocumentFileExtension from the related node via SQL.
        /// </summary>
        [Mapping(Field.Derived, Sql = "select FileExtension from Documents join node docnode on Documents.NodeId = docnode.Id and docnode.ParentId=node.Id where active=1 and F2DocumentType=5")]
        public string AttachedDossierDocumentFileExtension { get; set; }

		/// <summary>
		/// Get the DisplayTitle.
		/// </summary>	
		[Mapping(Field.Ignored)]	
        public string DisplayTitle
		{
			// The title is built on the first read and then cached, so later changes to
			// AttachedDossierIdNr or AttachedDossierTitle don't show until the cached value is
			// cleared.
			get 
            {
                // With the untranslated text, id number 42 and title "Budget" give
                // "Dossierattachment, id nr. 42: Budget"; an empty result would be rebuilt on the
                // next read.
                if (String.IsNullOrEmpty(_displayTitle))
                    _displayTitle = _("Dossierattachment, id nr. {0}: {1}", AttachedDossierIdNr, AttachedDossierTitle);

				return _displayTitle; 
			}
		}


    	/// <summary>
		/// The type of the node. Every node type has its own unique number
		/// </summary>
		[Mapping(Field.Ignored)]
		public override NodeTypes NodeType
		{
			get
			{
				// Fixed for this class and marked Ignored, so it is never read from or written to
				// a column.
				return NodeTypes.AttachedDossier;
			}
		}
        #endregion
    }
    /// <summary>
    /// A working document shown when an autosaved copy is recovered; the derived fields describe
    /// the active stored version of the same document, so the user can compare it with the
    /// autosave.
    /// </summary>
    [Relation(null)]
    public class AutosaveRecoveryWorkingDocument : WorkingDocumentInfo
    {
        /// <summary>
        /// Only the serializer should call this; any other call gets an Obsolete warning.
        /// </summary>
        [Obsolete("For serialization only")]
        public AutosaveRecoveryWorkingDocument() : base()
        {
        }

        /// <summary>
        /// Filing date of the active document row for this node; "top 1" keeps the subquery to a
        /// single value.
        /// </summary>
        [Mapping(Field.Derived, Sql = "select top 1 FiledDate from Documents where documentNodeId = Nodeid AND active = 1")]
        public DateTime ExistingDocumentLastModified { get; set; }

        /// <summary>
        /// Name of the employee who filed the active document, found by staff id through the same
        /// active-document lookup.
        /// </summary>
        [Mapping(Field.Derived, Sql = "select name from Employees where staffid = (select top 1 FiledBy from Documents where documentNodeId = Nodeid AND active = 1)")]
        public string ExistingDocumentLastModifiedBy { get; set; }

        /// <summary>
        /// Staff id of the same filer, kept as a number beside the name.
        /// </summary>
        [Mapping(Field.Derived, Sql = "select top 1 FiledBy from Documents where documentNodeId = Nodeid AND active = 1")]
        public int ExistingDocumentLastModifiedByStaffId { get; set; }

        /// <summary>
        /// Decides whether recovery applies: it returns Success only when both the dossier and
        /// document node ids are set and the type is a dossier document or an approval-process
        /// document.
        /// </summary>
        public CanResult IsDossierOrApprovalDocument()
        {
            // Example: DossierNodeId 10, DocumentNodeId 20 and type DossierDocument give Success;
            // the same ids with another type, or a missing id, give Failure.
            if (DossierNodeId.HasValue && DocumentNodeId.HasValue && (this.F2DocumentType == Common.F2DocumentType.DossierDocument || this.F2DocumentType == Common.F2DocumentType.ApprovalProcessDocument))
                return CanResult.Success;

            // The failure text lists the id, the type and both node ids, so a log shows which
            // condition failed.
            return CanResult.Failure($"Working document with Id={Id}, Type={this.F2DocumentType}, DossierNodeId={this.DossierNodeId} and DocumentNodeId={this.DocumentNodeId} is not a dossier or approval document or is missing dossier or document nodeid.");
        }
    }

    /// <summary>
    /// A [Case] on a [Client] in F2.
    /// </summary>
    [Serializable]
    [Relation("EsdhCaseBase", BaseTypeRelationColumn = "nodeId")]
    public class CaseBase : NodeBase
    {
        /// <summary>
        /// Status values are shown through EnumLocalizer using their Description text, so Open is
        /// shown as "In progress".
        /// </summary>
        [TypeConverter(typeof(EnumLocalizer))]
        public enum CaseStatus
        {
            [System.ComponentModel.Description("In progress")]
            Open,
            [System.ComponentModel.Description("Closed")]
            Closed
        }

        /// <summary>
        /// Leaves Title, Resume and Comments as empty strings and every other property at its
        /// default.
        /// </summary>
        public CaseBase()
        {
        }

        /// <summary>
        /// Builds a field-by-field copy through CopyAllFrom, so a subclass override also applies
        /// here.
        /// </summary>
        public CaseBase(CaseBase copyFrom)
        {
            CopyAllFrom(copyFrom);
        }

        /// <summary>
        /// Each property is copied by hand, so a property added to CaseBase must also be added here
        /// or copies will lose it. It is virtual so subclasses can copy their own fields too;
        /// NodeType is fixed and needs no copy.
        /// </summary>
        public virtual void CopyAllFrom(CaseBase copyFrom)
        {
            this.NodeId = copyFrom.NodeId;
            this.Name = copyFrom.Name;
            this.parentId = copyFrom.parentId;
            this.Title = copyFrom.Title;
            this.Resume = copyFrom.Resume;
            this.Comments = copyFrom.Comments;
            this.CreatedByUserId = copyFrom.CreatedByUserId;
            this.CreatedByUserName = copyFrom.CreatedByUserName;
            this.CreatedDate = copyFrom.CreatedDate;
            this.ClosedByUserId = copyFrom.ClosedByUserId;
            this.ClosedByuserName = copyFrom.ClosedByuserName;
            this.ClosedDate = copyFrom.ClosedDate;
            this.Status = copyFrom.Status;
            this.LastAccessed = copyFrom.LastAccessed;
            this.LastUpdated = copyFrom.LastUpdated;
            this.LastUpdatedByUserId = copyFrom.LastUpdatedByUserId;
            this.LastUpdatedByUserName = copyFrom.LastUpdatedByUserName;
        }

        #region Event handlers

        /// <summary>
        /// The id is nullable, so DoCaseSelected(sender, null) clears the selection for listeners.
        /// </summary>
        public delegate void CaseSelectedHandler(object sender, long? caseId);

        public static event CaseSelectedHandler CaseSelected;

        public delegate void CaseUpdatedHandler(object sender, long caseId);

        public static event CaseUpdatedHandler CaseUpdated;

        /// <summary>
        /// Deletion listeners get only the case id and no sender.
        /// </summary>
        public delegate void CaseDeletedHandler(long caseId);

        public static event CaseDeletedHandler CaseDeleted;

        /// <summary>
        /// Close, reopen and dossier-list changes share one signature, sender and case node id.
        /// </summary>
        public delegate void CaseEventHandler(object sender, long caseNodeId);

        public static event CaseEventHandler CaseClosed;

        public static event CaseEventHandler CaseReopened;

        public static event CaseEventHandler CaseDossierListChanged;

        public static void DoCaseSelected(object sender, long? caseId)
        {
            CaseSelected?.Invoke(sender, caseId);
        }

        public static void DoCaseUpdated(object sender, long caseId)
        {
            CaseUpdated?.Invoke(sender, caseId);
        }

        public static void DoCasesUpdated(object sender, IEnumerable<long> caseIds)
        {
            // Reads the handler once into a local, so every id is sent to the same set of
            // subscribers. With none attached it returns before enumerating caseIds.
            CaseUpdatedHandler eventHandler = CaseUpdated;
            if (eventHandler == null)
                return;
            // For ids {3, 7}, the captured handler is called with 3 and then with 7.
            caseIds.DoForEach(caseId => eventHandler(sender, caseId));
        }

        public static void DoCaseDeleted(
            long caseId)
        {
            CaseDeleted?.Invoke(caseId);
        }

        public static void DoCaseClosed(object sender, long caseNodeId)
        {
            CaseClosed?.Invoke(sender, caseNodeId);
        }

        public static void DoCaseReopened(object sender, long caseNodeId)
        {
            CaseReopened?.Invoke(sender, caseNodeId);
        }

        public static void DoCaseDossierListChanged(object sender, long caseNodeId)
        {
            CaseDossierListChanged?.Invoke(sender, caseNodeId);
        }
        #endregion

        /// <summary>
        /// Title, Resume and Comments start as empty strings, not null.
        /// </summary>
        public string Title { get; set; } = "";
        [NonUIProperty]
        public string Resume { get; set; } = "";  
        [NonUIProperty]
        public string Comments { get; set; } = "";

        /// <summary>
        /// The property is named CreatedByUserId but is stored in the CreatedBy column.
        /// </summary>
        [Mapping(ColumnName = "CreatedBy")]
        [NonUIProperty]
        public int CreatedByUserId { get; set; }  

        /// <summary>
        /// isnull turns a missing user row into an empty string, so the name is never null after
        /// loading.
        /// </summary>
        [UIName("Created By")]
        [Mapping(Field.Derived, Sql = "isnull((select docTitle from [user] where userId=EsdhCaseBase.CreatedBy), '')")]
        [NonUIProperty]
        public string CreatedByUserName { get; set; }

        [UIName("Created Date")]
        [NonUIProperty]
        public DateTime CreatedDate { get; set; }

        [Mapping(ColumnName = "ClosedBy")]
        [NonUIProperty]
        public int? ClosedByUserId { get; set; }

        /// <summary>
        /// Reads the closing user's title from the ClosedBy column; the column is not qualified
        /// with the table name.
        /// </summary>
        [UIName("Closed By")]
        [Mapping(Field.Derived, Sql = "isnull((select docTitle from [user] where userId=ClosedBy), '')")]
        public string ClosedByuserName { get; set; }

        /// <summary>
        /// Null while the case has never been closed.
        /// </summary>
        [UIName("Closed Date")]
        public DateTime? ClosedDate { get; set; }

        /// <summary>
        /// Open or Closed; see CaseStatus for the display text.
        /// </summary>
        public CaseStatus Status { get; set; }

        [NonUIProperty]
        public DateTime LastAccessed { get; set; }

        [NonUIProperty]
        public DateTime LastUpdated { get; set; }

        [Mapping(ColumnName = "LastUpdatedBy")]
        [NonUIProperty]
        public int LastUpdatedByUserId { get; set; }

        [UIName("Last Updated By")]
        [Mapping(Field.Derived, Sql = "isnull((select docTitle from [user] where userId=EsdhCaseBase.LastUpdatedBy), '')")]
        [NonUIProperty]
        public string LastUpdatedByUserName { get; set; }
        /// <summary>
        /// The type of the node. Every node type has its own unique number
        /// </summary>
        [Mapping(Field.Ignored)]
        [NonUIProperty]
        public override NodeTypes NodeType { get => NodeTypes.EsdhCase; }
    }
    /// <summary>
    /// Carries a case-creation step through a chain: the arguments A, the result of creating the
    /// case, and a later result R, which the constructor leaves at its default.
    /// </summary>
    public class CaseCreatingChainResult<A, R> : PendingTaskGuideScriptsResult
    {
        public A Args { get; set; }

        public CreateCaseWithPendingTaskGuideScriptsResult CreateCaseResult { get; set; }

        public R Result { get; set; }

        public CaseCreatingChainResult(A args, CreateCaseWithPendingTaskGuideScriptsResult createCaseResult)
        {
            this.Args = args;
            this.CreateCaseResult = createCaseResult;
        }

        /// <summary>
        /// Pending task-guide scripts come only from the case-creation result, so CreateCaseResult
        /// must be set before this is called.
        /// </summary>
        public override List<PendingTaskGuideScript> GetPendingTaskGuideScripts()
        {
            return CreateCaseResult.GetPendingTaskGuideScripts();
        }
    }

    /// <summary>
    /// One dossier that is being edited, with the editor information and the dossier's id and
    /// title.
    /// </summary>
    [Serializable]
    public class CaseDossierEditorInfo
    {
        public ConcurrentEditorInfo Editor { get; set; }
        public long DossierNodeId { get; set; }
        public string DossierTitle { get; set; }
    }

    /// <summary>
    /// Grid layouts for the dossier grid and the case grid, saved together.
    /// </summary>
    public class CaseDossierGridSettings
    {
        public GridSettings.GridSettingsDTO DossierSettings { get; set; }
        public GridSettings.GridSettingsDTO CaseSettings { get; set; }
    }

    /// <summary>
    /// Links a set of saved grid settings to the node they belong to.
    /// </summary>
    public class CaseDossierGridSettingsEntry
    {
        public long NodeId { get; set; }
        public CaseDossierGridSettings Settings { get; set; }
    }

    /// <summary>
    /// Dossiers being edited, plus a flag that is set when more dossiers exist than the list
    /// returns.
    /// </summary>
    [Serializable]
    public class CaseDossiersEditorInfo
    {
        public List<CaseDossierEditorInfo> Dossiers { get; set; }
        public bool DossiersMaxLimitExceeded { get; set; }
    }

    /// <summary>
    /// Identifies a case folder and the time it was last updated, which together pick out one
    /// version of the folder.
    /// </summary>
    public class CaseFolderArgs
    {
        public long CaseFolderId { get; set; }
        public DateTime CaseFolderLastUpdated { get; set; }

        [Obsolete("For serialization only")]
        public CaseFolderArgs()
        {
        }

        public CaseFolderArgs(long caseFolderId, DateTime caseFolderLastUpdated)
        {
            this.CaseFolderId = caseFolderId;
            this.CaseFolderLastUpdated = caseFolderLastUpdated;
        }
    }

    /// <summary>
    /// Chooses the case-help event for a dossier or a case from the client's case-help
    /// configuration.
    /// </summary>
    public class CaseHelpEventBuilder
    {
        public enum Context
        {
            Send,
            Save,
            Edit
        }

        readonly F2Dossier.DocumentTypes DossierDocumentType;

        public CaseHelpEventBuilder(F2Dossier.DocumentTypes dossierDocumentType)
        {
            DossierDocumentType = dossierDocumentType;
        }

        /// <summary>
        /// Constructor for CaseHelpEventBuilder where DossierDocumentType is not set because it is not used in the context
        /// This constructor is used in the following scenarios:
        /// 1. Case and not in a dossier context is used
        /// 2. Dossier is in save context for a Template, since a Template do not modify the status
        /// </summary>
        public CaseHelpEventBuilder()
        {

        }

        /// <summary>
        /// Send combines one event for each receiver group found, Save hands off to
        /// GetDossierCaseHelpEventForSave, and Edit uses DossierEdit. A null configuration, or one
        /// that produces nothing, returns the default none event, never null. receiverTypes is read
        /// only for Send.
        /// </summary>
        public ClientCaseHelpEvent GetDossierCaseHelpEvent(ClientCaseHelpConfig caseHelpConfig, Context context, bool caseHelpEnabled, List<ReceiverPartyTypes> receiverTypes)
        {
            ClientCaseHelpEvent retval = null;
            ClientCaseHelpEvent.EventType eventType = ClientCaseHelpEvent.EventType.None;

            if (caseHelpConfig != null)
            {
                if (context == Context.Send)
                {
                    // Each check feeds the previous result back into GetCombinedCaseHelpEvent.
                    // Example: receivers {InternalForMyUnit, External} combine DossierSendMyUnit
                    // with null, then DossierSendExternal with that result.
                    if (receiverTypes.Contains(ReceiverPartyTypes.InternalForMyUnit))
                    {
                        eventType = ClientCaseHelpEvent.EventType.DossierSendMyUnit;
                        retval = caseHelpConfig.GetCombinedCaseHelpEvent(eventType, caseHelpEnabled, retval);
                    }
                    if (receiverTypes.Contains(ReceiverPartyTypes.ExternalForMyUnit))
                    {
                        eventType = ClientCaseHelpEvent.EventType.DossierSendExternalUnit;
                        retval = caseHelpConfig.GetCombinedCaseHelpEvent(eventType, caseHelpEnabled, retval);
                    }

                    if (receiverTypes.Contains(ReceiverPartyTypes.External))
                    {
                        eventType = ClientCaseHelpEvent.EventType.DossierSendExternal;
                        retval = caseHelpConfig.GetCombinedCaseHelpEvent(eventType, caseHelpEnabled, retval);
                    }
                }

                else if (context == Context.Save)
                {
                    // Returns at once, so the final fallback below is not reached here; the called
                    // method has its own fallback.
                    return GetDossierCaseHelpEventForSave(caseHelpConfig, caseHelpEnabled);
                }

                else if (context == Context.Edit)
                {
                    // Starts from null, because Edit combines only one event type.
                    retval = caseHelpConfig.GetCombinedCaseHelpEvent(ClientCaseHelpEvent.EventType.DossierEdit, caseHelpEnabled, retval);
                }
            }

            // Covers both a null configuration and a combine call that returned null.
            if (retval == null)
                retval = ClientCaseHelpConfig.GetDefaultNoneEvent();

            return retval;
        }

        /// <summary>
        /// Uses the DossierSave event with no earlier result, and returns the default none event
        /// when the configuration is null or yields nothing.
        /// </summary>
        public ClientCaseHelpEvent GetDossierCaseHelpEventForSave(ClientCaseHelpConfig caseHelpConfig, bool caseHelpEnabled)
        {
            ClientCaseHelpEvent retval = null;

            // Dossiers and templates share the DossierSave event: EventType has no template save event.
            if (caseHelpConfig != null)
                retval = caseHelpConfig.GetCombinedCaseHelpEvent(ClientCaseHelpEvent.EventType.DossierSave, caseHelpEnabled, null);

            return retval ?? ClientCaseHelpConfig.GetDefaultNoneEvent();
        }

        /// <summary>
        /// Always asks for the CaseEdit event with case help enabled. Unlike the dossier methods,
        /// it returns null when the configuration is null, so callers must check for null.
        /// </summary>
        public ClientCaseHelpEvent GetCaseHelpEvent(ClientCaseHelpConfig caseHelpConfig)
        {
            if (caseHelpConfig != null)
                return caseHelpConfig.GetCombinedCaseHelpEvent(ClientCaseHelpEvent.EventType.CaseEdit, true, null);

            return null;
        }
    }

    /// <summary>
    /// Identifies one case in a mass operation by node id, title and case number.
    /// </summary>
    [Serializable]
    public class CaseMassOperationArgs : INodeMassOperationArgs
    {
        public long NodeId { get; set; }
        public string CaseTitle { get; set; }
        public string F2CaseNumber { get; set; }

        public CaseMassOperationArgs()
        {
        }

        public CaseMassOperationArgs(long nodeId, string title, string f2CaseNumber)
        {
            this.NodeId = nodeId;
            this.CaseTitle = title;
            this.F2CaseNumber = f2CaseNumber;
        }
    }
}

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Default configuration for event settings.
    /// </summary>
    public class DefaultConfig
    {
        /// <summary>
        /// Default settings for every case-help event and every receiver-registration event.
        /// </summary>
        private List<CaseHelpSettingConfig> _CaseHelpSettings;
        private List<ReceiverRegistrationSettingConfig> _ReceiverRegistrationSettings;
        public List<CaseHelpSettingConfig> CaseHelpSettings { get => _CaseHelpSettings; set => _CaseHelpSettings = value; }
        public List<ReceiverRegistrationSettingConfig> ReceiverRegistrationSettings { get => _ReceiverRegistrationSettings; set => _ReceiverRegistrationSettings = value; }
    }

    /// <summary>
    /// Class for creating DefaultConfig Class object, which determines the initial settings for all possible CaseHelpEvents
    /// </summary>
    public class CaseHelpSettingConfig: ClientCaseHelpObject
    {
        static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        static readonly ILog logger = LogManager.GetLogger(typeof(CaseHelpSettingConfig));

        /// <summary>
        /// Which case-help document type this setting applies to; null when it is not tied to one.
        /// </summary>
        private Nullable<ClientCaseHelpConfig.CaseHelpDocumentType> _Type;
        public Nullable<ClientCaseHelpConfig.CaseHelpDocumentType> Type { get => _Type; set => _Type = value; }
    }

    /// <summary>
    /// Class for creating DefaultConfig Class object, which determines the initial settings for all possible ReceiverCaseHelpEvents
    /// </summary>
    public class ReceiverRegistrationSettingConfig : CaseHelpSettingConfig
    {

    }

    /// <summary>
    /// Default access-control choice that case help suggests.
    /// </summary>
    [Serializable]
    public class ClientCaseHelpAccessControl : ClientCaseHelpObject
    {
        public enum DefaultValues
        {
            All,
            Unit,
            Department,
            DepartmentResponsibleCanSee,
            ResponsibleCanSee
        }

        private DefaultValues _DefaultValue;
        public DefaultValues DefaultValue { get => _DefaultValue; set => _DefaultValue = value; }
    }

    /// <summary>
    /// When true, case help sets the letter date to today; false by default.
    /// </summary>
    [Serializable]
    public class ClientCaseHelpLetterDate : ClientCaseHelpObject
    {
        public bool SetLetterDateToday { get => _today; set => _today = value; }
        private bool _today = false;
    }

    /// <summary>
    /// Archive setting, false by default, with an optional letter-date setting that is null by
    /// default.
    /// </summary>
    [Serializable]
    public class ClientCaseHelpArchive : ClientCaseHelpObject
    {
        public ClientCaseHelpLetterDate LetterDate { get => _letterDate; set => _letterDate = value; }
        public bool Archive { get => _Archive; set => _Archive = value; }
        private bool _Archive = false;
        private ClientCaseHelpLetterDate _letterDate = null;
    }

    /// <summary>
    /// Whether case control is mandatory and whether it is tied to archiving.
    /// </summary>
    [Serializable]
    public class ClientCaseHelpCaseControl : ClientCaseHelpObject
    {
        public enum CaseControlBoundTo
        {
            None,
            Archive
        }

        public CaseControlBoundTo BoundTo { get; set; }
        public bool Mandatory { get; set; }
    }

    /// <summary>
    /// The suggested responsible choice, together with whether it means the user or the user's
    /// unit.
    /// </summary>
    [Serializable]
    public class ClientCaseHelpResponsible : ClientCaseHelpObject
    {
        public enum ResponsibleEnum
        {
            None,
            Blank,
            BlankOrUnit
        }

        public enum ResponsibleTypeEnum
        {
            Me,
            MyUnit
        }

        private ResponsibleEnum _responsible;
        private ResponsibleTypeEnum _type;
        public ResponsibleEnum Responsible { get => _responsible; set => _responsible = value; }
        public ResponsibleTypeEnum Type { get => _type; set => _type = value; }
    }

    /// <summary>
    /// Status setting in case help, with static methods that turn a status into suggested changes
    /// for the different ways an event is handled.
    /// </summary>
    [Serializable]
    public class ClientCaseHelpStatus : ClientCaseHelpObject
    {
        public enum StatusEnum
        {
            InProgress,
            Closed
        }

        private StatusEnum _defaultValue;
        public StatusEnum DefaultValue { get => _defaultValue; set => _defaultValue = value; }

        /// <summary>
        /// Iterator methods run only when enumerated; this one yields SetInProgress or SetClosed
        /// for the two statuses, and nothing for any other value.
        /// </summary>
        public static IEnumerable<CaseHelp.SuggestedChangeType> GetStatusSuggestionOnDefaultEvent(StatusEnum status)
        {
            switch (status)
            {
                case StatusEnum.InProgress:
                    yield return CaseHelp.SuggestedChangeType.SetInProgress;
                    break;
                case StatusEnum.Closed:
                    yield return CaseHelp.SuggestedChangeType.SetClosed;
                    break;
            }
        }

        /// <summary>
        /// Like the default mapping, except that Closed yields SetClosed only when IsNotSendEvent
        /// is true; for a send event with status Closed the sequence is empty.
        /// </summary>
        public static IEnumerable<CaseHelp.SuggestedChangeType> GetStatusSuggestionOnActionAsk(StatusEnum status, bool IsNotSendEvent)
        {
            switch (status)
            {
                case StatusEnum.InProgress:
                    yield return CaseHelp.SuggestedChangeType.SetInProgress;
                    break;
                case StatusEnum.Closed:
                    if (IsNotSendEvent)
                        yield return CaseHelp.SuggestedChangeType.SetClosed;
                    break;
            }
        }

        /// <summary>
        /// Yields the Force variants, ForceSetInProgress or ForceSetClosed, and nothing for any
        /// other value.
        /// </summary>
        public static IEnumerable<CaseHelp.SuggestedChangeType> GetStatusSuggestionOnActionForce(StatusEnum status)
        {
            switch (status)
            {
                case StatusEnum.InProgress:
                    yield return CaseHelp.SuggestedChangeType.ForceSetInProgress;
                    break;
                case StatusEnum.Closed:
                    yield return CaseHelp.SuggestedChangeType.ForceSetClosed;
                    break;
            }
        }
    }
}
