using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.F2;
using PrivaVia.Product.F2.Common.Chat;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.Dossiers.Icons;
using PrivaVia.Product.F2.Common.Interfaces;
using PrivaVia.Product.F2.Common.License;
using PrivaVia.Product.F2.Common.NodeChanged;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Product.F2.Common.ExternalMessage;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.StringUtility;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Utility;
using ProtoBuf;
using Utility = PrivaVia.StringUtility.Utility;
using PrivaVia.Product.F2.Common.ApprovalProcess.Secretariat;
using PrivaVia.F2.License;

namespace PrivaVia.Product.F2.Common
{/// <summary>
    /// Full F2 dosssier class
    /// </summary>
    [Serializable, ProtoContract, Relation("F2Dossier", BaseTypeRelationColumn = "nodeId")]
    public partial class F2Dossier : DossierBase, INodeId, ILastUpdated
    {
        /// <summary>
        /// Localizer for the display strings built in this class, such as default titles and the
        /// permission failure messages.
        /// </summary>
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Cached license information. It is marked NonSerialized so a copy that arrives by
        /// serialization fetches it again through the container instead of carrying a stale
        /// snapshot.
        /// </summary>
        [NonSerialized] private PrivaVia.F2.License.LicenseInformation _licenseInformation = null;
        /// <summary>
        /// Resolved from the container on every access. Only LicenseInformation calls it, and that
        /// caches the result after the first call.
        /// </summary>
        private ILicenseService LicenseService => ((IDependencyResolver)ObjectContainer.PrivaViaInstance).Resolve<ILicenseService>();
        private PrivaVia.F2.License.LicenseInformation LicenseInformation
        {
            get
            {
                // Lazy load on first use, after which the cached value is returned. If the service
                // returns null, the lookup runs again on the next access.
                if (_licenseInformation == null) _licenseInformation = LicenseService.LicenseInformation;
                return _licenseInformation;
            }
        }

        /// <summary>
        /// Not cached. Each access resolves the service again, so every call to MarkAsSent and
        /// every first read of RequisitionExecuteOnAnswerAction goes through the container.
        /// </summary>
        private ISharedSettingsService SharedSettingsService => ObjectContainer.PrivaViaInstance.Resolve<ISharedSettingsService>();

        /// <summary>
        /// Nullable so that "not loaded yet" can be told apart from a loaded value.
        /// </summary>
        private ExecuteOnAnswerAction? _requisitionExecuteOnAnswerAction = null;
        private ExecuteOnAnswerAction RequisitionExecuteOnAnswerAction
        {
            get {
                // Cached after the first read. A later change to the shared setting is not seen by
                // this instance.
                if (_requisitionExecuteOnAnswerAction == null) _requisitionExecuteOnAnswerAction = SharedSettingsService.RequisitionExecuteOnAnswerDossier;
                // If the setting is still null, AnswerSent is the fallback. That fallback selects
                // RequisitionStatusWhenOnlySentIsRelevant in RequisitionStatus.
                return (ExecuteOnAnswerAction)(_requisitionExecuteOnAnswerAction == null ? ExecuteOnAnswerAction.AnswerSent : _requisitionExecuteOnAnswerAction);
            }
        }

        public F2Dossier()
        {
        }

        public F2Dossier(F2Dossier copyFrom)
        {
            // Copies every member, including the read-only SQL-mapped values and the cached
            // license and setting fields. This differs from CopyClientWritableFieldsFrom, which
            // copies only a fixed list.
            GenericBase.CopyAllUsingIL<F2Dossier>(this, copyFrom);
        }

        /// <summary>
        /// Copies the fields a client is allowed to write from another dossier
        /// </summary>
        public void CopyClientWritableFieldsFrom(F2Dossier other)
        {
            // This is the fixed list of fields a client may overwrite. Computed, SQL-mapped and
            // sender values are deliberately left out. A new client-editable property must be
            // added here, or client changes to it are lost.
            Name = other.Name;
            parentId = other.parentId;
            DisplayIndex = other.DisplayIndex;
            AccessInherit = other.AccessInherit;
            Unread = other.Unread;
            Title = other.Title;
            Resume = other.Resume;
            Comments = other.Comments;
            DeadLine = other.DeadLine;
            MailReceivedDate = other.MailReceivedDate;
            DossierType = other.DossierType;
            DocumentsLocked = other.DocumentsLocked;
            ReplyToDossier = other.ReplyToDossier;
            ForwardOfDossier = other.ForwardOfDossier;
            ExchangeEntryId = other.ExchangeEntryId;
            MailIsDigitallySigned = other.MailIsDigitallySigned;
            AccessType = other.AccessType;
            Archived = other.Archived;
            Status = other.Status;
            DocumentType = other.DocumentType;
            RemindDate = other.RemindDate;
            CprNumber = other.CprNumber;
            PreviousCaseNumber = other.PreviousCaseNumber;
            DossierDate = other.DossierDate;
            CaseHelp = other.CaseHelp;
            CreateReceiverRegistrations = other.CreateReceiverRegistrations;
            IsImportedFromMail = other.IsImportedFromMail;
            IsImportedFromScanner = other.IsImportedFromScanner;
            OriginalFilePath = other.OriginalFilePath;
            DocumentAccessType = other.DocumentAccessType;
            M4LimitationType = other.M4LimitationType;
        }

        /// <summary>
        /// Virtual so a subclass or test can supply a fixed clock. It returns local time, which
        /// matches the DateTime.Now stamp used in MarkAsSent.
        /// </summary>
        protected virtual DateTime GetServerNow()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// Maps an approval process DTO to its icon. The order of checks is the precedence:
        /// Cancelled, then Approved, then InReturn, then Started, then NotStarted. A null DTO gives
        /// Unknown. The deadline bands used throughout are: more than 7 days ahead is OnTime, 0 to
        /// 7 days ahead is Urgent, and at or before now is OverDue. For example, with now = 1 March
        /// 12:00, a deadline of 8 March 12:00 is not greater than now+7d, so it is Urgent. One
        /// second later, it would be OnTime.
        /// </summary>
        public static ApprovalProcessIconTypes ApprovalProcessIconType(ApprovalProcessSearchDTO approvalProcess, DateTime serverTimeNow)
        {
            var iconType = ApprovalProcessIconTypes.Unknown;
            if (approvalProcess != null)
            {
                var now = serverTimeNow;
                if (approvalProcess.Cancelled)
                    iconType = ApprovalProcessIconTypes.ProcessCancelled;
                else if (approvalProcess.Approved)
                    iconType = ApprovalProcessIconTypes.ProcessFinishedAndApproved;
                else if (approvalProcess.InReturn)
                {
                    // A missing deadline gets its own icon instead of being treated as on time.
                    if (approvalProcess.Deadline == null)
                        iconType = ApprovalProcessIconTypes.ProcessInReturnNoDeadline;
                    else
                    {
                        if (approvalProcess.Deadline.Value > now.AddDays(7)) iconType = ApprovalProcessIconTypes.ProcessInReturnOnTime;
                        else if (approvalProcess.Deadline.Value > now) iconType = ApprovalProcessIconTypes.ProcessInReturnUrgent;
                        else iconType = ApprovalProcessIconTypes.ProcessInReturnOverDue;
                    }
                }
                else if (approvalProcess.Started)
                {
                    var currentStep = approvalProcess.GetCurrentStep();

                    // This throws InvalidCastException if any approver is not an ApproverDTO. If
                    // there is no current step, approvers is null and the else branch below is
                    // taken.
                    var approvers = currentStep?.Approvers.Cast<ApproverDTO>();

                    // The secretariat icons are used only when at least one approver has a real
                    // secretariat location.
                    if (approvers?.Any(a => a.CurrentSecretariatLocation != SecretariatLocation.None) == true)
                    {
                        // Max relies on the enum's numeric order to pick the furthest position
                        // among the approvers. An unlisted value hits no case and leaves the icon
                        // as Unknown.
                        switch (approvers.Max(a => a.CurrentSecretariatLocation))
                        {
                            case SecretariatLocation.BeforeManager:
                                if (approvalProcess.Deadline == null) iconType = ApprovalProcessIconTypes.Before;
                                else if (approvalProcess.Deadline.Value > now.AddDays(7)) iconType = ApprovalProcessIconTypes.BeforeOnTime;
                                else if (approvalProcess.Deadline.Value > now) iconType = ApprovalProcessIconTypes.BeforeUrgent;
                                else iconType = ApprovalProcessIconTypes.BeforeOverDue;
                                break;
                            case SecretariatLocation.OnManager:
                                if (approvalProcess.Deadline == null) iconType = ApprovalProcessIconTypes.OnManager;
                                else if (approvalProcess.Deadline.Value > now.AddDays(7)) iconType = ApprovalProcessIconTypes.OnManagerOnTime;
                                else if (approvalProcess.Deadline.Value > now) iconType = ApprovalProcessIconTypes.OnManagerUrgent;
                                else iconType = ApprovalProcessIconTypes.OnManagerOverDue;
                                break;
                            case SecretariatLocation.AfterManager:
                                if (approvalProcess.Deadline == null) iconType = ApprovalProcessIconTypes.After;
                                else if (approvalProcess.Deadline.Value > now.AddDays(7)) iconType = ApprovalProcessIconTypes.AfterOnTime;
                                else if (approvalProcess.Deadline.Value > now) iconType = ApprovalProcessIconTypes.AfterUrgent;
                                else iconType = ApprovalProcessIconTypes.AfterOverDue;
                                break;
                        }
                    }
                    else
                    {
                        if (approvalProcess.Deadline == null) iconType = ApprovalProcessIconTypes.ProcessNoDeadline;
                        else
                        {
                            if (approvalProcess.Deadline.Value > now.AddDays(7)) iconType = ApprovalProcessIconTypes.ProcessOnTime;
                            else if (approvalProcess.Deadline.Value > now) iconType = ApprovalProcessIconTypes.ProcessUrgent;
                            else iconType = ApprovalProcessIconTypes.ProcessOverDue;
                        }
                    }
                }
                else
                    iconType = ApprovalProcessIconTypes.ProcessNotStarted;
            }
            else
                iconType = ApprovalProcessIconTypes.Unknown;

            return iconType;
        }

