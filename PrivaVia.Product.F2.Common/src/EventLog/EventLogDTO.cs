namespace PrivaVia.Product.F2.Common.EventLog
{
    /// <summary>
    /// This class contains the logged information for securitylog and clearninglog.
    /// TransactionId is only used by security log, but I have added it here since it is hard to log them into different places.
    /// </summary>
    public class EventLogDTO
    {
        /// <summary>
        /// Members have no explicit values, so each takes its position as its number. Inserting,
        /// removing or reordering a member shifts the number of every later member, which matters
        /// wherever the number is stored instead of EventLogTypeName. Regions and comments do not
        /// affect numbering.
        /// </summary>
        public enum EventLogTypes
        {
            #region General Events - used for both cLearningLog and F2Log

            /// <summary>
            /// Occurs when a party is fetch in F2 or PartySearch window
            /// </summary>
            PartyGet,

            /// <summary>
            /// Occurs when the PartySearch window is opened
            /// </summary>
            PartySearch,

            CPRSearch,
            CPRSearchResult,

            /// <summary>
            /// Occurs when the cLearningWindow is opened
            /// </summary>
            cLearningStarted,

            /// <summary>
            /// Occurs when a user is logged on to the system
            /// </summary>
            LoggedIn,

            ShowFamilyRelations,

            UploadPartyPicture,

            Submission,

            #endregion General Events - used for both cLearningLog and F2Log

            #region F2 Administration - F2Log

            #region Case Template

            /// <summary>
            /// Occurs when a case template is created
            /// </summary>
            CaseTemplateCreated,

            /// <summary>
            /// Occurs when a case template is updated
            /// </summary>
            CaseTemplateUpdated,

            /// <summary>
            /// Occurs when a case template is deleted
            /// </summary>
            CaseTemplateDeleted,

            #endregion Case Template

            #region Identity References

            /// <summary>
            /// Occurs when a cross reference was created
            /// </summary>
            IdentityReferenceCreated,

            /// <summary>
            /// Occurs when a cross reference was updated
            /// </summary>
            IdentityReferenceUpdated,

            /// <summary>
            /// Occurs when a cross reference was deleted
            /// </summary>
            IdentityReferenceDeleted,

            #endregion Identity References

            #region Case Operations

            /// <summary>
            /// A case was virtually deleted; rows still exist in the database
            /// </summary>
            CaseDeleted,

            /// <summary>
            /// A case was imported into the system
            /// </summary>
            CaseImported,

            #endregion Case Operations

            #region Trust Codes
            TrustCodeCreated,
            TrustCodeUpdated,
            #endregion

            #region Roles
            RolePrivilegeCreated,
            RolePrivilegeDeleted,
            #endregion

            #region Impersonation
            ImpersonationCreated,
            ImpersonationDeleted,
            #endregion

            #region Users
            UserCreated,
            UserUpdated,
            UserDeactivated,
            UserReactivated,
            #endregion

            #region Resource
            MissingResource, //Note that we do not really handle statistics registration for missing resource since the log is extensive
            #endregion

            #endregion F2 Administration - F2Log

            #region F2 Dossier Specific
            DossierSent,
            DossierRecalled,
            #endregion

            #region F2 Journal Case Specific
            ProgressCodeChanged,
            MembershipCreated,
            MembershipRemoved,
            #endregion

            #region F2 CPort Specific
            CPortFetchData,
            ShortLinkFetched,
            #endregion F2 CPort Specific

            #region Administrator Control Checker Settings
            CAPromptChanged,
            #endregion Administrator Control Checker Settings

            #region Administrator Control Checker
            AdministratorControlChanged,
            #endregion Administrator Control Checker

            #region Administrator Control - Approval

            /// <summary>
            /// Each _ApprovalStarted member is logged when an approval starts for the change named
            /// in front of it. The Cancelled, Resumed and Deleted members that follow log later
            /// steps of an approval.
            /// </summary>
            DeleteAdministratorApprovalTemplate_ApprovalStarted,
            UpdateAdministratorApprovalTemplate_ApprovalStarted,

            SetAdministratorControl_ApprovalStarted,
            RemoveUnitUnderAdminstratorControl_ApprovalStarted,
            RemoveRoleUnderAdminstratorControl_ApprovalStarted,
            RemovePrivilegeUnderAdminstratorControl_ApprovalStarted,

            CreateUser_ApprovalStarted,
            UpdateUser_ApprovalStarted,

            CreateRolePrivilege_ApprovalStarted,

            AdministratorApprovalCancelled,
            AdministratorApprovalResumed,
            AdministratorApprovalDeleted,

            RemoveOnBehalfOfControl_ApprovalStarted,
            AddOnBehalfOfControl_ApprovalStarted,
            CreateImpersonation_ApprovalStarted,

            /// <summary>
            /// Add new members after this one, so the numbers of all earlier members stay as they
            /// are.
            /// </summary>
            CreateSecurityGroup_ApprovalStarted,
            #endregion

        }

        /// <summary>
        /// Machine readable description of the event type
        /// </summary>
        public EventLogTypes EventLogType { get; set; }

        /// <summary>
        /// Human readable description of the event
        /// </summary>
        public string Description { get; set; }
    }
}
