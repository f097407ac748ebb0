/*
 * Maps the numeric error codes of an e-Boks dispatch to named members, each with a user-facing
 * text held in a Description attribute. Every value is set explicitly, so a received integer maps
 * to a member by number alone, and moving members around in the source changes nothing. All
 * members except UnknownEndUser carry the same generic retry message, so a Description lookup
 * yields a specific text only for the recipient-not-registered case. The values fall into groups
 * by thousand: one at 1000, then runs in the 2000s, 3000s, 4000s and 6000s, with nothing in the
 * 5000s.
 */
using System.ComponentModel;

namespace DigitalMail.Server.DataObjects
{
    /// <summary>
    /// With no base type given, the values are int. Casting a number that has no member, such as
    /// 4058, still succeeds but yields an unnamed value: Enum.IsDefined returns false, ToString
    /// returns just the digits, and no field or Description can be found for it. Code that turns a
    /// received code into text therefore has to handle that case.
    /// </summary>
    public enum EboksErrorCode
    {
        #region e-Boks error codes

        /// <summary>
        /// Two members must not share a number: C# accepts it, but ToString and name lookups for
        /// that number would then return only one of them, and which one is not defined.
        /// ServerError is the only member in the 1000s, so a test such as code / 1000 == 1 matches
        /// it alone.
        /// </summary>
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        ServerError = 1000,
        /// <summary>
        /// Because the Description text is the same here and on almost every other member, anything
        /// that shows only the description loses which code occurred. The member name or number is
        /// needed to tell, for example, XmlInvalid (2001) from ServerError (1000). The 2000s run
        /// covers 2001 to 2003 only, with no member at 2000.
        /// </summary>
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        XmlInvalid = 2001,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        MaxLimitForDataExceeded = 2002,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        ServiceMessageContainsMoreCharactersThanPermitted = 2003,

        /// <summary>
        /// The 3000s run is contiguous from 3000 to 3010, eleven members in all. By their names,
        /// these cover access, certificate and system setup refusals rather than errors in the
        /// message content.
        /// </summary>
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        NoAccess = 3000,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        StatedSystemIdIsNotExpectedSystemType = 3001,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        NoRightToCallTheOperation = 3002,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        CertificateMissingInRequest = 3003,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        CertificateIsInvalid = 3004,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        TheSystemIsNotSetUpForREST = 3005,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        TheSystemIsNotSetUpForSMIME = 3006,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        XOnBehalfOfHeaderIsRequiredForThisCall = 3007,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        TheEndUserIsNotADocumentBoxRecipientAndDoesNotHaveAccess = 3008,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        TheEndUserIsNeitherAServiceRecipientNorADocumentBoxRecipient = 3009,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        OperationCalledInInvalidTimeframe = 3010,