        /// <summary>
        /// Same decision table as the static overload, but it reads the denormalized fields on this
        /// dossier instead of a DTO. The two must be kept in step: a change to the bands or the
        /// precedence in one must be made in the other.
        /// </summary>
        public ApprovalProcessIconTypes ApprovalProcessIconType(DateTime serverTimeNow)
        {
            var iconType = ApprovalProcessIconTypes.Unknown;

            var now = serverTimeNow;
            if (HasApprovalProcess)
            {
                if (ApprovalProcessCancelled)
                    iconType = ApprovalProcessIconTypes.ProcessCancelled;
                else if (ApprovalProcessApproved)
                    iconType = ApprovalProcessIconTypes.ProcessFinishedAndApproved;
                else if (ApprovalProcessInReturn)
                {
                    if (ApprovalProcessDeadline == null)
                        iconType = ApprovalProcessIconTypes.ProcessInReturnNoDeadline;
                    else
                    {
                        if (ApprovalProcessDeadline.Value > now.AddDays(7)) iconType = ApprovalProcessIconTypes.ProcessInReturnOnTime;
                        else if (ApprovalProcessDeadline.Value > now) iconType = ApprovalProcessIconTypes.ProcessInReturnUrgent;
                        else iconType = ApprovalProcessIconTypes.ProcessInReturnOverDue;
                    }
                }
                else if (ApprovalProcessStarted)
                {
                    // This takes the place of the DTO overload's "any approver not NotApplicable"
                    // test. It assumes the value is null whenever no secretariat applies.
                    if (MaxCurrentApproverSecretariatLocation.HasValue)
                    {
                        switch (MaxCurrentApproverSecretariatLocation.Value)
                        {
                            case SecretariatLocation.BeforeManager:
                                if (ApprovalProcessDeadline == null) iconType = ApprovalProcessIconTypes.Before;
                                else if (ApprovalProcessDeadline.Value > now.AddDays(7)) iconType = ApprovalProcessIconTypes.BeforeOnTime;
                                else if (ApprovalProcessDeadline.Value > now) iconType = ApprovalProcessIconTypes.BeforeUrgent;
                                else iconType = ApprovalProcessIconTypes.BeforeOverDue;
                                break;
                            case SecretariatLocation.OnManager:
                                if (ApprovalProcessDeadline == null) iconType = ApprovalProcessIconTypes.OnManager;
                                else if (ApprovalProcessDeadline.Value > now.AddDays(7)) iconType = ApprovalProcessIconTypes.OnManagerOnTime;
                                else if (ApprovalProcessDeadline.Value > now) iconType = ApprovalProcessIconTypes.OnManagerUrgent;
                                else iconType = ApprovalProcessIconTypes.OnManagerOverDue;
                                break;
                            case SecretariatLocation.AfterManager:
                                if (ApprovalProcessDeadline == null) iconType = ApprovalProcessIconTypes.After;
                                else if (ApprovalProcessDeadline.Value > now.AddDays(7)) iconType = ApprovalProcessIconTypes.AfterOnTime;
                                else if (ApprovalProcessDeadline.Value > now) iconType = ApprovalProcessIconTypes.AfterUrgent;
                                else iconType = ApprovalProcessIconTypes.AfterOverDue;
                                break;
                        }
                    }
                    else
                    {
                        if (ApprovalProcessDeadline == null) iconType = ApprovalProcessIconTypes.ProcessNoDeadline;
                        else
                        {
                            if (ApprovalProcessDeadline.Value > now.AddDays(7)) iconType = ApprovalProcessIconTypes.ProcessOnTime;
                            else if (ApprovalProcessDeadline.Value > now) iconType = ApprovalProcessIconTypes.ProcessUrgent;
                            else iconType = ApprovalProcessIconTypes.ProcessOverDue;
                        }
                    }
                }
                else
                    iconType = ApprovalProcessIconTypes.ProcessNotStarted;
            }
            else
                iconType = ApprovalProcessIconTypes.Unknown;
            return iconType;
        }


        /// <summary>
        /// Display display title for sender
        /// </summary>
        [Mapping(Field.Ignored), NonUIProperty]
        public string SenderDisplayTitle
        {
            get
            {
                var getdt = SenderName;
                // Written out, the condition builds the full display title unless this holds: the
                // sender is in the registry, is not a distribution list, and is not both an
                // organization and external. In that case the plain SenderName is kept.
                // GetPartiesAsStringList(List<EsdhParty>) applies the same rule to party lists.
                if (!((!SenderIsOrganization || !SenderIsExternal) && SenderIsInRegistry) || SenderIsDistributionList)
                    getdt = EsdhParty.CreateDisplayTitle(SenderIsDistributionList, false, SenderName, SenderIsOrganization, null, SenderEmail, null, SpecificSenderName, SpecificSenderEmail, SenderSentByEmail, SenderSentByName, SenderProtectedAddress, SenderCPRStatusCode, SenderTelefax, SenderWeb, SenderContactPerson);
                return getdt;
            }
        }


        #region Public members

        /// <summary>
        /// The ProtoMember numbers are the wire contract. They are not contiguous, for example 135
        /// is followed by 79, and existing numbers must never be reused or renumbered.
        /// </summary>
        [ProtoMember(1)]
        public long DocumentNumber { get; set; }

        /// <summary>
        /// The of the dossierDoc
        /// </summary>
        [ProtoMember(3)]
        public int VersionNumber { get; set; }

        /// <summary>
        /// F2DossierNumber, custom text
        /// </summary>
        [ProtoMember(4)]
        public int? F2DossierNumber { get; set; }

        /// <summary>
        /// True if this dossier node is the active version
        /// </summary>
        [NonUIProperty]
        [ProtoMember(5)]
        public bool ActiveVersion { get; set; }

        /// <summary>
        /// Used to indicate that a new version is beeing creatged. This will cause new documents to be added to the new version instead of the current version
        /// </summary>
        [NonUIProperty]
        [Mapping(Field.Ignored)]
        public bool IsNewVersionUnderConstruction { get; set; }

        /// <summary>
        /// Indicates which people can see the dossier
        /// </summary>
        /// <remarks>
        /// The enum is not nullable because database column is not nullable. It's just much nicer to use a normal type instead of a nullable.
        /// </remarks>
        [ProtoMember(6)]
        public AccessTypes AccessType { get; set; }

        /// <summary>
        /// Whether or not the dossier is archived
        /// </summary>
        [ProtoMember(7)]
        public bool? Archived { get; set; }

        /// <summary>
        /// Status of the dossier
        /// </summary>
        [ProtoMember(8)]
        public DossierStatusTypes Status { get; set; }

        /// <summary>
        /// The number of versions the dossier has
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "SELECT count(*) numberOfVersions from F2Dossier dossiers where dossiers.activeNodeId = F2Dossier.activeNodeId")]
        [ProtoMember(10)]
        public int NumberOfVersions { get; set; }

        /// <summary>
        /// The document type
        /// </summary>
        [ProtoMember(11)]
        public DocumentTypes DocumentType { get; set; }

        /// <summary>
        /// True if the parent dossier doc's file is a calender invitation
        /// </summary>
        [NonUIProperty]
        [ProtoMember(13)]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"
