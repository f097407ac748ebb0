namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Tools introducing nodes, delivers the type given in this enum when the js-call. For a description of the convert-tools
    /// please refer to each sections in the the IntroductionWizard.
    /// See meta data to find this value for 
    /// - Create dossier: StructuredCasePdfGenerator
    /// - Create dossier and attach to existing: StructuredCasePdfGenerator
    /// - Add document to dossier: StructuredCasePdfGenerator
    /// More to come in other areas (sharepoint): Publiker (import): FolderImport
    /// </summary>    
    public enum NodeInfoTypes
    {
        /// <summary>
        /// Case- or dossier-creation
        /// </summary>
        SupplCaseWorker,
        /// <summary>
        /// Send a mail or a multiple set of mails from F2
        /// </summary>
        SendMail,
        /// <summary>
        /// Import a folder of documents from the disk using filesystem watcher
        /// </summary>
        FolderImport,
        /// <summary>
        /// Import an e-mail with attachments from Outlook (F25) through the F25 addin
        /// </summary>
        MailImport,
        /// <summary>
        /// Create a pdf-document based on a predefined xml and docx (F2 web service)
        /// </summary>
        PDFGenerator,
        /// <summary>
        /// Other channels
        /// </summary>
        Other,
        /// <summary>
        /// Addition of unit-attachments
        /// </summary>
        SupplUnit,
        /// <summary>
        /// Distributes a dossier to a client
        /// </summary>
        DossierSend,
        /// <summary>
        /// Case attached based on a specialq list of approvers
        /// </summary>
        Approver,
        /// <summary>
        /// The NodeInfo was the result of a dispatch to the ITIRIS system
        /// </summary>
        OutputManagerDispatch,
        /// <summary>
        /// Approver that was created under another approver
        /// </summary>
        OnBehalfOfApprover,

        /// <summary>
        /// Document created by digital emails
        /// </summary>
        DigitalMail,

        /// <summary>
        /// BOM
        /// </summary>
        SendToBOM,

        /// <summary>
        /// F2AntiVirusScannerService (Error document that is uploaded when virus is detected)
        /// </summary>
        F2AntiVirusScannerService,

        /// <summary>
        /// Requisition
        /// </summary>
        Requisition,
        /// <summary>
        /// F2RestAntiVirusScanner (Error document that is uploaded when virus is detected)
        /// </summary>
        F2RestAntiVirusScanner,
        /// <summary>
        /// Undocumented channel type. Members have no explicit values, so new ones must go at the
        /// end to keep stored numbers.
        /// </summary>
        NgDP,

        /// <summary>
        /// CShare
        /// </summary>
        CShare,

        /// <summary>
        /// Warning about a failed operation on the node
        /// </summary>
        Warning,

        /// <summary>
        /// Distributed requisition
        /// </summary>
        DistributedRequisition,

        /// <summary>
        /// A unit was added as return to for a requisition
        /// </summary>
        HandleRequisitionReturnToUnit,

        /// <summary>
        /// A user was added as return to for a requisition
        /// </summary>
        HandleRequisitionReturnToUser,

        /// <summary>
        /// Reminder of a todo
        /// </summary>
        ReminderTodo,

        /// <summary>
        /// Failures that mark a dossier's delivery as failed (DossierService.HasDossierDeliveryFailed)
        /// </summary>
        SendDossierFailed,
        DossierMoved,
        PostDeliveryChannelDispatchFailed,
        PostDeliveryChannelRegistrationFailed,
        M4MailBackgroundProcessingFailed,
        DocumentManagerIntentFailed,

        /// <summary>
        /// The dossier was updated. Cleared for the user when the dossier is opened.
        /// </summary>
        Dossier,

        /// <summary>
        /// The user became caseworker and has not read the dossier yet. Cleared when it is opened.
        /// </summary>
        StartCaseworkerRead,

        /// <summary>
        /// No update type (NG10). Cleared when the dossier is opened.
        /// </summary>
        None,

        /// <summary>
        /// The dossier was changed from Exchange. Cleared when the dossier is opened.
        /// </summary>
        ExchangeChange,

        /// <summary>
        /// Organization-wide notice on a case and its dossier. Cleared when the dossier is opened.
        /// </summary>
        CaseAndDossier,
        /// <summary>
        /// Shown to every reader of the node, whatever DocId it is stored with
        /// </summary>
        Alert,
        // Notations kept for a party on the node, one type per party kind
        EmployeeMajor,
        Organization,
        PersonalResource
    }
}