        /// <summary>
        /// The 4000s run, from 4000 to 4086, has gaps: 4001, 4002, 4004, 4006, 4009, 4014, 4015,
        /// 4058, 4077 to 4079 and 4081 to 4085 have no member, so those numbers cast to unnamed
        /// values.
        /// </summary>
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        ErrorInInput = 4000,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        UnknownAppendixId = 4003,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        DefaultContentTypeNotSetUpOnSystem = 4005,
        /// <summary>
        /// UnknownEndUser (4007) is the only member whose Description differs from the generic
        /// text. It tells the user the recipient is not registered for e-Boks instead of asking
        /// them to retry or contact the administrator. Editing this text changes the one specific
        /// message the enum offers.
        /// </summary>
        [Description("Recipient not registered for e-Boks")]
        UnknownEndUser = 4007,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        NumberOfAttachmentsIllegal = 4008,
        /// <summary>
        /// UnknownMessageID (4010) and InvalidFormatOnMessageID (4026) split a bad message ID into
        /// not found versus malformed. A similar split between bad format and bad value exists for
        /// CVR (4024 and 4043), and start and end dates are split into missing (4038, 4039) versus
        /// badly formatted (4045, 4046).
        /// </summary>
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        UnknownMessageID = 4010,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        UnknownAttachmentID = 4011,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        UnknownContentType = 4012,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        UnknownSubscriptionGroup = 4013,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        UnknownPostbox = 4016,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        UnknownPostboxSubject = 4017,
        /// <summary>
        /// By their names, NeitherCprNorCvrGiven (4018) and BothCprAndCvrGiven (4019) are the two
        /// ways a request breaks the rule that exactly one of CPR or CVR identifies the recipient.
        /// Both still show the generic text, so only the number says which side failed.
        /// </summary>
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        NeitherCprNorCvrGiven = 4018,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        BothCprAndCvrGiven = 4019,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        DialogueThreadInIncorrectFormat = 4020,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        UnknownDialogueThread = 4021,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        RetrievalSystemSetUpToRetrieveFromIntray = 4022,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        RetrievalSystemSetUpToEmptyPostbox = 4023,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        InvalidCvrFormat = 4024,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        SharedPublicPortalExpectsIndicationOfAuthority = 4025,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        InvalidFormatOnMessageID = 4026,
        /// <summary>
        /// Field names embedded in member names, such as MobilNummer and EpostAdresse here or
        /// MyndighedTilmeldtIndikator at 4048, are kept as written. Renaming a member changes its
        /// ToString and Enum.Parse text but not its number.
        /// </summary>
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        SpecifyAtLeastOneOfTheFieldsMobilNummerEpostAdresseFoerste = 4027,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        ResponsePostboxMustBeProvidedWhenResponseTypeIsSetToState = 4028,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        NoReceiptListAvailable = 4029,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        UnknownReceiptListID = 4030,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        SubscriptionListNotSetUpForSystem = 4031,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        UnknownSubscriptionListID = 4032,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        UnknownSublistID = 4033,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        ListHasBecomeObsoleteStartFromTheBeginning = 4034,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        ListNotAvailable = 4035,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        ReceiptIsNotPossibleForCompleteLists = 4036,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        TheRegisterHasNotPurchasedAccessToEndUserLists = 4037,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        StartDateMissingRequiredSearchParameters = 4038,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        EndDateMissingRequiredSearchParameters = 4039,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        NonSubscribedInvalidFormat = 4040,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        AuthorityInvalidFormat = 4041,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        InvalidCpr = 4042,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        InvalidCvr = 4043,
        /// <summary>
        /// Like 4019, this member names a case where two request fields must not both be given,
        /// here ContentType and RegistrationGroup.
        /// </summary>
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        ContentTypeAndRegistrationGroupCannotBeSpecifiedSimultaneously = 4044,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        StartDateInvalidFormat = 4045,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        EndDateInvalidFormat = 4046,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        UnknownEndUserListID = 4047,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        SpecificallyOneOfTheFieldsMyndighedTilmeldtIndikatorAndAlleMyndighederTilmeldtIndikatorMustBeCompleted = 4048,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        TheRegisterHasNotBeenSetUpToReceiveEndUserLists = 4049,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        NeitherVedhaeftningNavnOrFilformatNavnMustBeCompletedForAnAttachmentThatRefersToAnAppendix = 4050,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        TheFieldSlutbrugerNavnMustBeCompleted = 4051,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        ContentDataMissingForSendingAttachment = 4052,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        MaterialNotConnectedToSystem = 4053,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        AttachmentsMayNotHaveSameName = 4054,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        RejectedDueToVirus = 4055,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        InvalidSubscriptionGroup = 4056,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        InvalidCharacterInAttachmentName = 4057,
        /// <summary>
        /// MaterialNotFound sits at 4059 because 4058 has no member; the numbers follow the codes
        /// themselves, not the position in this list.
        /// </summary>
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        MaterialNotFound = 4059,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        CustomerNotFound = 4060,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        SameAppendixIsStatedSeveralTimes = 4061,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        DocumentNotOwnedByCustomer = 4062,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        DeadlineNotStated = 4063,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        SubjectDoesNotBelongToThePostboxProvided = 4064,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        AppendixNumberStatedIsNotFoundOrDoesNotBelongToTheCustomer = 4065,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        ServiceMessageCannotHaveAppendixOrAttachment = 4066,
        /// <summary>
        /// The limit of 10 appears only in the name NumberOfAppendicesAndAttachmentsMax10InAll; the
        /// enum carries the name and the number 4067, not any check of the count. The 50 characters
        /// at 4071 and the 5 days at 6004 are likewise only words in a name.
        /// </summary>
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        NumberOfAppendicesAndAttachmentsMax10InAll = 4067,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        DispatchTimeCannotBeChangedWhenUserIsNotSubscribedToTheMaterial = 4068,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        AttachmentContainsInvalidName = 4069,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        UnknownSystemNumber = 4070,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        TheFieldMeddelelsesTitelTekstContainsMoreThan50Characters = 4071,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        ARegisterCannotCancelRegistrationGroupsContainingMessages = 4072,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        InvalidEmail = 4073,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        InvalidUseOfAutoTitelInTitelfelt = 4074,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        InvalidFormatOnAutoTitel = 4075,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        SystemIsSetUpForPush = 4076,
        /// <summary>
        /// Values jump from 4076 to 4080 and then to EndUserExempt at 4086, the highest code in the
        /// 4000s, so a range check that stops at 4076 would miss both.
        /// </summary>
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        ForTheEndUserToSubscribeToNemSMSTheyMustHaveProvidedAMobileNumber = 4080,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        EndUserExempt = 4086,

        /// <summary>
        /// The 6000s run starts at 6001 and ends at 6004 with no 6000. No member exists between
        /// 4086 and 6001, so any 5000s code falls outside the enum.
        /// </summary>
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        ItIsNotPossibleToMakeUpdatesTheMessageHasBeenSent = 6001,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        StorageFolderNotSetUp = 6002,
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        EndUserNotRegisteredForContentType = 6003,
        /// <summary>
        /// A member added after this one needs its own Description attribute, since a reflection
        /// lookup for DescriptionAttribute on a member without one returns null rather than the
        /// generic text.
        /// </summary>
        [Description("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.")]
        DispatchDateMustBeNoMoreThan5DaysAhead = 6004,

        #endregion
    }
}
