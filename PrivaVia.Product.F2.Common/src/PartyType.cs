using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Tagversion of PrivaVia.Database.F2Connection.PartyType with an extended description attribute
    /// </summary>
    [TypeConverter(typeof(EnumLocalizer))]
    public enum PartyType
    {
        /// <summary>
        /// Values mirror the database party type and are stored, so existing numbers must never be
        /// reused or changed.
        /// </summary>
        AdditionalUnit = 0,
        ResponsibleUnit = 1,
        CaseWorker = 2,
        Sender = 3,
        Receiver = 4,
        CopyTo = 5,
        ReceiverRegistration = 6,

        // Used for Departmental printouts
        IntroductionUnit = 7,
        IntroductionDep = 8,
        IntroductionDepartement = 9,
        IntroductionMinister = 10,

        SpecificSender = 11,
        SpecificReceiver = 12,
        AdditionalCaseWorker = 13,
        InvolvedParty = 14,
        Creator = 15,
        BCCReceiver = 16,
        /// <summary>
        /// Number 18 is skipped between ChatParticipant and DossierAccessTypeRepresentation. New
        /// members must not take it without checking stored data.
        /// </summary>
        ChatParticipant = 17,

        #region Dossier Access

        //For handling multiple users
        DossierAccessTypeRepresentation = 19,

        #endregion

        #region OnBehalfOf
        OnBehalfOfDepHead = 20,
        OnBehalfOfMinister = 21,
        AdditionalIntroductionUnit = 22,
        #endregion


        /// <summary>
        /// Members are grouped by region, not by number, so the next free value is 57.
        /// </summary>
        IntroductionObserver = 23,

        #region Requisition types
        Requisitioner = 24,
        Executor = 25,
        #endregion

        Approver = 26,
        PrimaryParty = 27,
        MeetingParticipant = 28,
        MeetingStakeholder = 29,
        Observer = 30,
        MeetingAbsentee = 31,

        ApprovalInfoRecipient = 32,
        MeetingExternalStakeholder = 33,
        ReplyTo = 34,

        ActiveDocumentEditor = 35,

        NoteParticipant = 36,

        #region Types that the server's party handling names (node lock, inbox, matching, filters)
        CitizenCustomerCenter = 37,
        FointCitizenAction = 38,
        FointWorkplaceAction = 39,
        FointAction = 40,
        Organization = 41,
        ExternalPerson = 42,
        InternalPerson = 43,
        TrustedUnitFromMail = 44,
        Applicant = 45,
        CaseSupervisor = 46,
        Person = 47,
        Hidden = 48,
        CoverNoteRecipient = 49,
        // The external-only pendants of a matched receiver and sender.
        RecipientExternal = 50,
        ExternalOnly = 51,
        CompletionCopyRecipient = 52,
        EksternErstatningsmodtager = 53,
        EksternAfsender = 54,
        User = 55,
        #endregion
        Other = 56,
        // Copied with a dossier (DossierHelper.GetCopyDossierPartyTypes).
        Gruppe = 57,
        PartyMail = 58,
        PartyMailAddress = 59,
        PartyTdcDialog = 60,
        PartyTdcThread = 61,
        PartyPhone = 62,
        PartyLegacyCase = 63,
        PartyCaseworker = 64,
        Egentlig = 65,
        // Preferred over ResponsibleUnit as the responsible in dossier merge data.
        CaseResponsible = 66,
        // Values from 80 up, so they stay clear of the members other areas add from 57.
        // An external user who collaborates through a share link (CShare).
        CollaborationUser = 80,
        CaseEmployeeMajor = 81,
        CasePersonalResources = 82,
    }
}