IsNull((Select top 1 1 from Documents 
  join Node on Node.id=Documents.NodeId 
  where ParentId = F2Dossier.NodeId AND F2DocumentType=1 And Active=1 And FileExtension='.ics'),0)")]
        public bool IsMailInvitation { get; set; }
        
        /// <summary>
        /// RemindDate
        /// </summary>
        [ProtoMember(14)]
        public DateTime? RemindDate { get; set; }

        /// <summary>
        /// The dossier's approval process, read from its ApprovalProcess row; ApprovalProcessIconType
        /// is worked out from these.
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "IsNull((Select top 1 1 from ApprovalProcess where ApprovalProcess.DossierNodeId = F2Dossier.NodeId),0)")]
        [ProtoMember(202)]
        public bool HasApprovalProcess { get; set; }

        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "Select top 1 Deadline from ApprovalProcess where ApprovalProcess.DossierNodeId = F2Dossier.NodeId")]
        [ProtoMember(203)]
        public DateTime? ApprovalProcessDeadline { get; set; }

        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "IsNull((Select top 1 InReturn from ApprovalProcess where ApprovalProcess.DossierNodeId = F2Dossier.NodeId),0)")]
        [ProtoMember(204)]
        public bool ApprovalProcessInReturn { get; set; }

        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "IsNull((Select top 1 1 from ApprovalProcess where ApprovalProcess.DossierNodeId = F2Dossier.NodeId and StartDate is not null),0)")]
        [ProtoMember(205)]
        public bool ApprovalProcessStarted { get; set; }

        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "IsNull((Select top 1 1 from ApprovalProcess where ApprovalProcess.DossierNodeId = F2Dossier.NodeId and CancelledDate is not null),0)")]
        [ProtoMember(206)]
        public bool ApprovalProcessCancelled { get; set; }

        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "IsNull((Select top 1 Approved from ApprovalProcess where ApprovalProcess.DossierNodeId = F2Dossier.NodeId),0)")]
        [ProtoMember(207)]
        public bool ApprovalProcessApproved { get; set; }

        /// <summary>
        /// The furthest secretariat location of the approvers on the process's current step; null
        /// when no secretariat applies there.
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"
(Select max(nullif(Approver.CurrentSecretariatLocation,0)) from Approver
  join ApprovalProcess on Approver.ApprovalStepId = ApprovalProcess.CurrentStepId
  where ApprovalProcess.DossierNodeId = F2Dossier.NodeId)")]
        [ProtoMember(208)]
        public SecretariatLocation? MaxCurrentApproverSecretariatLocation { get; set; }

        /// <summary>
        /// Dossier mark for matching it to a specific case set by the user
        /// </summary>
        [Mapping(Field.Derived, Sql = "F2Case.F2CaseNumber"), LogProperty]
        [ProtoMember(15)]
        public string F2CaseNumber { get; set; }

        /// <summary>
        /// Title of the case the dossier lies in
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "EsdhCaseBase.Title")]
        [ProtoMember(209)]
        public string CaseTitle { get; set; }

        /// <summary>
        /// Document numbers of the dossiers that ReplyToDossier and ForwardOfDossier point at
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "SELECT replyTo.DocumentNumber from F2Dossier replyTo where replyTo.NodeId = EsdhDossierBase.ReplyToDossier")]
        [ProtoMember(210)]
        public long? ReplyToDossierNumber { get; set; }

        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "SELECT forwardOf.DocumentNumber from F2Dossier forwardOf where forwardOf.NodeId = EsdhDossierBase.ForwardOfDossier")]
        [ProtoMember(211)]
        public long? ForwardOfDossierNumber { get; set; }

        /// <summary>
        /// Calculated name of the responsible unit, showed on lists when the access type is unit
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "responsibleUnitParty.Name")]
        [ProtoMember(16)]
        public string ResponsibleUnit { get; set; }

        /// <summary>
        /// Calculated name of the person that is patit of an involved access type, showed on lists
        /// </summary>
        [NonUIProperty]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "caseWorkerParty.Name")]
        [ProtoMember(17)]
        public string CaseWorker { get; set; }

        /// <summary>
        /// Calculated name of the unit or person resposible for the dossier, showed on lists. For performance on client
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "isnull( caseWorkerParty.Name, responsibleUnitParty.Name)")]
        [ProtoMember(18)]
        public string ResponsibleName { get; set; }

        /// <summary>
        /// Docid on the unit responsible organization
        /// </summary>
        [Mapping(Field.Derived, Sql = "responsibleUnitParty.DocId"), NonUIProperty]
        [ProtoMember(19)]
        public int? ResponsibleUnitId { get; set; }

        /// <summary>
        /// Docid the the person resposible party item
        /// </summary>
        [NonUIProperty]
        [Mapping(Field.Derived, Sql = "caseWorkerParty.docId")]
        [ProtoMember(20)]
        public int? CaseWorkerId { get; set; }

        /// <summary>
        /// Id of the responsible person or unit
        /// </summary>
        [NonUIProperty]
        [Mapping(Field.Derived, Sql = "isnull( caseWorkerParty.docId, responsibleUnitParty.docId)")]
        [ProtoMember(21)]
        public int? ResponsibleId { get; set; }


        /// <summary>
        /// True if the the responsible unit have seen the document, if caseWorker is null
        /// </summary>
        [NonUIProperty]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "isnull( caseWorkerParty.dossierRead, responsibleUnitParty.dossierRead)")]
        [ProtoMember(22)]
        public bool? SeenByResponsible { get; set; }

        /// <summary>
        /// True if the person responsible have seen the document, if caseWorker is null
        /// </summary>
        [NonUIProperty]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "caseWorkerParty.dossierRead")]
        [ProtoMember(23)]
        public bool? SeenByCaseWorker { get; set; }

        /// <summary>
        /// The sender name, the one with the letter icon
        /// </summary>
        [NonUIProperty]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "senderParty.Name")]
        [ProtoMember(24)]
        public string SenderName { get; set; }

        /// <summary>
        /// the name in the node party with type 11 for the document. This is a contact on an organisation in the registry.
        /// This name is used for mail templates.
        /// </summary>
        [NonUIProperty]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"select name 
                from nodeParty 
               where PartyType = 11 and nodeParty.nodeId=f2dossier.Nodeid
                 and nodeParty.active = 1")]
        [ProtoMember(25)]
        public string SpecificSenderName { get; set; }

        /// <summary>
        /// the email in the node party with type 11 for the document. This is a contact on an organisation in the registry.
        /// This email is used for mail templates.
        /// </summary>
        [NonUIProperty]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"select eMail 
                from nodeParty 
               where PartyType = 11 and nodeParty.nodeId=f2dossier.Nodeid
                 and nodeParty.active = 1")]
        [ProtoMember(26)]
        public string SpecificSenderEmail { get; set; }

        /// <summary>
        /// Message for current user in the last chat on this dossier
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "SUBSTRING(LastChat.ChatText COLLATE Latin1_General_100_CI_AI_SC,1,1000)")]
        [NonUIProperty]
        [ProtoMember(28)]
        public string ChatMessageForMe { get; set; }


        /// <summary>
        /// Have the message for current user in the last chat on this dossier been seen 
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "LastChat.ChatSeen")]
        [NonUIProperty]
        [ProtoMember(29)]
        public bool? LastChatSeen { get; set; }

        /// <summary>
        /// Have the message for current user in the last chat on this dossier been unread 
        /// </summary>
        [Mapping(Field.Ignored)]
        [NonUIProperty]
        public bool HasNewChatMessageForMe => LastChatSeen != null && !LastChatSeen.Value;
        
        /// <summary>
        /// Id of the last unread chat entry if that is the most important chat on the dossier. 
        /// This lets you jump to the first unread chat entry. 
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "LastChat.ChatId")]
        [NonUIProperty]
        [ProtoMember(30)]
        public long? MostImportantChatMessageChatId { get; set; }

        /// <summary>
        /// Mail send date of the last reply on this dossier
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"
         select top 1 dosbase.mailsenddate 
           from esdhdossierbase dosbase
           join node on node.id=dosbase.nodeid and deleted is null and binnedby is null
         where  f2dossier.nodeid = dosbase.replytodossier
         order by dosbase.mailsenddate desc")]
        [NonUIProperty]
        [ProtoMember(31)]
        public DateTime? LastReplyDate { get; set; }


        /// <summary>
        /// Mail send date of the last forward from this dossier
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"
         select top 1 dosbase.mailsenddate --
           from esdhdossierbase  dosbase
           join node on node.id=dosbase.nodeid and deleted is null and binnedby is null
         where  f2dossier.nodeid = dosbase.forwardofdossier
         order by dosbase.mailsenddate desc")]
        [NonUIProperty]
        [ProtoMember(32)]
        public DateTime? LastForwardedDate { get; set; }


        /// <summary>
        /// Are there any unread endorsements on the dossier
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"ISNULL((SELECT top 1 1 FROM Endorsement WHERE NodeId = f2dossier.Nodeid and SeenDate is null), 0 )")]
        [NonUIProperty]
        [ProtoMember(33)]
        public bool HasUnseenEndorsements { get; set; }

        /// <summary>
        /// Are there any unread 'requisitioner anmodninger' on the dossier
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"
       CASE
       WHEN Requisition.id is not null 
            THEN ISNULL((SELECT top 1 1 FROM Requisition WHERE nodeId = f2dossier.Nodeid AND SeenDate is null AND RetractedDate is null AND ExecutedDate is null AND AnswerSent=0 AND AssessedDate is null), 0 )
       WHEN OldRequisition.id is null 
            THEN 0
       ELSE
            ISNULL((SELECT top 1 1 FROM OldRequisition WHERE nodeId = f2dossier.Nodeid AND IsEndorsement = 1 AND isRequisition = 1 AND SeenDate is null), 0 )
       END
    ")]
        [NonUIProperty]
        [ProtoMember(34)]
        public bool HasUnseenRequisitions { get; set; }

        /// <summary>
        /// Number of active endorsements on a dossier
        /// </summary>
        [NonUIProperty]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "SELECT COUNT(*) FROM Endorsement WHERE nodeId = node.Id")]
        [ProtoMember(35)]
        public int EndorsementCount { get; set; }

        /// <summary>
        /// The type for the nodeInfo entity set for client only scenarios
        /// </summary>
        [NonUIProperty]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "F2NodeInfo.NodeInfoType")]
        [ProtoMember(37)]
        public NodeInfoTypes? NodeInfoType { get; set; }

        /// <summary>
        /// The description for the nodeInfo entity set for client only scenarios
        /// </summary>
        [NonUIProperty]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "F2NodeInfo.InfoFrom")]
        [ProtoMember(38)]
        public string NodeInfoFrom { get; set; }

        /// <summary>
        /// The description for the nodeInfo entity set for client only scenarios
        /// </summary>
        [NonUIProperty]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "F2NodeInfo.Description")]
        public string NodeInfoSerializedDescription { get; set; }

        /// <summary>
        /// The description in the current dossier version for all its related nodeInfos
        /// </summary>
        [NonUIProperty]
        [Mapping(Field.Ignored)]
        [ProtoMember(39)]
        public string NodeInfoDescription { get; set; }

        /// <summary>
        /// Receiver names
        /// </summary>
        [ProtoMember(40)]
        public string ReceiverNames { get; set; }

        /// <summary>
        /// CC receiver names
        /// </summary>
        [ProtoMember(41)]
        public string CCReceiverNames { get; set; }

        /// <summary>
        /// BCC receiver names
        /// </summary>
        [ProtoMember(42)]
        public string BCCReceiverNames { get; set; }

        /// <summary>
        /// Match the dossier after seach terms
        /// </summary>
        [Mapping(Field.Ignored)]
        [NonUIProperty]
        [ProtoMember(49)]
        public bool MatchesSearch { get; set; }

        /// <summary>
        /// Dossier CPR number
        /// </summary>
        [ProtoMember(50)]
        public string CprNumber { get; set; }

        /// <summary>
        /// Dossier keywords
        /// </summary>
        [ProtoMember(51)]
        public string KeyWords { get; set; }

        /// <summary>
        /// Dossier keywords
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "F2Case.Keywords")]
        [ProtoMember(52)]
        public string CaseKeyWords { get; set; }

        /// <summary>
        /// Previous case number reference
        /// </summary>
        [ProtoMember(53)]
        public string PreviousCaseNumber { get; set; }

        /// <summary>
        /// RequisitionType
        /// </summary>
        [NonUIProperty]
        [Mapping(Field.Derived, Sql = "CASE WHEN Requisition.id is not null THEN 2 WHEN OldRequisition.id is null THEN 0 ELSE 1 END")]
        [ProtoMember(54)]
        public RequisitionTypes RequisitionType { get; set; }

        /// <summary>
        /// RequisitionId
        /// </summary>
        [NonUIProperty]
        [Mapping(Field.Derived, Sql = "Requisition.id")]
        [ProtoMember(55)]
        public long? RequisitionId { get; set; }

        /// <summary>
        /// RequisitionStatusTypes
        /// </summary>
        [Mapping(Field.Derived, Sql = @"Case 
                                      when Requisition.RetractedDate is not null then 3 
                                      when (Requisition.Approved = 1 and Requisition.AssessedDate is not null) then 7
                                      when Requisition.AssessedDate is not null then 6
                                      when (Requisition.ExecutedDate is not null or Requisition.AnswerSent = 1 or Requisition.AnswerDossierApprovedDate is not null) then 5
                                      when Requisition.SeenDate is not null then 4
                                      when Requisition.RejectedDate is not null then 8
                                      when Requisition.EditedAfterSentDate is not null then 2
                                      when Requisition.SentDate is not null then 1
                                      when Requisition.CreatedDate is not null then 0
                                      else NULL	
                                  END")]
        [ProtoMember(56)]
        public RequisitionStatusTypes? RequisitionStatusWhenBothSentAndApprovedIsRelevant { get; set; }

        /// <summary>
        /// RequisitionDeadline
        /// </summary>
        [Mapping(Field.Derived, Sql = "Requisition.deadLine")]
        [ProtoMember(57)]
        public DateTime? RequisitionDeadline { get; set; }

        /// <summary>
        /// RequisitionCreatedByOrganizationId
        /// </summary>
        [Mapping(Field.Derived, Sql = "select orgId from  membership where id = Requisition.createdByMembershipId")]
        [NonUIProperty]
        [ProtoMember(58)]
        public int? RequisitionCreatedByOrganizationId { get; set; }

        /// <summary>
        /// RequisitionCreatedByName
        /// </summary>
        [Mapping(Field.Derived, Sql = "select doctitle from doc where Id = Requisition.createdByDocId")]
        [ProtoMember(59)]
        public string RequisitionCreatedByName { get; set; }

        /// <summary>
        /// DossierDate
        /// </summary>
        [NonUIProperty, LogProperty]
        [ProtoMember(60)]
        public DateTime? DossierDate { get; set; }

        /// <summary>
        /// Gets or sets the letter date. If the dossier date is not available then it will take the first non-null of MailReceivedDate and MailSendDate.
        /// </summary>
        [Mapping(Field.Ignored)]
        public DateTime? LetterDate
        {
            // The letter date falls back to the received date and then the send date. The setter
            // writes only DossierDate, so after setting null the getter still returns a fallback
            // date.
            get { return DossierDate ?? MailReceivedDate ?? MailSendDate; }
            set { DossierDate = value; }
        }

        /// <summary>
        /// Document HasDocumentError
        /// </summary>
        [NonUIProperty]
        [Mapping(Field.Derived, Sql = @"
( isnull(( 
          select top 1 1 
            from node
            loop join documents on documents.NodeId=node.id and documents.active=1
            join documenterror on documents.documentid=DocumentError.Documentid
            where node.deleted is null and parentid=f2dossier.nodeid
), 0))
")]
        [ProtoMember(61)]
        public bool HasDocumentError { get; set; }


        /// <summary>
        /// Check if this is a private dossier, that is not a sent email
        /// </summary>
        [Mapping(Field.Ignored), NonUIProperty]
        public bool IsPrivate => ArchiveLocation == ArchiveLocationType.Private;


        /// <summary>
        /// Check if this is in the library, is not sent either
        /// </summary>
        [Mapping(Field.Ignored), NonUIProperty]
        public bool InLibrary => ArchiveLocation == ArchiveLocationType.Library;


        /// <summary>
        /// Is the dossier archived
        /// </summary>
        [Mapping(Field.Ignored), NonUIProperty]
        public bool InArchive => ArchiveLocation == ArchiveLocationType.Normal;


        /// <summary>
        /// Is the dossier archived and not DOR
        /// </summary>
        [Mapping(Field.Ignored), NonUIProperty]
        public bool InArchiveAndNotDeleted => InArchive && !IsBinned && !InCurrentUsersBin;

        /// <summary>
        /// Is the dossier binned / deleted
        /// </summary>
        [Mapping(Field.Ignored), NonUIProperty]
        public bool IsBinned => BinnedDate != null;

        /// <summary>
        /// Id of the currently current version of the dossier
        /// </summary>
        [NonUIProperty]
        [ProtoMember(66)]
        public long ActiveNodeId { get; set; }


        /// <summary>
        /// indicating that the current users can write to the dossier node, based on nodeAccessLookup
        /// </summary>
        [Mapping(Field.Derived, Sql = @"
ISNULL(
(select 
    CASE WHEN sum(Write) = count(*) THEN 1 ELSE 0 END
    FROM
    (
      select
        AccessDimension,
        isnull(max(CAST(Write as int)),0) Write
      from
      (
        SELECT AccessDimension, Write from nodeaccesslookup nal where nal.nodeid=F2Dossier.nodeId and nal.staffid=@staffid
        union
        -- access required to all AccessDimension used on node
        SELECT AccessDimension, 0 Write from nodeaccesslookup nal where nal.nodeid=F2Dossier.nodeId
        union
        SELECT AccessDimension, Write from nodeaccesslookupgroup nalg join EmployeeGroupLookup eg on eg.staffid=@staffid and eg.groupid=nalg.groupid  where nalg.nodeid=F2Dossier.nodeId
        union
        -- access required to all AccessDimension used on node
        SELECT AccessDimension, 0 Write from nodeaccesslookupGroup nal where nal.nodeid=F2Dossier.nodeId
        union
        select 0 AccessDimension, 1 Write where @staffid <= 0
        union
        select 1 AccessDimension, 1 Write  where @staffid <= 0
      ) UserDimensionAccessRights
      group by AccessDimension
    ) UserAccessRights
),0)")]
        [NonUIProperty]
        [ProtoMember(69)]
        public bool WriteAccessToDossier { get; set; }

        /// <summary>
        /// indicating that the current users has admin rights on some subnodes
        /// </summary>
        [Mapping(Field.Derived, Sql = @"ISNULL((select top 1 AdminSubnodes from dbo.AccessRights(f2dossier.NodeId, @Staffid)), 0)")]
        [NonUIProperty]
        [ProtoMember(70)]
        public bool HasDocumentWriteAccess { get; set; }

        /// <summary>
        /// The help status for a dossier case
        /// </summary>
        [Mapping(Field = Field.Simple, ColumnName = "FormalDossier")]
        [ProtoMember(72)]
        public bool CaseHelp { get; set; }

        /// <summary>
        /// True if we are allowed to create receiver registration for this dossier.
        /// Only related to sent mail scenarios
        /// </summary>
        [NonUIProperty]
        [ProtoMember(73)]
        public bool CreateReceiverRegistrations { get; set; }


        /// <summary>
        /// Dossier will sort on this date, available for chat datoe, reminder dates etc
        /// </summary>
        [Mapping(Field.Derived, Sql = "DossierLocation.SortDate")]
        [ProtoMember(74)]
        public DateTime? ListDate { get; set; }

        /// <summary>
        /// Personal deadline on a dossier
        /// </summary>
        [Mapping(Field.Derived, Sql = "personalLocation.Deadline")]
        [ProtoMember(75)]
        public DateTime? MyDeadline { get; set; }

        /// <summary>
        /// Unit's deadline on a dossier
        /// </summary>
        [Mapping(Field.Derived, Sql = "unitLocation.Deadline")]
        [ProtoMember(76)]
        public DateTime? MyUnitDeadline { get; set; }

        /// <summary>
        /// Deadline of the receiver registration
        /// </summary>
        [Mapping(Field.Derived, Sql = "isnull(receiverUnitRegParty.deadline, receiverEmployeeRegParty.deadline)")]
        [ProtoMember(77)]
        public DateTime? ReceiverRegistrationDeadlineDate { get; set; }

        /// <summary>
        /// Name of the receiver registration
        /// </summary>
        [Mapping(Field.Derived, Sql = "isnull(receiverUnitRegParty.Name, receiverEmployeeRegParty.Name)")]
        [ProtoMember(78)]
        public string ReceiverRegistrationName { get; set; }

        /// <summary>
        /// My personal flag id, null if none
        /// </summary>
        [NonUIProperty]
        [Mapping(Field.Derived, Sql = "personalFlag.id")]
        [ProtoMember(135)]
        public int MyFlagId { get; set; }

        /// <summary>
        /// My personal flag
        /// </summary>
        [Mapping(Field.Derived, Sql = "personalFlag.title")]
        [ProtoMember(79)]
        public string MyFlag { get; set; }

        /// <summary>
        /// Color of my personal flag
        /// </summary>
        [NonUIProperty, Mapping(Field.Derived, Sql = "personalFlag.RelatedColor"), ProtoMember(80)]
        public string MyFlagColor { get; set; }

        /// <summary>
        /// Priority of the personal flag
        /// </summary>
        [NonUIProperty]
        [Mapping(Field.Derived, Sql = "personalFlag.priority")]
        [ProtoMember(81)]
        public int? MyFlagPriority { get; set; }

        /// <summary>
        /// My unit's flag id, null if none
        /// </summary>
        [NonUIProperty]
        [Mapping(Field.Derived, Sql = "unitFlag.id")]
        [ProtoMember(82)]
        public int MyUnitFlagId { get; set; }

        /// <summary>
        /// My user's unit flag
        /// </summary>
        [Mapping(Field.Derived, Sql = "unitFlag.title")]
        [ProtoMember(83)]
        public string MyUnitFlag { get; set; }

        /// <summary>
        /// Color of my unit's flag
        /// </summary>
        [NonUIProperty, Mapping(Field.Derived, Sql = "unitFlag.RelatedColor"), ProtoMember(84)]
        public string MyUnitFlagColor { get; set; }

        /// <summary>
        /// Priority of my unit's flag
        /// </summary>
        [NonUIProperty, Mapping(Field.Derived, Sql = "unitFlag.priority")]
        [ProtoMember(85)]
        public int? MyUnitFlagPriority { get; set; }

        /// <summary>
        /// If true then the dossier was imported from email
        /// </summary>
        [NonUIProperty]
        [ProtoMember(86)]
        public bool IsImportedFromMail { get; set; }

        /// <summary>
        /// Get the user that binned the dossier as displaytitle
        /// </summary>
        [Mapping(Field.Derived, Sql = "SELECT docTitle from [user] where [user].StaffId = node.BinnedBy")]
        [ProtoMember(87)]
        public string BinnedByName { get; set; }

        /// <summary>
        /// The remind date for current user
        /// </summary>
        [NonUIProperty, Mapping(Field.Derived, Sql = "SELECT top 1 RemindDate from [F2Reminder] where dossierId=f2dossier.Nodeid and userId=@userDocId and dismissed is null order by remindDate desc")]
        [ProtoMember(88)]
        public DateTime? Reminder_RemindDate { get; set; }

        /// <summary>
        /// The Description in the remindDate for current user
        /// </summary>
        [NonUIProperty, Mapping(Field.Derived, Sql = "SELECT  top 1 Description from [F2Reminder] where dossierId=f2dossier.Nodeid and userId=@userDocId and dismissed is null  order by remindDate desc")]
        [ProtoMember(89)]
        public string Reminder_Description { get; set; }

        /// <summary>
        /// The snoozetime for the current user
        /// </summary>
        [NonUIProperty, Mapping(Field.Derived, Sql = "SELECT  top 1 SnoozeTime from [F2Reminder] where dossierId=f2dossier.Nodeid and userId=@userDocId and dismissed is null order by remindDate desc")]
        [ProtoMember(90)]
        public int? Reminder_SnoozeTime { get; set; }

        /// <summary>
        /// One char string telling whether dossier in archive, private or library
        /// </summary>
        [Mapping(Field.Ignored)]
        [NonUIProperty]
        public ArchiveLocationType ArchiveLocation
        {
            get
            {
                // A personal folder parent means private and a library folder parent means library.
                // Anything else, including an unloaded parent type, counts as the normal archive.
                if (ParentNodeType == (int)NodeTypes.PersonalFolder) return ArchiveLocationType.Private;
                else if (ParentNodeType == (int)NodeTypes.LibraryFolder) return ArchiveLocationType.Library;
                else return ArchiveLocationType.Normal;
            }
        }


        /// <summary>
        /// The file path of a sent email imported from a dossier file, in client only scenarios.
        /// If this is nessesary to load in server only fetched from database as a  part of stiching up the dossier from the node graph.
        /// </summary>
        [ProtoMember(91)]
        public string OriginalFilePath { get; set; }


        /// <summary>
        /// Optional id to the CaseDossierFolder in which the dossier is placed
        /// </summary>
        [ProtoMember(92)]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"select id from casedossierfolder where id = (select casedossierfolder_id from casedossierfolderfile where f2dossier_id = f2dossier.Nodeid)")]
        public long CaseFolderId { get; set; }


        #endregion

        #region Extension Related Properties

        /// <summary>
        /// Value of extension field Bool1
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"esd.Bool1")]
        [ProtoMember(148)]
        public bool? ExtensionDataBool1 { get; set; }

        /// <summary>
        /// Value of extension field Bool2
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"esd.Bool2")]
        [ProtoMember(149)]
        public bool? ExtensionDataBool2 { get; set; }

        /// <summary>
        /// Value of extension field Bool3
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"esd.Bool3")]
        [ProtoMember(150)]
        public bool? ExtensionDataBool3 { get; set; }

        /// <summary>
        /// Value of extension field Bool4
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"esd.Bool4")]
        [ProtoMember(151)]
        public bool? ExtensionDataBool4 { get; set; }

        /// <summary>
        /// Value of extension field Bool5
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"esd.Bool5")]
        [ProtoMember(152)]
        public bool? ExtensionDataBool5 { get; set; }


        /// <summary>
        /// Value of extension field Int1
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"esd.Int1")]
        [ProtoMember(153)]
        public int? ExtensionDataInt1 { get; set; }

        /// <summary>
        /// Value of extension field Int2
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"esd.Int2")]
        [ProtoMember(154)]
        public int? ExtensionDataInt2 { get; set; }

        /// <summary>
        /// Value of extension field Int3
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"esd.Int3")]
        [ProtoMember(155)]
        public int? ExtensionDataInt3 { get; set; }

        /// <summary>
        /// Value of extension field Int4
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"esd.Int4")]
        [ProtoMember(156)]
        public int? ExtensionDataInt4 { get; set; }

        /// <summary>
        /// Value of extension field Int5
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"esd.Int5")]
        [ProtoMember(157)]
        public int? ExtensionDataInt5 { get; set; }


        /// <summary>
        /// Value of extension field Text1
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"esd.Text1")]
        [ProtoMember(93)]
        public string ExtensionDataText1 { get; set; }

        /// <summary>
        /// Value of extension field Text2
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"esd.Text2")]
        [ProtoMember(94)]
        public string ExtensionDataText2 { get; set; }

        /// <summary>
        /// Value of extension field Text3
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"esd.Text3")]
        [ProtoMember(95)]
        public string ExtensionDataText3 { get; set; }

        /// <summary>
        /// Value of extension field Text4
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"esd.Text4")]
        [ProtoMember(96)]
        public string ExtensionDataText4 { get; set; }

        /// <summary>
        /// Value of extension field Text5
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"esd.Text5")]
        [ProtoMember(97)]
        public string ExtensionDataText5 { get; set; }

        /// <summary>
        /// Value of extension field Text6
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"esd.Text6")]
        [ProtoMember(98)]
        public string ExtensionDataText6 { get; set; }

        /// <summary>
        /// Value of extension field Text7
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"esd.Text7")]
        [ProtoMember(99)]
        public string ExtensionDataText7 { get; set; }

        /// <summary>
        /// Value of extension field Text8
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"esd.Text8")]
        [ProtoMember(100)]
        public string ExtensionDataText8 { get; set; }

        /// <summary>
        /// Value of extension field Text9
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"esd.Text9")]
        [ProtoMember(101)]
        public string ExtensionDataText9 { get; set; }

        /// <summary>
        /// Value of extension field Text10
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"esd.Text10")]
        [ProtoMember(102)]
        public string ExtensionDataText10 { get; set; }


        /// <summary>
        /// Value of extension field DateTime1
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"esd.DateTime1")]
        [ProtoMember(158)]
        public DateTime? ExtensionDataDateTime1 { get; set; }

        /// <summary>
        /// Value of extension field DateTime2
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"esd.DateTime2")]
        [ProtoMember(159)]
        public DateTime? ExtensionDataDateTime2 { get; set; }

        /// <summary>
        /// Value of extension field DateTime3
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"esd.DateTime3")]
        [ProtoMember(160)]
        public DateTime? ExtensionDataDateTime3 { get; set; }

        /// <summary>
        /// Value of extension field DateTime4
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"esd.DateTime4")]
        [ProtoMember(161)]
        public DateTime? ExtensionDataDateTime4 { get; set; }

        /// <summary>
        /// Value of extension field DateTime5
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"esd.DateTime5")]
        [ProtoMember(162)]
        public DateTime? ExtensionDataDateTime5 { get; set; }
        #endregion

        #region Requisition Related properties

        /// <summary>
        /// RequisitionReceiverName
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "select doctitle from doc where Id = Requisition.ReceiverDocId")]
        [ProtoMember(103)]
        public string RequisitionReceiverName { get; set; }

        /// <summary>
        /// RequisitionExecutorName
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "select doctitle from doc where Id = Requisition.ExecutorDocId")]
        [ProtoMember(104)]
        public string RequisitionExecutorName { get; set; }

        /// <summary>
        /// LastChatType
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "LastChat.ChatType")]
        [NonUIProperty]
        [ProtoMember(105)]
        public F2Chat.F2ChatTypes? LastChatType { get; set; }

        /// <summary>
        /// LastChatEntryDateTime
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "LastChat.TimeStamp")]
        [NonUIProperty]
        [ProtoMember(106)]
        public DateTime? LastChatEntryDateTime { get; set; }

        /// <summary>
        /// LastChatEntryUserName
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "LastChat.ChatEntryCreator")]
        [NonUIProperty]
        [ProtoMember(107)]
        public string LastChatEntryUserName { get; set; }

        /// <summary>
        /// OldRequisitionDeadline
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "OldRequisition.deadline")]
        [NonUIProperty]
        [ProtoMember(108)]
        public DateTime? OldRequisitionDeadline { get; set; }

        /// <summary>
        /// IsOldRequisitionCompleted
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "isnull(OldRequisition.isCompleted, 0)")]
        [NonUIProperty]
        [ProtoMember(109)]
        public bool IsOldRequisitionCompleted { get; set; }

        /// <summary>
        ///  HasTaskGuide
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "TaskGuide.Title")]
        [ProtoMember(110)]
        public string TaskGuideTypeName { get; set; }

        /// <summary>
        ///  HasTaskGuide
        /// </summary>
        [Mapping(Field.Ignored)]
        public bool HasTaskGuide => TaskGuideTypeName != null;

        /// <summary>
        ///  TaskGuideKey
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "TaskGuide.TaskGuideKey")]
        [ProtoMember(198)]
        public string TaskGuideKey { get; set; }

        /// <summary>
        ///  TaskGuideLocalize
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "TaskGuide.Localize")]
        [ProtoMember(199)]
        public bool TaskGuideLocalize { get; set; }

        /// <summary>
        /// Cached after the first successful lookup. A null result is not cached, and changing the
        /// task guide fields later does not refresh the title.
        /// </summary>
        private string _localizedTaskGuideTitle = null;
        /// <summary>
        ///  Title for the TaskGuide 
        /// </summary>
        [Mapping(Field.Ignored), NonUIProperty]
        public string LocalizedTaskGuideTitle
        {
            get
            {
                // The cache is checked first, so the task guide lookup runs only once.
                if (_localizedTaskGuideTitle != null) return _localizedTaskGuideTitle;
                // With no task guide name, null is returned without caching, so the check repeats
                // on each read.
                if (!HasTaskGuide) return null;
                // Localizes from the name, key and flag loaded with the dossier.
                _localizedTaskGuideTitle = TaskGuideUtility.Localize(TaskGuideTypeName, TaskGuideKey, TaskGuideLocalize);
                return _localizedTaskGuideTitle;
            }
        }

        /// <summary>
        /// RequisitionDescription
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "Requisition.Description")]
        [ProtoMember(111)]
        public string RequisitionDescription { get; set; }

        /// <summary>
        /// EndorsementDescription
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"SELECT top 1 Description 
                                      FROM Endorsement
                                     WHERE NodeId = f2dossier.Nodeid
                                     ORDER BY LastUpdated Desc")]
        [NonUIProperty]
        [ProtoMember(112)]
        public string EndorsementDescription { get; set; }

        /// <summary>
        /// LastModified
        /// </summary>
        [Mapping(Field.Derived, Sql = "DossierModified.LastModified")]
        [NonUIProperty]
        [ProtoMember(114)]
        public DateTime LastModified { get; set; }

        /// <summary>
        /// DocumentAccessType
        /// </summary>
        [ProtoMember(115)]
        public int? DocumentAccessType { get; set; }

        /// <summary>
        /// M4LimitationType
        /// </summary>
        [ProtoMember(116)]
        public int? M4LimitationType { get; set; }

        /// <summary>
        /// IsOutputManagerDispatch
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "ISNULL((SELECT TOP 1 1 FROM OutputManagerDispatchItem WHERE DossierNodeId = f2dossier.nodeId), 0)"), NonUIProperty]
        [ProtoMember(117)]
        public bool IsOutputManagerDispatch { get; set; }

        /// <summary>
        /// The actual output manager or digital mail message type of a message.
        /// 
        /// MOP messages can be output manager or digital mail, depending on the configuration.
        /// 
        /// M4 mails and NgDP messages have a specific type. 
        /// </summary>
        [NonUIProperty]
        [ProtoMember(118)]
        public ExternalMessageTypes ExternalMessageType { get; set; }

        /// <summary>
        /// RequisitionId (of the external systems, if this exists)
        /// 
        /// relates to either the dossier -> requisition -> externalrequisitionid
        /// 
        /// or
        /// 
        /// dossier -> dossierbehaviorcontainer -> NgdpMessageItem -> ngdpinnerrequisition -> ngdpexternalrequisitionid
        /// </summary>
        [NonUIProperty]
        [ProtoMember(119)]
        public long? ExternalRequisitionId { get; set; }

        /// <summary>
        /// If true then the dossier was imported from a scanned document
        /// </summary>
        [NonUIProperty]
        [ProtoMember(120)]
        public bool IsImportedFromScanner { get; set; }

        /// <summary>
        /// RequisitionTypesDisplayTitles
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "CASE\r\n                                      WHEN Requisition.Id IS NOT NULL\r\n                                      THEN dbo.GetRequisitionTypeListDisplayTitle(Requisition.Id)\r\n                                      ELSE NULL\r\n                                    END")]
        [ProtoMember(121)]
        public string RequisitionTypesDisplayTitles { get; set; }

        /// <summary>
        /// IsDigitalMailDispatch
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "ISNULL((SELECT TOP 1 1 FROM [DigitalMailDispatchItem] WHERE DossierNodeId = f2dossier.nodeId), 0)"), NonUIProperty]
        [ProtoMember(122)]
        public bool IsDigitalMailDispatch { get; set; }

        /// <summary>
        /// DeliveryType.
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"
SELECT ISNULL(DeliveryType, (CASE WHEN PlainMail=1 and SelectedLayout=0 and DeliveryType is null THEN 1
                                  WHEN SelectedLayout = 1 THEN 2
                                  WHEN SelectedLayout = 2 THEN 3
                                  WHEN SelectedLayout = 3 THEN 4
                                  ELSE 0
                             END))
  FROM [DossierBehaviorOptions]
 WHERE Dossier_NodeId = f2dossier.nodeId"), NonUIProperty]
        [ProtoMember(123)]
        public DeliveryTypes DeliveryType { get; set; }

        /// <summary>
        /// DigitalMailDispatchFailed
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"SELECT CASE WHEN ErrorMessage IS NULL THEN 0 ELSE 1 END
                                      FROM [DigitalMailDispatchItem]
                                     WHERE DossierNodeId = f2dossier.nodeId"), NonUIProperty]
        [ProtoMember(124)]
        public bool DigitalMailDispatchFailed { get; set; }

        /// <summary>
        /// NoteMessageForMe
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "LastNote.ChatText")]
        [NonUIProperty]
        [ProtoMember(126)]
        public string NoteMessageForMe { get; set; }

        /// <summary>
        /// LastNoteSeen
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "LastNote.ChatSeen")]
        [NonUIProperty]
        [ProtoMember(127)]
        public bool? LastNoteSeen { get; set; }

        /// <summary>
        /// HasNewNoteMessageForMe
        /// </summary>
        [Mapping(Field.Ignored), NonUIProperty]
        public bool HasNewNoteMessageForMe => LastNoteSeen != null && !LastNoteSeen.Value;

        /// <summary>
        /// LastNoteType
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "LastNote.ChatType")]
        [NonUIProperty]
        [ProtoMember(128)]
        public F2Chat.F2ChatTypes? LastNoteType { get; set; }

        /// <summary>
        /// LastNoteEntryDateTime
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "LastNote.TimeStamp")]
        [NonUIProperty]
        [ProtoMember(129)]
        public DateTime? LastNoteEntryDateTime { get; set; }

        /// <summary>
        /// LastNoteEntryUserName
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "LastNote.ChatEntryCreator")]
        [NonUIProperty]
        [ProtoMember(130)]
        public string LastNoteEntryUserName { get; set; }

        /// <summary>
        /// MostImportantNoteMessageChatId
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "LastNote.ChatId")]
        [NonUIProperty]
        [ProtoMember(131)]
        public long? MostImportantNoteMessageChatId { get; set; }

        /// <summary>
        /// NodeLockId
        /// </summary>
        [Mapping(Field.Derived, Sql = "select LockId from NodeLock where NodeId = F2Dossier.NodeId"), NonUIProperty]
        [ProtoMember(132)]
        public int? NodeLockId { get; set; }

        /// <summary>
        /// NodeIsLocked
        /// </summary>
        [Mapping(Field.Ignored), NonUIProperty]
        public bool NodeIsLocked => NodeLockId.HasValue;

        /// <summary>
        /// HasDossierDocument
        /// </summary>
        [NonUIProperty]
        [ProtoMember(136)]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"Select top 1 Documents.DocumentId from Documents 
                                                join Node on Node.id=Documents.NodeId 
                                                  where ParentId = F2Dossier.NodeId AND (F2DocumentType=1 or F2DocumentType=2) And Active=1")]
        public long? DossierDocumentId { get; set; }
        /// <summary>
        /// True when an active dossier document exists, that is document type 1 or 2, according to
        /// the mapped query.
        /// </summary>
        [Mapping(Field.Ignored), NonUIProperty] public bool HasDossierDocument => DossierDocumentId != null;

        /// <summary>
        /// RequisitionExecutedDate
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "Requisition.ExecutedDate")]
        [ProtoMember(137)]
        public DateTime? RequisitionExecutedDate { get; set; }

        /// <summary>
        /// RequisitionAnswerDossierSentDate
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "Requisition.AnswerDossierSentDate")]
        [ProtoMember(138)]
        public DateTime? RequisitionAnswerDossierSentDate { get; set; }

        /// <summary>
        /// IsInPersonalInbox
        /// </summary>
        [ProtoMember(139)]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "isnull((select 1 from DossierLocation where nodeid=f2dossier.nodeid and location=1 and docId= @userDocId),0)")]
        public bool IsInPersonalInbox { get; set; }

        /// <summary>
        /// IsOnPersonalDesktop
        /// </summary>
        [ProtoMember(140)]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "isnull((select 1 from DossierLocation where nodeid=f2dossier.nodeid and location=2 and docId= @userDocId),0)")]
        public bool IsOnPersonalDesktop { get; set; }

        /// <summary>
        /// IsInUnitInbox
        /// </summary>
        [ProtoMember(141)]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "isnull((select 1 from DossierLocation where nodeid=f2dossier.nodeid and location=1 and docId= @orgDocId),0)")]
        public bool IsInUnitInbox { get; set; }

        /// <summary>
        /// IsOnUnitDesktop
        /// </summary>
        [ProtoMember(142)]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "isnull((select 1 from DossierLocation where nodeid=f2dossier.nodeid and location=2 and docId= @orgDocId),0)")]
        public bool IsOnUnitDesktop { get; set; }

        /// <summary>
        /// ApprovalProcess
        /// </summary>
        [ProtoMember(143)]
        [NonUIProperty, Mapping(Field.Ignored)]
        public ApprovalProcessSearchDTO ApprovalProcess { get; set; }

        /// <summary>
        /// IsOnCase
        /// </summary>
        [Mapping(Field.Ignored), NonUIProperty]
        public bool IsOnCase => ParentNodeType == (int)NodeTypes.EsdhCase;

        /// <summary>
        /// True once the dossier has been sent: MarkAsSent stamps MailSendDate.
        /// </summary>
        [Mapping(Field.Ignored), NonUIProperty]
        public bool IsSent => MailSendDate.HasValue;

        /// <summary>
        /// CaseNodeId
        /// </summary>
        [Mapping(Field.Ignored), NonUIProperty]
        public long? CaseNodeId => !IsOnCase ? default(long?) : parentId;

        /// <summary>
        /// CaseFolder Title
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"select title from casedossierfolder where id = (select casedossierfolder_id from casedossierfolderfile where f2dossier_id = f2dossier.Nodeid)")]
        [ProtoMember(144)]
        public string CaseFolderTitle { get; set; }

        /// <summary>
        /// UnitsFlagAndDeadlines
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"select docid, Deadline, EnumTypeItems.Id, EnumTypeItems.Title, EnumTypeItems.RelatedColor, EnumTypeItems.[Priority] from UserDossierLocation left join EnumTypeItems on EnumTypeItems.id = UserDossierLocation.flag where (UserDossierLocation.deadline is not null or UserDossierLocation.flag is not null) and nodeid= F2Dossier.nodeId for xml path")]
        [ProtoMember(145)]
        public string UnitsFlagAndDeadlines { get; set; }

        /// <summary>
        /// UnreadStatusForUnits
        /// </summary>
        [Mapping(Field.Derived, Sql = @"SELECT DocId, Unread 
                                      FROM F2DossierUnread 
                                     WHERE DossierId = F2Dossier.NodeId
                                      AND EXISTS (SELECT 1 FROM OrganizationDetails WHERE F2DossierUnread.DocId = OrganizationDetails.OrganizationId) FOR XML PATH")]
        [ProtoMember(146)]
        public string UnreadStatusForUnits { get; set; }

        /// <summary>
        /// LocationsForUnits
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"select docid,max(case when x.location=1 then 1 else 0 end) inInbox,max(case when x.location=2 then 1 else 0 end) onDesktop from 
                                    (select * from DossierLocation
                                    where nodeid = F2Dossier.nodeId
                                    and exists (Select 1 From OrganizationDetails where DossierLocation.DocId = OrganizationDetails.OrganizationId) and location in (1,2)
                                    ) as x group by docid FOR XML PATH")]
        [ProtoMember(147)]
        public string LocationsForUnits { get; set; }

        /// <summary>
        /// RequisitionInternalDeadline
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "Requisition.internalDeadLine")]
        [ProtoMember(163)]
        public DateTime? RequisitionInternalDeadline { get; set; }


        /// <summary>
        /// CaseCopyId
        /// </summary>
        [ProtoMember(164)]
        public Guid? CaseCopyId { get; set; }


        /// <summary>
        /// HasCaseCopies
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "select(case when count(nodeid) > 1 then 1 else 0 end) hasCaseCopies from F2Dossier caseCopies where F2Dossier.CaseCopyId=caseCopies.CaseCopyId")]
        [ProtoMember(165)]
        public bool HasCaseCopies { get; set; }

        /// <summary>
        /// HasCurrentPublicDisclosurePDF
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "select TOP 1 1 from PublicDisclosure where ActiveDossier_NodeId = F2Dossier.NodeId")]
        [ProtoMember(166)]
        public bool HasCurrentPublicDisclosurePDF { get; set; }


        /// <summary>
        /// Used for the external message sender email address on gmail/outlook emails
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "senderParty.EMail"), NonUIProperty]
        [ProtoMember(167)]
        public string SenderEmail { get; set; }


        /// <summary>
        /// Used for the external message recipient (responsible) email address on gmail/outlook emails
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "isnull( caseWorkerParty.email, responsibleUnitParty.email)")]
        [ProtoMember(168)]
        public string ResponsibleEmail { get; set; }

        /// <summary>
        /// EmailReceivers
        /// </summary>
        [ProtoMember(169)]
        [NonUIProperty]
        public string AllRecivers { get; set; }

        /// <summary>
        ///  ProcessStepId
        /// </summary>
        [ProtoMember(170)]
        public int? ProcessStepId { get; set; }

        /// <summary>
        ///  TaskGuideKey
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "SELECT ProcessStepEnumTypeId from TaskGuide WHERE TaskGuide.Id = (select TaskGuide_Id from TaskGuideInstance where CaseNodeId = F2Case.nodeid) ")]
        [ProtoMember(171)]
        public string TaskGuideProcessStepEnumTypeId { get; set; }

        /// <summary>
        ///  NavigationUrl
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "SELECT NavigationUrl from NodeNavigationItem WHERE NodeNavigationItem.NodeId = F2Dossier.NodeId")]
        [ProtoMember(172)]
        public string NavigationUrl { get; set; }

        /// <summary>
        /// Set from the existence of a BOMDossier row. It gives the BOM icon top precedence and
        /// blocks editing the case number.
        /// </summary>
        [ProtoMember(173)]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "ISNULL((SELECT TOP 1 1 FROM BOMDossier WHERE NodeId = f2dossier.nodeId), 0)")]
        [NonUIProperty]
        public bool IsBOM { get; set; }


        /// <summary>
        /// True if the dossier is in the DOR of the user.
        /// </summary>
        [NonUIProperty]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"
