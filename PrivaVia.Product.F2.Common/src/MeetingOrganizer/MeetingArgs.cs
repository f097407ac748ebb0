/*
 * Gathers the argument and result classes for meeting, agenda, minutes, bucket and PDF operations.
 * Each is a plain holder with public fields set by object initializers, and unset fields keep
 * their defaults: null for references and nullables, 0 for numbers, false for flags.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.MeetingOrganizer
{
    /// <summary>
    /// Base for argument classes that carry include options, which GetMeetingsArgs and
    /// LoadAdditionalMeetingDataArgs inherit.
    /// </summary>
    public class MeetingBaseArgs
    {
        public MeetingIncludeArguments IncludeArgs;
    }

    /// <summary>
    /// Beyond the meeting itself, carries an optional template id plus optional journal plan,
    /// action, disposal codes and keywords.
    /// </summary>
    public class CreateMeetingArgs
    {
        public Meeting Meeting;
        public long? TemplateId;
        public int? JournalPlanCode;
        public List<int> ActionCodes;
        public int? DisposalCode;
        public List<KeyWord> Keywords;
    }

    public class UpdateMeetingArgs
    {
        public Meeting Meeting;
    }

    public class DeleteMeetingArgs
    {
        public long MeetingId;
    }

    /// <summary>
    /// Both lookup keys are nullable, so either a meeting id or a case node id can be given. It
    /// declares its own IncludeArgs instead of inheriting MeetingBaseArgs.
    /// </summary>
    public class GetMeetingArgs
    {
        public long? MeetingId;
        public long? CaseNodeId;
        public MeetingIncludeArguments IncludeArgs;
    }
    
    public class GetMeetingsArgs : MeetingBaseArgs
    {
        public long MeetingForumId;
    }

    public class GetMeetingStatisticsForDossierArgs
    {
        public long DossierId;
    }

    public class CreateDossierForAgendaPdfArgs
    {
        public long MeetingId;
        public bool AddAnnexes;
        public bool AddMailInfo;
    }

    /// <summary>
    /// Returns node ids for two variants, one over all agenda items and one over only open items,
    /// plus a list of messages for documents without a PDF.
    /// </summary>
    public class DossierForAgendaPdfDTO
    {
        public long DossierNodeId_AllAgendaItems;
        public long DossierNodeId_OnlyOpenAgendaItems;
        public long DocumentNodeId_AllAgendaItems;
        public long DocumentNodeId_OnlyOpenAgendaItems;
        public List<string> DocsWithoutPdfMsg;
    }

    public class LoadAdditionalMeetingDataArgs : MeetingBaseArgs
    {
        public Meeting Meeting;
    }

    public class MoveAgendaItemToOtherMeetingArgs
    {
        public AgendaItem AgendaItem;
        public long MeetingId;
    }

    /// <summary>
    /// Extends the agenda PDF options with PlaceOnNewAgendaItem and
    /// GenerateOnlyPdfWithAllAgendaItems flags.
    /// </summary>
    public class CreateDossierForMinutesPdfArgs
    {
        public long MeetingId;
        public bool AddAnnexes;
        public bool AddMailInfo;
        public bool PlaceOnNewAgendaItem;
        public bool GenerateOnlyPdfWithAllAgendaItems;
    }

    /// <summary>
    /// Mirrors DossierForAgendaPdfDTO and adds an optional meeting dossier id.
    /// </summary>
    public class DossierForMinutesPdfDTO
    {
        public long DossierNodeId_AllAgendaItems;
        public long DossierNodeId_OnlyOpenAgendaItems;
        public long DocumentNodeId_AllAgendaItems;
        public long DocumentNodeId_OnlyOpenAgendaItems;
        public long? MeetingDossierId;
        public List<string> DocsWithoutPdfMsg;
    }

    public class SendMeetingMaterialArgs
    {
        public Meeting Meeting;
        public MeetingComponentType MeetingComponentType;
    }

    public class GetPdfForAllParticipantsArgs
    {
        public Meeting Meeting;
        public MeetingComponentType MeetingComponentType;
    }

    public class GetClosedMeetingYearsForMeetingForumArgs
    {
        public long MeetingForumId;
    }

    public class CloseMeetingArgs
    {
        public long MeetingId;
    }

    public class RequestCloseMeetingArgs
    {
        public long MeetingId;
    }

    /// <summary>
    /// The two flags travel with the dossier list and bucket id to the add call.
    /// </summary>
    public class AddMeetingDossiersToBucketArgs
    {
        public List<MeetingDossier> MeetingDossiers;
        public long BucketId;
        public bool SelectedDocumentsUpdated;
        public bool GrantPlannerAccess;
    }
    
    public class GetMeetingDossiersBucketsArgs
    {
        public List<long> BucketIds;
    }

    /// <summary>
    /// Names whole buckets by id, whereas MoveDossiersFromBucketToBucketArgs also lists the dossier
    /// ids to move.
    /// </summary>
    public class MoveMeetingDossiersFromBucketToBucketArgs
    {
        public long OldBucketId;
        public long NewBucketId;
    }

    public class MoveMeetingDossiersToBucketArgs
    {
        public List<long> MeetingDossierIds;
        public long BucketId;
    }

    public class MoveDossiersFromBucketToBucketArgs
    {
        public List<long> DossierIds;
        public long OldBucketId;
        public long NewBucketId;
    }

    public class RemoveMeetingDossiersFromMeetingModuleArgs
    {
        public List<long> DossierIds;
    }

    public class CreateAgendaArgs
    {
        public Agenda Agenda;
    }

    public class UpdateAgendaArgs
    {
        public Agenda Agenda;
    }

    public class GetAgendaArgs
    {
        public long Id;
    }

    public class GetAgendaForMeetingArgs
    {
        public long MeetingId;
        public bool DontGetAgendaItems;
    }

    public class AddAgendaItemToAgendaArgs
    {
        public AgendaItem AgendaItem;
        public Agenda Agenda;
    }
    
    public class GetPdfWithEnclosuresArgs
    {
        public long MeetingId;
        public bool AddAnnexes;
        public F2Manager.PdfType pdfType;
        public bool OnlyOpenAgendaItems;
    }

    /// <summary>
    /// The fields and the nested CopyMode values are lowercase, so callers must use these exact
    /// names.
    /// </summary>
    public class CopyAgendaItemToMeetingArgs
    {
        public long sourceAgendaItemId;
        public long destinationMeetingId;
        public CopyMode mode;

        /// <summary>
        /// Chooses between copying the item to the destination meeting and moving it there.
        /// </summary>
        public enum CopyMode
        {
            copy,
            move
        }
    }

    public class CreateAgendaItemArgs
    {
        public long CaseNodeId;
        public AgendaItem Item;
        public string MeetingTitle;
    }

    public class UpdateAgendaItemArgs
    {
        public AgendaItem Item;
    }

    public class UpdateAgendaItemsArgs
    {
        public List<AgendaItem> Items;
    }

    public class DeleteAgendaItemArgs
    {
        public AgendaItem Item;
    }

    public class GetAgendaItemsForAgendaArgs
    {
        public Agenda Agenda;
    }

    /// <summary>
    /// Holds the two agenda items whose Number values are exchanged.
    /// </summary>
    public class SwapItemNumbersArgs
    {
        public AgendaItem FirstItem;
        public AgendaItem SecondItem;
    }

    public class FinalizeAgendaItemArgs
    {
        public long AgendaItemId;
    }

    public class UpdateMinutesArgs
    {
        public Minutes Minutes;
    }

    public class GetMinutesArgs
    {
        public long Id;
    }

    public class GetMinutesForMeetingArgs
    {
        public long MeetingId;
    }

    public class CreateMinutesItemArgs
    {
        public MinutesItem Item;
    }

    public class UpdateMinutesItemArgs
    {
        public MinutesItem Item;
    }

    public class UpdateMinutesItemsArgs
    {
        public List<MinutesItem> Items;
    }

    /// <summary>
    /// All three dates are optional, so any mix of a date range and a modified-since filter can be
    /// given.
    /// </summary>
    public class GetActiveMeetingsForMeArgs
    {
        public System.DateTime? FromDate;
        public System.DateTime? ToDate;
        public System.DateTime? ModifiedSinceDate;
        public MeetingIncludeArguments IncludeArgs;
    }

    public class FinalizeMinutesItemArgs
    {
        public long MinutesItemId;
    }

    public class FinalizeMinutesItemsForMinutesArgs
    {
        public long MinutesId;
    }

    /// <summary>
    /// Identifies a document by agenda item, meeting dossier and document node.
    /// </summary>
    public class DecoupleMeetingDossierDocumentArgs
    {
        public long AgendaItemId;
        public long MeetingDossierId;
        public long DocumentNodeId;
    }

    /// <summary>
    /// Has the same three keys as DecoupleMeetingDossierDocumentArgs.
    /// </summary>
    public class UpdateDecoupledMeetingDossierDocumentArgs
    {
        public long AgendaItemId;
        public long MeetingDossierId;
        public long DocumentNodeId;
    }
}
