using System;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Node types from privaVia.EDBM
    /// </summary>
    [Serializable]
    public enum NodeTypes
    {
        /// <summary>
        /// Root node of all root nodes
        /// </summary>
        Root = 0,
        /// <summary>
        /// Folder
        /// </summary>
        Folder = 3,
        /// <summary>
        /// Container
        /// </summary>
        Document = 4,
        /// <summary>
        /// (Normal) folder 
        /// </summary>
        StandardFolder = 9,
        /// <summary>
        /// Element of the Personal Top Level Folder (=Home Node) hierarchy<br/>
        /// 	(only for place holding)<br/>
        /// </summary>
        PersonalTopFolder = 10,
        /// <summary>
        /// User unspecific, not targetable element of the<br/>
        /// 	Personal Top Level Folder (=Home Node) hierarchy<br/>
        /// </summary>
        PersonalFolder = 11,
        /// <summary>
        /// Link to document of node
        /// </summary>
        DocumentLink = 12,
        /// <summary>
        /// F2 1: Case
        /// </summary>
        EsdhCase = 13,
        /// <summary>
        /// F2 2: Dossier (Sag)
        /// </summary>
        EsdhDossier = 14,
        /// <summary>
        /// F2 3: Organisation folder
        /// </summary>
        EsdhOrganizationFolder = 15,
        /// <summary>
        /// F2 4: Distributions list
        /// </summary>
        EsdhMailListFolder = 16,
        /// <summary>
        /// F2 8: Draft folder
        /// </summary>
        EsdhDraftFolder = 17,
        /// <summary>
        /// Unused: F2 9: Committee
        /// </summary>
        EsdhCommittee = 18,
        /// <summary>
        /// F2 10: Committee Meeting 
        /// </summary>
        EsdhCommitteeMeeting = 19,
        /// <summary>
        /// F2 10: Committee Meeting Item
        /// </summary>
        EsdhAgendaItem = 21,
        /// <summary>
        /// Unused: F2 11: Template folder
        /// </summary>
        EsdhTemplateFolder = 22,
        /// <summary>
        /// F2 12: Library folder
        /// </summary>
        LibraryFolder = 23,
        /// <summary>
        /// F2 13: Binned
        /// </summary>
        BinnedFolder = 24,
        /// <summary>
        /// F2 14: Attached dossier
        /// </summary>
        AttachedDossier = 25,
        /// <summary>
        /// Holds personal annotation files. All files in this folder(when this folder is shared recursively)
        /// will be removed when the object is removed.
        /// </summary>
        PersonalAnnotationsFolder = 26,
        /// <summary>
        /// F2 Eengang (CPort) new report configuration
        /// </summary>
        CPortReportConfiguration = 27,
        /// <summary>
        /// F2 Eengang (CPort)
        /// </summary>
        CPortTopNode = 28,
        Registry = 29,
        InternalReceivedArchive = 30,
        ExternalReceivedArchive = 31,
        MailTask = 32,
        EmployeesFolder = 33,
        RolesFolder = 34,
        BackofficeMembershipDistributionGroupsFolder = 35,
        /// <summary>
        /// Delivered NemSMS
        /// </summary>
        NemSMSDelivered = 37,
    }
}