SELECT ISNULL((SELECT TOP 1 1
                 FROM [DossierLocation]
                WHERE nodeId = f2dossier.nodeId
                  AND docId = @userDocId
                  AND location = 5), 0)"),
                  ProtoMember(174)]
        public bool InCurrentUsersBin { get; set; }

        /// <summary>
        /// Title of the last chat shown to the current user, taken from the LastChat join.
        /// </summary>
        [ProtoMember(175)]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "LastChat.ChatTitle"), NonUIProperty]
        public string LastChatTitle { get; set; }



        /// <summary>
        /// Title of the last note, taken from the LastNote join.
        /// </summary>
        [ProtoMember(176)]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "LastNote.NoteTitle"), NonUIProperty]
        public string LastNoteTitle { get; set; }

        /// <summary>
        /// Timestamp of the most recently updated endorsement. It is null when there are none.
        /// </summary>
        [ProtoMember(177)]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"SELECT top 1 LastUpdated 
                                    FROM Endorsement
                                    WHERE NodeId = f2dossier.Nodeid
                                    ORDER BY LastUpdated Desc"), NonUIProperty]
        public DateTime? LastEndorsementUpdateTime { get; set; }


        /// <summary>
        /// Return true if the dossier has an active document attachhment that are not the file of the active dossier doc and is not an email inline attachment 
        /// </summary>
        [ProtoMember(178)]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"(
    ISNULL((
      select top 1 1 x
        from node 
        join Documents on node.id=Documents.NodeId and active = 1 and F2DocumentType <> 1 and F2DocumentType <> 2 and F2DocumentType <> 6
        where parentId = esdhDossierBase.nodeid
          and nodeType = 4
          and node.deleted is null 
          and Documents.ContentDisposition not like '%inline;%'

      union

      select top 1 1 x
        from node 
        join Documents on node.id=Documents.NodeId and active = 1 and F2DocumentType <> 1 and F2DocumentType <> 2 and F2DocumentType <> 6
        where parentId = esdhDossierBase.nodeid 
          and nodeType = 4
          and node.deleted is null
          and Documents.ContentDisposition is null

      union

      select top 1 1 x
        from node
        where parentId = esdhDossierBase.nodeid 
        and nodeType = 25
        and node.deleted is null
      ), 0))"), NonUIProperty]
        public bool HasAttachment { get; set; }

        /// <summary>
        /// A status variant where only "answer sent" or "executed" counts as answered; the answer
        /// dossier's approval date is ignored. It is chosen when the setting is AnswerSent or
        /// missing.
        /// </summary>
        [ProtoMember(179)]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"Case 
                                      when Requisition.RetractedDate is not null then 3 
                                      when (Requisition.Approved = 1 and Requisition.AssessedDate is not null) then 7
                                      when Requisition.AssessedDate is not null then 6
                                      when (Requisition.ExecutedDate is not null or Requisition.AnswerSent = 1) then 5
                                      when Requisition.SeenDate is not null then 4
                                      when Requisition.RejectedDate is not null then 8
                                      when Requisition.EditedAfterSentDate is not null then 2
                                      when Requisition.SentDate is not null then 1
                                      when Requisition.CreatedDate is not null then 0
                                      else NULL	
                                  END")]
        public RequisitionStatusTypes? RequisitionStatusWhenOnlySentIsRelevant { get; set; }

        /// <summary>
        /// A status variant where only "executed" or "answer dossier approved" counts as answered;
        /// AnswerSent is ignored.
        /// </summary>
        [ProtoMember(180)]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = @"Case 
                                      when Requisition.RetractedDate is not null then 3 
                                      when (Requisition.Approved = 1 and Requisition.AssessedDate is not null) then 7
                                      when Requisition.AssessedDate is not null then 6
                                      when (Requisition.ExecutedDate is not null or Requisition.AnswerDossierApprovedDate is not null) then 5
                                      when Requisition.SeenDate is not null then 4
                                      when Requisition.RejectedDate is not null then 8
                                      when Requisition.EditedAfterSentDate is not null then 2
                                      when Requisition.SentDate is not null then 1
                                      when Requisition.CreatedDate is not null then 0
                                      else NULL	
                                  END")]
        public RequisitionStatusTypes? RequisitionStatusWhenOnlyApprovedIsRelevant { get; set; }

        /// <summary>
        /// Chooses one of the three precomputed SQL statuses according to the shared
        /// ExecuteOnAnswer setting. Any setting other than the two named values falls through to
        /// the approved-only variant.
        /// </summary>
        [Mapping(Field.Ignored)]
        public RequisitionStatusTypes? RequisitionStatus => RequisitionExecuteOnAnswerAction == ExecuteOnAnswerAction.AnswerSentOrApprovalApproved ? RequisitionStatusWhenBothSentAndApprovedIsRelevant : RequisitionExecuteOnAnswerAction == ExecuteOnAnswerAction.AnswerSent ? RequisitionStatusWhenOnlySentIsRelevant : RequisitionStatusWhenOnlyApprovedIsRelevant;

        /// <summary>
        /// The sender properties below feed the inputs to EsdhParty.CreateDisplayTitle in
        /// SenderDisplayTitle.
        /// </summary>
        [ProtoMember(181)]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "senderParty.telefax"), NonUIProperty]
        public string SenderTelefax { get; set; }

        [ProtoMember(182)]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "senderParty.contactperson"), NonUIProperty]
        public string SenderContactPerson { get; set; }

        [ProtoMember(183)]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "senderParty.web"), NonUIProperty]
        public string SenderWeb { get; set; }

        /// <summary>
        /// The ISNULL in the SQL maps a missing sender party to false instead of null.
        /// </summary>
        [ProtoMember(184)]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "ISNULL(senderParty.isOrganization,0)"), NonUIProperty]
        public bool SenderIsOrganization { get; set; }

        [ProtoMember(185)]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "ISNULL(senderParty.isDistributionList,0)"), NonUIProperty]
        public bool SenderIsDistributionList { get; set; }

        [ProtoMember(186)]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "senderParty.SentByName"), NonUIProperty]
        public string SenderSentByName { get; set; }

        [ProtoMember(187)]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "senderParty.SentByEmailAdress"), NonUIProperty]
        public string SenderSentByEmail { get; set; }

        [ProtoMember(188)]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "ISNULL(senderParty.registryProtectedAddress,0)"), NonUIProperty]
        public bool SenderProtectedAddress { get; set; }

        [ProtoMember(189)]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "senderParty.registryCPRStatusCode"), NonUIProperty]
        public string SenderCPRStatusCode { get; set; }

        [ProtoMember(190)]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "ISNULL(senderParty.isExternal,0)"), NonUIProperty]
        public bool SenderIsExternal { get; set; }

        /// <summary>
        /// Unlike the other sender flags, this has no ISNULL in SQL, so a missing sender party
        /// gives a null column for a non-nullable bool.
        /// </summary>
        [ProtoMember(191)]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "senderParty.IsInRegistry"), NonUIProperty]
        public bool SenderIsInRegistry { get; set; }

        /// <summary>
        /// Set by SetSupplementaryCaseWorkersDisplayTitle as names joined with "; ".
        /// </summary>
        [ProtoMember(192)]
        [NonUIProperty]
        public string SupplementaryCaseWorkerNames { get; set; }

        /// <summary>
        /// Reflects only the parent's, that is the case's, inheritance flag. HasAccessRestriction
        /// also considers the dossier's own flag.
        /// </summary>
        [Mapping(Field.Ignored)]
        public bool CaseHasAccessRestriction => !ParentAccessInherit;

        /// <summary>
        /// DocId of the sender party, from the senderParty join.
        /// </summary>
        [ProtoMember(193)]
        [Mapping(Field.Derived, Sql = "senderParty.DocId"), NonUIProperty]
        public int? SenderDocId { get; set; }

        /// <summary>
        /// Closure timestamp. It is not set by MarkAsSent, even when closeDossier is true.
        /// </summary>
        [ProtoMember(194)]
        public DateTime? ClosedDate { get; set; }

        /// <summary>
        /// Stored in the ClosedBy column. ClosedByUserName looks it up by userId.
        /// </summary>
        [ProtoMember(195)]
        [Mapping(ColumnName = "ClosedBy")]
        public int? ClosedByUserId { get; set; }

        /// <summary>
        /// The SQL returns an empty string instead of null when there is no closer.
        /// </summary>
        [ProtoMember(196)]
        [UIName("Closed By")]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "isnull((select docTitle from [user] where userId=F2Dossier.ClosedBy), '')")]
        public string ClosedByUserName { get; set; }

        /// <summary>
        /// Read from the received NgDP item for this dossier.
        /// </summary>
        [ProtoMember(197)]
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "select CanReply from NgDPReceivedItem where DossierNodeId = node.Id"), NonUIProperty]
        public bool NgDPCanReply { get; set; }

        /// <summary>
        /// MarkAsSent resets this to None. A value of Delayed switches the Output Manager icon.
        /// </summary>
        [ProtoMember(200)]
        public DispatchStatus? DispatchStatus { get; set; }

        /// <summary>
        /// Kept with DispatchStatus. It is not set in this class.
        /// </summary>
        [ProtoMember(201)]
        public Guid? DispatchRecallToken { get; set; }

        /// <summary>
        /// The check order is the icon precedence, and the first match wins. BOM and mail
        /// invitation outrank everything, and the approval process icon needs both a process and a
        /// license. Reordering the checks changes icons shown to users.
        /// </summary>
        [Mapping(Field.Ignored), NonUIProperty]
        public DossierIconTypes DossierIconType
        {
            get
            {
                // BOM has top precedence among the icons.
                if (IsBOM) return DossierIconTypes.BOM;
                if (IsMailInvitation) return DossierIconTypes.MailInvitation;
                // This is the only check that reads LicenseInformation, so the license service is
                // resolved lazily the first time an icon is computed.
                if (HasApprovalProcess && LicenseInformation.ApprovalProcessLicensed) return DossierIconTypes.ApprovalProcess;
                if (RequisitionType != RequisitionTypes.None) return DossierIconTypes.Requisition;
                if (!string.IsNullOrWhiteSpace(NavigationUrl)) return DossierIconTypes.TaskDossier;
                if (IsNgDP) return DossierIconTypes.NgDP;
                if (IsDigitalMail) return DossierIconTypes.DigitalMail;
                if (IsM4Mail) return DossierIconTypes.M4Mail;
                // Output Manager is checked before email, so a delivery type or dossier type of
                // Output Manager never shows the email draft or read icons.
                if (IsOutputManager)
                    return DispatchStatus == Common.DispatchStatus.Delayed
                        ? DossierIconTypes.DelayedOutputManager
                        : DossierIconTypes.OutputManager;
                // Email icons: unsent is a draft, and after sending the read state decides between
                // read and unread.
                if (IsEmail)
                {
                    if (!MailSendDate.HasValue) return DossierIconTypes.DossierDraft;
                    if (Unread == UnreadStatus.Read) return DossierIconTypes.DossierRead;
                    return DossierIconTypes.DossierUnread;
                }

                // Fallback icon for every dossier that matched no check above.
                return DossierIconTypes.DossierText;
            }
        }

        /// <summary>
        ///  Indicates that the dossier will be sent through Output Manager.
        /// </summary>
        [Mapping(Field.Ignored), NonUIProperty]
        public bool IsOutputManager
        {
            get
            {
                // `MailSendDate` check to determine if the wizard has been completed.
                return (MailSendDate != null && DossierType == DossierTypes.SendOutputManager) ||
                        DeliveryType == DeliveryTypes.OutputManager;
            }
        }

        /// <summary>
        /// Indicates that the dossier will be sent through NgDP.
        /// </summary>
        [Mapping(Field.Ignored), NonUIProperty]
        public bool IsNgDP => DeliveryType == DeliveryTypes.NgDP || DossierType == DossierTypes.SendNgDP || DossierType == DossierTypes.ReceivedNgDP;

        /// <summary>
        ///  Indicates that the dossier will be sent through Digital Mail.
        /// </summary>
        [Mapping(Field.Ignored), NonUIProperty]
        public bool IsDigitalMail
        {
            get
            {
                // `MailSendDate` check to determine if the wizard has been completed.
                return (MailSendDate != null && DossierType == DossierTypes.SendDigitalMail) ||
                        DeliveryType == DeliveryTypes.DigitalMail;
            }
        }

        /// <summary>
        /// Indicates that the dossier will be sent with email
        /// </summary>
        [Mapping(Field.Ignored), NonUIProperty]
        public bool IsEmail => DeliveryType == DeliveryTypes.Email;


        /// <summary>
        /// Indicates that the dossier will be sent by M4
        /// </summary>
        [Mapping(Field.Ignored), NonUIProperty]
        public bool IsM4Mail
        {
            get
            {
                // `MailSendDate` check to determine if the wizard has been completed.
                return (MailSendDate != null && DossierType == DossierTypes.SendM4Mail) ||
                        DeliveryType == DeliveryTypes.M4Mail;
            }
        }
        #endregion
    }
}
