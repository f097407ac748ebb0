/*
 * Holds one public disclosure row together with its content settings. Attribute mappings split the
 * members into three kinds: stored columns, Derived values that SQL subqueries compute on read,
 * and Ignored lists that are never stored. All stored members have protected setters. The
 * constructor and the Set, Touch and Reset methods are the only code that changes them, and each
 * one also stamps LastUpdated and LastUpdatedBy_UserId. Update copies the state of another
 * disclosure into this one, while Reset lets the same content settings be reused as a new record
 * on another case.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.PublicDisclosure;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.PublicDisclosure
{
    [Relation("PublicDisclosure")]
    public class PublicDisclosure
    {
        [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }

        /// <summary>
        /// NodeId of a case
        /// </summary>
        public long Case_NodeId { get; protected set; }

        /// <summary>
        /// Null until SetActiveDossier is called; Reset clears it again.
        /// </summary>
        public long? ActiveDossier_NodeId { get; protected set; }

        /// <summary>
        /// Looked up from EsdhDossierBase by the active dossier's node id. When no dossier is
        /// active the subquery finds no row, so no title is read.
        /// </summary>
        [Mapping(Field.Derived, Sql = "SELECT TOP 1 Title FROM EsdhDossierBase WHERE nodeId = ActiveDossier_NodeId")]
        public string ActiveDossier_Title { get;  protected set; }

        /// <summary>
        /// TOP 1 1 yields either one row with 1 or no row. So this is true exactly when at least
        /// one GDPRPersonalDataDisclosure row points at this disclosure's case.
        /// </summary>
        [Mapping(Field.Derived, Sql = "SELECT TOP 1 1 FROM GDPRPersonalDataDisclosure WHERE PublicDisclosureCaseNodeId = Case_NodeId")]
        public bool IsPersonalDataDisclosure { get; protected set; }

        /// <summary>
        /// Finished and FinishedBy_UserId are set together by SetFinished and cleared together by
        /// Reset.
        /// </summary>
        public DateTime? Finished { get; protected set; }

        public int? FinishedBy_UserId { get; protected set; }

        public DateTime LastUpdated { get; protected set; }

        public int LastUpdatedBy_UserId { get; protected set; }

        // Content Settings
        public bool? CreateNewDossierForPublicDisclosure { get; protected set; }

        public bool? RemoveUnwantedContent { get; protected set; }

        public IncludedContent? IncludedContent { get; protected set; }

        public string DossierTitle { get; protected set; }

        public PublicDisclosureSortProperties? SortProperty { get; protected set; }

        public PublicDisclosureSortDirection? SortDirection { get; protected set; }

        public bool? SeperateCases { get; protected set; }

        public bool? RemoveDuplicateDocuments { get; protected set; }
        
        public string Template { get; protected set; }

        /// <summary>
        /// Counts only items with IsIncluded = 1, summed across all dossiers of this disclosure.
        /// For example, two dossiers with 3 and 2 included items plus one excluded item give 5.
        /// </summary>
        [Mapping(Field.Derived,
               Sql = "SELECT COUNT(PublicDisclosureDossierItem.Id) FROM PublicDisclosureDossier JOIN PublicDisclosureDossierItem ON PublicDisclosureDossier_Id = PublicDisclosureDossier.Id  AND PublicDisclosureDossierItem.IsIncluded = 1 AND PublicDisclosure_Id = PublicDisclosure.Id")]
        public int NumberOfDocumentsIncluded { get; protected set; }

        [Mapping(Field.Derived,
               Sql = "SELECT COUNT(PublicDisclosureDossier.Id) FROM PublicDisclosureDossier where PublicDisclosure_Id = PublicDisclosure.Id")]
        public int NumberOfDossiers { get; protected set; }

        /// <summary>
        /// The Ignored lists are not part of the row; they stay null unless a caller fills them.
        /// </summary>
        [Mapping(Field.Ignored)]
        public List<PublicDisclosureDossier> Dossiers { get; set; }

        [Mapping(Field.Ignored)]
        public List<PublicDisclosureDocument> Documents { get; set; }

        [Mapping(Field.Ignored)]
        public List<PublicDisclosureRequisition> Requisitions { get; set; }

        [Mapping(Field.Ignored)]
        public List<PublicDisclosureEndorsement> Endorsements { get; set; }

        /// <summary>
        /// Sets the case and every content setting. Id, the active dossier and the finish fields
        /// are left at their defaults.
        /// </summary>
        public PublicDisclosure(long case_NodeId, bool createNewDossierForPublicDisclosure, bool removeUnwantedContent,
            IncludedContent includedContent, string dossierTitle, 
            PublicDisclosureSortProperties sortProperty, PublicDisclosureSortDirection sortDirection, bool seperateCases, bool removeDuplicateDocuments, string template, 
            DateTime lastUpdated, int lastUpdatedBy_UserId)
        {
            Case_NodeId = case_NodeId;
            CreateNewDossierForPublicDisclosure = createNewDossierForPublicDisclosure;
            RemoveUnwantedContent = removeUnwantedContent;
            IncludedContent = includedContent;
            DossierTitle = dossierTitle;
            SortProperty = sortProperty;
            SortDirection = sortDirection;
            SeperateCases = seperateCases;
            RemoveDuplicateDocuments = removeDuplicateDocuments;
            Template = template;
            LastUpdated = lastUpdated;
            LastUpdatedBy_UserId = lastUpdatedBy_UserId;
        }

        public PublicDisclosure() { }

        /// <summary>
        /// Sets the same settings as the constructor, except Case_NodeId. The active dossier and
        /// finish state are not touched.
        /// </summary>
        public void SetContentSettings(bool createNewDossierForPublicDisclosure, bool removeUnwantedContent,
            IncludedContent includedContent, string dossierTitle,
            PublicDisclosureSortProperties sortProperty, PublicDisclosureSortDirection sortDirection, bool seperateCases, 
            bool removeDuplicateDocuments, string template,
            DateTime lastUpdated, int lastUpdatedBy_UserId)
        {
            CreateNewDossierForPublicDisclosure = createNewDossierForPublicDisclosure;
            RemoveUnwantedContent = removeUnwantedContent;
            IncludedContent = includedContent;
            DossierTitle = dossierTitle;
            LastUpdated = lastUpdated;
            SortProperty = sortProperty;
            SortDirection = sortDirection;
            SeperateCases = seperateCases;
            RemoveDuplicateDocuments = removeDuplicateDocuments;
            Template = template;
            LastUpdatedBy_UserId = lastUpdatedBy_UserId;
        }

        public void SetActiveDossier(long activeDossier_NodeId, DateTime lastUpdated, int lastUpdatedBy_UserId)
        {
            ActiveDossier_NodeId = activeDossier_NodeId;
            LastUpdated = lastUpdated;
            LastUpdatedBy_UserId = lastUpdatedBy_UserId;
        }

        /// <summary>
        /// actionTime and action_UserId serve as both the finish stamp and the last-update stamp,
        /// so the two always match after this call.
        /// </summary>
        public void SetFinished(DateTime actionTime, int action_UserId)
        {
            Finished = actionTime;
            FinishedBy_UserId = action_UserId;
            LastUpdated = actionTime;
            LastUpdatedBy_UserId = action_UserId;
        }

        /// <summary>
        /// Update the contend of this PD with data of another PD
        /// </summary>
        /// <param name="copyFrom">The PD from which the data is copied</param>
        public void Update(PublicDisclosure copyFrom)
        {
            // Copies everything except Id and Case_NodeId, so this instance keeps its own record
            // identity and case while taking on the other disclosure's state.
            CreateNewDossierForPublicDisclosure = copyFrom.CreateNewDossierForPublicDisclosure;
            RemoveUnwantedContent = copyFrom.RemoveUnwantedContent;
            IncludedContent = copyFrom.IncludedContent;
            DossierTitle = copyFrom.DossierTitle;
            SortDirection = copyFrom.SortDirection;
            SortProperty = copyFrom.SortProperty;
            SeperateCases = copyFrom.SeperateCases;
            RemoveDuplicateDocuments = copyFrom.RemoveDuplicateDocuments;
            Template = copyFrom.Template;
            ActiveDossier_NodeId = copyFrom.ActiveDossier_NodeId;
            Finished = copyFrom.Finished;
            FinishedBy_UserId = copyFrom.FinishedBy_UserId;
            LastUpdated = copyFrom.LastUpdated;
            LastUpdatedBy_UserId = copyFrom.LastUpdatedBy_UserId;
        }

        /// <summary>
        /// Update the LastUpdated and LastUpdatedBy_UserId value from this public disclosure only
        /// </summary>
        /// <param name="actionTime"></param>
        /// <param name="action_UserId"></param>
        public void TouchLastUpdated(DateTime actionTime, int action_UserId)
        {
            LastUpdated = actionTime;
            LastUpdatedBy_UserId = action_UserId;
        }

        /// <summary>
        /// Sets this public disclosure up to be treated as a new record.
        /// Important that the original public disclosure record (that might vanish)
        /// is not disposed so this disclosure can re-use it.
        /// </summary>
        /// <param name="actionTime"></param>
        /// <param name="action_UserId"></param>
        public void Reset(long caseNodeId, DateTime actionTime, int action_UserId)
        {
            // Zeroing the auto-increment key, moving to the new case and clearing finish state and
            // the active dossier leaves only the content settings carried over. Callers must set a
            // new active dossier again.
            Id = 0;
            Case_NodeId = caseNodeId;
            Finished = null;
            FinishedBy_UserId = null;
            LastUpdated = actionTime;
            LastUpdatedBy_UserId = action_UserId;
            ActiveDossier_NodeId = null;
        }
    }
}
