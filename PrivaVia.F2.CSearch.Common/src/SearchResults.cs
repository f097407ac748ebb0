using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace PrivaVia.F2.CSearch.Common
{
    /// <summary>
    /// The type discriminators let System.Text.Json write and read the concrete hit type through
    /// the base type, so Hits in SearchResultsDTO keeps each subtype's fields; a new hit type needs
    /// its own entry here.
    /// </summary>
    [JsonDerivedType(typeof(DossierDTO), "dossier")]
    [JsonDerivedType(typeof(DocumentDTO), "document")]
    [JsonDerivedType(typeof(CaseDTO), "case")]
    [JsonDerivedType(typeof(RequisitionDTO), "requisition")]
    [JsonDerivedType(typeof(ChatDTO), "chat")]
    [JsonDerivedType(typeof(NoteDTO), "note")]
    [JsonDerivedType(typeof(SystemMessageDTO), "systemmessage")]
    [JsonDerivedType(typeof(EndorsementDTO), "endorsement")]
    public class SearchHitDTO
    {
        /// <summary>
        /// Fields shared by every hit type.
        /// </summary>
        public string IndexId { get; set; }

        public string ObjectType { get; set; }

        public string Title { get; set; }

        /// <value>The title html encoded with highlighter tags in it</value>
        /// <remarks>If highlight was not requested for hits in Results this value will never be set</remarks>
        public string TitleWithHighlight { get; set; }

        public DateTime LastChanged { get; set; }

        public DateTime CreatedDate { get; set; }

        public string CreatedBy { get; set; }
    }

    /// <summary>
    /// Base for hits that carry content text; it is abstract and has no discriminator of its own.
    /// </summary>
    public abstract class SearchHitWithContentDTO : SearchHitDTO
    {
        /// <summary>
        /// The content field. If DisabledForGDPR and content is too large it will be blanked so we won't expose sensitive data
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// Content highlighted
        /// </summary>
        public string ContentWithHighlight { get; set; }
    }

    /// <summary>
    /// Base for hits that can belong to a dossier; both fields are nullable because the hit may be
    /// the dossier or the dossier may be absent from the index.
    /// </summary>
    public abstract class SearchHitWithDossierRelationDTO : SearchHitWithContentDTO
    {
        /// <summary>
        /// The title of the file if the hit is not at the Dossier level (i.e. Title of associated Dossier in this case)
        /// May be null if the Dossier is missing in the index, or the hit is at the Dossier level.
        /// </summary>
        public string DossierTitle { get; set; }

        /// <summary>
        /// NodeId of the dossier associated with the hit. NOTE: DossierTitle may be null if Dossier is not in index and NodeId is even null if hit is a Dossier.
        /// When DisabledForGDPR DossierNodeId will only be set when hit is at Dossier Level (not for Document Hits)
        /// </summary>
        public long? DossierNodeId { get; set; }
    }

    /// <summary>
    /// Case hit; it has no dossier relation fields.
    /// </summary>
    public class CaseDTO : SearchHitWithContentDTO
    {
        public long NodeId { get; set; }

        public string F2CaseNumber { get; set; }

        public string Status { get; set; }

        public string ProgressCode { get; set; }

        public string JournalPlan { get; set; }

        public string Keyword { get; set; }

        public string ActionCodes { get; set; }

        public string DisposalCode { get; set; }
    }

    /// <summary>
    /// Chat hit linked to a dossier.
    /// </summary>
    public class ChatDTO : SearchHitWithDossierRelationDTO
    {
        public long ChatId { get; set; }

        public string LastEntryChatParticipant { get; set; }
    }

    /// <summary>
    /// Document hit linked to a dossier.
    /// </summary>
    public class DocumentDTO : SearchHitWithDossierRelationDTO
    {
        public long NodeId { get; set; }

        public long DocumentId { get; set; }

        public string FileExtension { get; set; }

        public int F2DocumentType { get; set; }
    }

    /// <summary>
    /// Dossier hit; CaseNodeId is nullable, so a dossier need not be tied to a case.
    /// </summary>
    public class DossierDTO : SearchHitWithContentDTO
    {
        public long NodeId { get; set; }

        public long IdNumber { get; set; }

        public long? CaseNodeId { get; set; }

        public string CaseNumber { get; set; }

        public string Responsible { get; set; }

        public string Keywords { get; set; }

        public string Status { get; set; }

        public DateTime? LetterDate { get; set; }

        public DateTime? Deadline { get; set; }

        public long? DossierDocumentId { get; set; }

        public string Sender { get; set; }

        public string Receivers { get; set; }

        public bool Sent { get; set; }

        public string DossierType { get; set; }
    }

    /// <summary>
    /// Derives from the case-or-dossier base; Context tells which relation fields apply.
    /// </summary>
    public class EndorsementDTO : SearchHitWithCaseOrDossierRelationDTO
    {
        public long EndorsementId { get; set; }
    }

    /// <summary>
    /// Derives from the case-or-dossier base, like endorsements.
    /// </summary>
    public class NoteDTO : SearchHitWithCaseOrDossierRelationDTO
    {
        public long NoteId { get; set; }

        public string LastEntryChatParticipant { get; set; }
    }

    /// <summary>
    /// Requisition hit; Status carries the text and StatusEnumValue the numeric form.
    /// </summary>
    public class RequisitionDTO : SearchHitWithDossierRelationDTO
    {
        public long RequisitionId { get; set; }

        public string Status { get; set; }

        public int StatusEnumValue { get; set; }

        public DateTime? Deadline { get; set; }
    }

    /// <summary>
    /// Not abstract and not a registered derived type, so an instance of this type itself would be
    /// serialized without a discriminator.
    /// </summary>
    public class SearchHitWithCaseOrDossierRelationDTO : SearchHitWithDossierRelationDTO
    {
        /// <summary>
        /// Context decides whether the dossier fields or the case fields of the hit apply.
        /// </summary>
        public enum ContextType
        {
            /// <summary>
            /// The hit has a relation to a file, and the "context" is the file. In this case
            /// <see cref="SearchHitWithDossierRelationDTO.DossierNodeId"/> and <see cref="SearchHitWithDossierRelationDTO.DossierTitle"/> is relevant.
            /// </summary>
            Dossier,
            
            /// <summary>
            /// The hit has a relation to a caseperson, and the "context" is the caseperson.
            /// <see cref="CaseNodeId">CaseNodeId</see> and <see cref="CaseTitle">CaseTitle</see> are used in this case.
            /// </summary>
            Case
        }

        /// <summary>
        /// The context of a hit, telling you if it is a hit in a case doc or a dossier doc
        /// </summary>
        public ContextType Context { get; set; }

        /// <summary>
        /// Unique indexed fixed Dossier number identifying a case person in a given establishment. Is never null if hit in a Dossier doc, but may be if hit in a case doc.
        /// When DisabledForGDPR CaseNumber will only be set for Cases level hits
        /// </summary>
        public string CaseNumber { get; set; }

        /// <summary>
        /// The title of the case (case person) if hit is in a case dossier.
        /// Some hits like Notes, not related to a case only to a file. In that case CaseTitle will be null
        /// When DisabledForGDPR CaseNaseTitle will only be set for  Cases level hits
        /// </summary>
        public string CaseTitle { get; set; }

        /// <summary>
        /// NodeId of the caseperonn associated with the hit. NOTE: CaseTitle may be null if Dossier is not in index
        /// When DisabledForGDPR CaseNodeId will only be set for  Cases level hits
        /// </summary>
        public long? CaseNodeId { get; set; } //Notes, Chats, Messages and EndorsementsId n/a
    }

    /// <summary>
    /// System message hit; it has no dossier relation.
    /// </summary>
    public class SystemMessageDTO : SearchHitWithContentDTO
    {
        public long SystemMessageId { get; set; }
    }

    /// <summary>
    /// One page of results together with paging totals and, optionally, facets.
    /// </summary>
    public class SearchResultsDTO
    {
        /// <summary>
        /// The page size
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// The number of pages of the entire result set (how many pages would we get with given page size are there in total)
        /// </summary>
        public int NumberOfPages { get; set; }

        /// <summary>
        /// The number of the page (page 1,2,3,4 ...) to retrieve from engine
        /// </summary>
        public int CurrentPageNumber { get; set; }

        /// <summary>
        /// Total number of hits for the query.
        /// </summary>
        public int TotalNumberOfHits { get; set; }

        /// <summary>
        /// How long did the search take (shall as a minimum include ElasticSearch request processing time - ideally also time spent preparing request)
        /// </summary>
        public TimeSpan TimeSpentSearching { get; set; }

        /// <summary>
        /// The found documents as requested for the given CurrentPageNumber
        /// </summary>
        public IEnumerable<SearchHitDTO> Hits { get; set; }

        /// <summary>
        /// Only included if IncludeFacetsInResult in arguments was set to true. Will hold a list of all available facets for current query. The facets will indicate their filter impact by
        /// the count field in the facet value object.
        /// </summary>
        public AvailableFacetsDTO Facets { get; set; }
    }
}
