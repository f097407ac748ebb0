/*
 * Contract for meeting data operations: creating and deleting forums and meetings, placing
 * dossiers in buckets identified by long ids, moving them between buckets, copying agenda items
 * and parties, generating agenda and minutes drafts, and requesting that a meeting be closed.
 * Optional parameters default to null or false, so callers may pass only the required ids.
 */
using PrivaVia.F2;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.MeetingOrganizer {
    public interface IMeetingRepository {
        /// <summary>
        /// The plural and singular forms take the same bucket id and the same optional comment,
        /// which defaults to null.
        /// </summary>
        void AddDossiersToMeeting(List<long> dossierIds, long meetingDossierBucketId, string comment = null);
        void AddDossierToMeeting(long dossierId, long meetingDossierBucketId, string comment = null);
        void AddMeetingDossiersToBucket(List<MeetingDossier> meetingDossiers, long meetingDossierBucketId, bool selectedDocumentsUpdated = false);
        void CopyAgendaItemToMeeting(long sourceAgendaItemId, long destinationMeetingId, bool deleteSource);
        void CopyMeetingParties(long sourceCaseNodeId, long destCaseNodeId);
        Meeting CreateMeeting(Meeting meeting, long? templateId, int? journalPlanCode = null, List<int> actionCodes = null, int? disposalCode = null, List<KeyWord> keywords = null);
        MeetingForum CreateMeetingForum(MeetingForum meetingForum);
        void DeleteMeeting(long meetingId);
        void DeleteMeetingForum(MeetingForum forum);
        DossierForAgendaPdfDTO GenerateAgendaDraft(long meetingId, bool addAnnexes, bool addMailInfo);
        DossierForMinutesPdfDTO GenerateMinutesDraft(long meetingId, bool addAnnexes, bool addMailInfo, bool placeOnNewAgendaItem, bool generateOnlyPdfWithAllAgendaItems = false);
        List<int?> GetClosedMeetingYearsForMeetingForum(long meetingForumId);
        Meeting GetMeetingByCase(long caseNodeId);
        /// <summary>
        /// Overloaded by argument: a bool returns a list of forums, while a long id returns one
        /// forum.
        /// </summary>
        List<MeetingForum> GetMeetingForums(bool forAdministration);
        MeetingForum GetMeetingForums(long id);
        List<Meeting> GetMeetings(long forumId, long? parentMeetingId, MeetingIncludeArguments includeArgs);
        MeetingStatistics GetMeetingStatisticsForDossier(long dossierId);
        Meeting LoadAdditionalMeetingData(Meeting meeting, MeetingIncludeArguments includeArgs);
        /// <summary>
        /// The three moves differ in input: dossier ids between two given buckets, a whole source
        /// bucket named only by its id, and meeting dossier ids rather than dossier ids into one
        /// bucket.
        /// </summary>
        void MoveDossiersFromBucketToBucket(List<long> dossierIds, long oldBucketId, long newBucketId);
        void MoveMeetingDossiersFromBucketToBucket(long oldBucketId, long newBucketId);
        void MoveMeetingDossiersToBucket(List<long> meetingDossierIds, long bucketId);
        void RemoveMeetingDossiersFromMeetingModule(List<long> dossierIds);
        RequestCloseMeetingResult RequestCloseMeeting(long meetingId);
        MeetingForum UpdateMeetingForum(MeetingForum forum);
    }
}
