/*
 * Defines the argument, command, result and DTO types for public disclosure operations on cases,
 * plus two types for deleting progress codes. Most are plain property bags. The behaviour sits in
 * a few places. The full-disclosure DTOs work out an inclusion status that rolls up from items to
 * their dossier, and they identify themselves by hashing a string made of an id and the type name;
 * that hash drives Equals, GetIdentifier and AreEqual. One creation-args type copies another field
 * by field, the shared abstract base is set up for XML serialization of both derived forms, and
 * PublicDisclosureTemplate builds a localized default once, at type initialization.
 */
namespace PrivaVia.Product.F2.Common.PublicDisclosure {
    /// <summary>
    /// Carries a case node id, the dossiers to add, and a mass operation id with organization and
    /// staff ids. It has no constructor, so Dossiers and IncludedDocumentNodeIds stay null until a
    /// caller sets them.
    /// </summary>
    public class AddDossiersToPublicDisclosureCommand {
        public long CaseNodeId {
            get;
            set;
        }
        public System.Collections.Generic.List<PublicDisclosureDossierArgs> Dossiers {
            get;
            set;
        }
        public bool IsPersonalDataDisclosure {
            get;
            set;
        }
        /// <summary>
        /// A HashSet gives constant-time membership tests by document node id and silently drops a
        /// duplicate id when it is added.
        /// </summary>
        public System.Collections.Generic.HashSet<long> IncludedDocumentNodeIds {
            get;
            set;
        }
        public long MassOperationId {
            get;
            set;
        }
        /// <summary>
        /// OrganizationId is nullable, so null stays distinct from every real id including 0.
        /// UserStaffId is not nullable and defaults to 0.
        /// </summary>
        public int? OrganizationId {
            get;
            set;
        }
        public int UserStaffId {
            get;
            set;
        }
    }
    public class CopyPublicDisclosureArgs {
        public long FromCaseNodeId {
            get;
            set;
        }
        public PrivaVia.Product.F2.Common.Cases.CreateCaseArgs CreateCaseArgs {
            get;
            set;
        }
    }
    /// <summary>
    /// Most options are nullable, so null can mark an option the caller did not supply, which is
    /// what the four-argument constructor leaves behind.
    /// </summary>
    public class CreateFullPublicDisclosureArgs {
        public long CaseNodeId {
            get;
            set;
        }
        public string DossierTitle {
            get;
            set;
        }
        public bool? CreateNewDossierForPublicDisclosure {
            get;
            set;
        }
        public IncludedContent? IncludedContent {
            get;
            set;
        }
        public bool? RemoveUnwantedFiles {
            get;
            set;
        }
        public PublicDisclosureSortProperties? SortProperty {
            get;
            set;
        }
        public PublicDisclosureSortDirection? SortDirection {
            get;
            set;
        }
        public bool SeperateCases {
            get;
            set;
        }
        public bool? RemoveDuplicateDocuments {
            get;
            set;
        }
        public System.DateTime LastUpdated {
            get;
            set;
        }
        public string Template {
            get;
            set;
        }
        /// <summary>
        /// Leaves every property at its default: nullables and strings null, CaseNodeId 0,
        /// SeperateCases false and LastUpdated DateTime.MinValue.
        /// </summary>
        public CreateFullPublicDisclosureArgs() {
        }
        /// <summary>
        /// Sets only the four values every caller must give. RemoveDuplicateDocuments is assigned
        /// null explicitly although it would already be null, and the other nullable options also
        /// stay null.
        /// </summary>
        public CreateFullPublicDisclosureArgs(long caseNodeId, System.DateTime lastUpdated, bool seperateCases, string template) {
            CaseNodeId = caseNodeId;
            LastUpdated = lastUpdated;
            SeperateCases = seperateCases;
            RemoveDuplicateDocuments = null;
            Template = template;
        }
        /// <summary>
        /// Chains to the four-argument constructor first, so that constructor's null for
        /// RemoveDuplicateDocuments is then overwritten with the passed bool. For example, passing
        /// false leaves the property false, not null. After this constructor every nullable option
        /// holds a value.
        /// </summary>
        public CreateFullPublicDisclosureArgs(long caseNodeId, bool createNewDossierForPublicDisclosure, IncludedContent includedContent, bool removeUnwantedFiles, string dossierTitle, PublicDisclosureSortProperties sortProperty, PublicDisclosureSortDirection sortDirection, bool seperateCases, bool removeDuplicateDocuments, System.DateTime lastUpdated, string template) : this(caseNodeId, lastUpdated, seperateCases, template) {
            CreateNewDossierForPublicDisclosure = createNewDossierForPublicDisclosure;
            IncludedContent = includedContent;
            RemoveUnwantedFiles = removeUnwantedFiles;
            DossierTitle = dossierTitle;
            SortDirection = sortDirection;
            SortProperty = sortProperty;
            RemoveDuplicateDocuments = removeDuplicateDocuments;
        }
    }
    /// <summary>
    /// Groups a case node id, a Document, a byte array named FileGuid and a string named Md5. No
    /// validation happens in this type.
    /// </summary>
    public class CreateNewPDFDocumentVersionArgs {
        public long CaseNodeId {
            get;
            set;
        }
        public Document PDFDocument {
            get;
            set;
        }
        public byte[] FileGuid {
            get;
            set;
        }
        public string Md5 {
            get;
            set;
        }
    }
    /// <summary>
    /// Serializable plus the two XmlInclude attributes let XmlSerializer write and read either
    /// derived type through a reference typed as this abstract base. A new derived type would need
    /// its own XmlInclude to round-trip that way.
    /// </summary>
    [System.Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(CreatePublicDisclosureArgs))]
    [System.Xml.Serialization.XmlInclude(typeof(CreatePublicDisclosureOnExistingCaseArgs))]
    public abstract class CreatePublicDisclosureArgsBase {
        public bool RemoveUnwantedFiles {
            get;
            set;
        }
        public IncludedContent IncludedContent {
            get;
            set;
        }
        public string DossierTitle {
            get;
            set;
        }
        /// <summary>
        /// The four arrays hold per-item arguments. The document, remark and requisition element
        /// types all derive from CreatePublicDisclosureDossierItemArgs.
        /// </summary>
        public CreatePublicDisclosureDossierArg[] Dossiers {
            get;
            set;
        }
        public CreatePublicDisclosureDocumentArg[] Documents {
            get;
            set;
        }
        public CreatePublicDisclosureRemarkArg[] Remarks {
            get;
            set;
        }
        public CreatePublicDisclosureRequisitionArg[] Requisitions {
            get;
            set;
        }
        public System.Collections.Generic.List<string> SortingColumns {
            get;
            set;
        }
        public System.Collections.Generic.List<PublicDisclosureSortDirection> SortingDirections {
            get;
            set;
        }
    }
    /// <summary>
    /// Aims the shared creation options at a case that already exists, identified by CaseNodeId,
    /// instead of carrying case-creation arguments.
    /// </summary>
    public class CreatePublicDisclosureOnExistingCaseArgs : CreatePublicDisclosureArgsBase {
        public long CaseNodeId {
            get;
            set;
        }
        public bool UserAcceptedReuseExistingPD {
            get;
            set;
        }
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor. The Obsolete attribute keeps
        /// this one available for that while making any direct call in code raise a compiler
        /// warning.
        /// </summary>
        [System.Obsolete("For serialization only!")]
        public CreatePublicDisclosureOnExistingCaseArgs() {
        }
        /// <summary>
        /// Throws ArgumentNullException when args is null, before any property is touched. The copy
        /// is shallow: the arrays and lists are shared by reference, so adding to
        /// args.SortingColumns later also shows up here. CreateCaseArgs from the source is not
        /// carried over, since this type has no such property.
        /// </summary>
        public CreatePublicDisclosureOnExistingCaseArgs(long caseNodeId, bool userAcceptedReuseExistingPD, CreatePublicDisclosureArgs args) {
            if (args == null) throw new System.ArgumentNullException(nameof(args));
            CaseNodeId = caseNodeId;
            UserAcceptedReuseExistingPD = userAcceptedReuseExistingPD;
            RemoveUnwantedFiles = args.RemoveUnwantedFiles;
            IncludedContent = args.IncludedContent;
            DossierTitle = args.DossierTitle;
            Dossiers = args.Dossiers;
            Documents = args.Documents;
            Remarks = args.Remarks;
            Requisitions = args.Requisitions;
            SortingColumns = args.SortingColumns;
            SortingDirections = args.SortingDirections;
        }
    }
    /// <summary>
    /// Adds case-creation arguments to the shared options. The constructor of
    /// CreatePublicDisclosureOnExistingCaseArgs accepts this type as its source.
    /// </summary>
    public class CreatePublicDisclosureArgs : CreatePublicDisclosureArgsBase {
        public PrivaVia.Product.F2.Common.Cases.CreateCaseArgs CreateCaseArgs {
            get;
            set;
        }
    }
    /// <summary>
    /// One dossier entry, holding both the F2Dossier object and a node id, plus an inclusion flag
    /// and a comment. IsIncluded defaults to false here.
    /// </summary>
    public class CreatePublicDisclosureDossierArg {
        public F2Dossier Dossier {
            get;
            set;
        }
        public long NodeId {
            get;
            set;
        }
        public bool IsIncluded {
            get;
            set;
        }
        public string Comment {
            get;
            set;
        }
    }
    /// <summary>
    /// Shared fields for document, remark and requisition entries: the owning
    /// PublicDisclosureDossier_Id, the PDF_NodeId, inclusion and duplicate flags, and two comments.
    /// Each bool defaults to false and each string to null.
    /// </summary>
    public class CreatePublicDisclosureDossierItemArgs {
        public long PublicDisclosureDossier_Id {
            get;
            set;
        }
        public long PDF_NodeId {
            get;
            set;
        }
        public bool IsIncluded {
            get;
            set;
        }
        public string Comment {
            get;
            set;
        }
        public string DuplicateComment {
            get;
            set;
        }
        public bool IsDuplicate {
            get;
            set;
        }
        public bool IsOriginalDocument {
            get;
            set;
        }
    }
    /// <summary>
    /// Adds the document's NodeId. Remarks and requisitions use an Id instead, so the three entry
    /// kinds are told apart by their type rather than by a field.
    /// </summary>
    public class CreatePublicDisclosureDocumentArg : CreatePublicDisclosureDossierItemArgs {
        public long NodeId {
            get;
            set;
        }
    }
    public class CreatePublicDisclosureRemarkArg : CreatePublicDisclosureDossierItemArgs {
        public long Id {
            get;
            set;
        }
    }
    public class CreatePublicDisclosureRequisitionArg : CreatePublicDisclosureDossierItemArgs {
        public long Id {
            get;
            set;
        }
    }
    /// <summary>
    /// Holds two mass operation ids and two nullable node ids. The nullable ones stay null when not
    /// set, which keeps them distinct from node id 0.
    /// </summary>
    public class CreatePublicDisclosureResult {
        public long DossiersMassOperationId {
            get;
            set;
        }
        public long MassOperationId {
            get;
            set;
        }
        public long? CaseNodeId {
            get;
            set;
        }
        public long? PDFDossierNodeId {
            get;
            set;
        }
    }
    public class DeleteFullPublicDisclosureArgs {
        public long CaseNodeId {
            get;
            set;
        }
        public System.DateTime LastUpdated {
            get;
            set;
        }
    }
    /// <summary>
    /// The Exclude and Include argument types below share one shape: case node id, dossier node id,
    /// the item's own key (document node id, endorsement id or requisition id) and LastUpdated. The
    /// dossier variants leave out the item key.
    /// </summary>
    public class ExcludeDocumentFromPublicDisclosureArgs {
        public long CaseNodeId {
            get;
            set;
        }
        public long DossierNodeId {
            get;
            set;
        }
        public long DocumentNodeId {
            get;
            set;
        }
        public System.DateTime LastUpdated {
            get;
            set;
        }
    }
    public class ExcludeDossierFromPublicDisclosureArgs {
        public long CaseNodeId {
            get;
            set;
        }
        public long DossierNodeId {
            get;
            set;
        }
        public System.DateTime LastUpdated {
            get;
            set;
        }
    }
    public class ExcludeEndorsementFromPublicDisclosureArgs {
        public long CaseNodeId {
            get;
            set;
        }
        public long DossierNodeId {
            get;
            set;
        }
        public long EndorsementId {
            get;
            set;
        }
        public System.DateTime LastUpdated {
            get;
            set;
        }
    }
    public class ExcludeRequisitionFromPublicDisclosureArgs {
        public long CaseNodeId {
            get;
            set;
        }
        public long DossierNodeId {
            get;
            set;
        }
        public long RequisitionId {
            get;
            set;
        }
        public System.DateTime LastUpdated {
            get;
            set;
        }
    }
    public class FinalizePublicDisclosureArgs {
        public long CaseNodeId {
            get;
            set;
        }
    }
    /// <summary>
    /// Wraps CreateFullPublicDisclosureArgs with the mass operation, organization and staff ids, in
    /// the same layout as AddDossiersToPublicDisclosureCommand. Arguments is null until set.
    /// </summary>
    public class FullMergePublicDisclosureCommand {
        public CreateFullPublicDisclosureArgs Arguments {
            get;
            set;
        }
        public long MassOperationId {
            get;
            set;
        }
        public int? OrganizationId {
            get;
            set;
        }
        public int UserStaffId {
            get;
            set;
        }
    }
    /// <summary>
    /// A document's identity is its original document node id, not Id or the PDF node id. Two
    /// entries built from the same original document therefore compare equal.
    /// </summary>
    public class FullPublicDisclosureDocumentDTO : FullPublicDisclosureDossierItemDTO {
        public long OriginalDocument_NodeId {
            get;
            set;
        }
        public string OriginalFileExtension {
            get;
            set;
        }
        public F2DocumentType OriginalF2DocumentType {
            get;
            set;
        }
        /// <summary>
        /// Hashes the string "{OriginalDocument_NodeId}_{type name}". For id 42 that is
        /// "42_FullPublicDisclosureDocumentDTO", so an endorsement or requisition with id 42 hashes
        /// a different string. String hash codes are not guaranteed stable across processes, so the
        /// value should not be stored.
        /// </summary>
        public override int GetHashCode() {
            return string.Format("{0}_{1}", OriginalDocument_NodeId, GetType().Name).GetHashCode();
        }
        /// <summary>
        /// Returns the same value as GetHashCode, so collection-view identity and Equals always
        /// agree.
        /// </summary>
        public override int GetIdentifier() {
            return string.Format("{0}_{1}", OriginalDocument_NodeId, GetType().Name).GetHashCode();
        }
        /// <summary>
        /// Delegates to the base-class Equals, which compares hash codes. A null argument gives
        /// false.
        /// </summary>
        public override bool AreEqual(ICollectionViewItemIdentifier obj) {
            return Equals(obj);
        }
    }
    /// <summary>
    /// Dossier-level node of the full disclosure tree, holding its documents, requisitions and
    /// endorsements. Its identity comes from DossierNodeId.
    /// </summary>
    public class FullPublicDisclosureDossierDTO : FullPublicDisclosureItemBaseDTO {
        public long DossierNodeId {
            get;
            set;
        }
        public string OriginalF2CaseNumber {
            get;
            set;
        }
        /// <summary>
        /// May be null. AccessToAllDossiers on FullPublicDisclosureDTO turns false as soon as one
        /// dossier entry has a null Dossier.
        /// </summary>
        public F2Dossier Dossier {
            get;
            set;
        }
        public System.DateTime AddedToPublicDisclosure {
            get;
            set;
        }
        public EsdhParty AddedToPublicDisclosureBy {
            get;
            set;
        }
        public System.Collections.Generic.List<FullPublicDisclosureDocumentDTO> Documents {
            get;
            set;
        }
        public System.Collections.Generic.List<FullPublicDisclosureRequisitionDTO> Requisitions {
            get;
            set;
        }
        public System.Collections.Generic.List<FullPublicDisclosureEndorsementDTO> Endorsements {
            get;
            set;
        }
        /// <summary>
        /// Rolls child statuses up. An excluded dossier is Excluded whatever its items say. An
        /// included dossier is PartiallyIncluded as soon as any document, requisition or
        /// endorsement is anything but Included (checked in that order), and Included otherwise.
        /// Example: an included dossier with two included documents and one excluded requisition
        /// gives PartiallyIncluded; with all three lists empty it gives Included.
        /// </summary>
        public override InclusionStatusEnum InclusionStatus {
            get {
                if (!IsIncluded)
                    return InclusionStatusEnum.Excluded;
                // Enumerable.Any throws ArgumentNullException if a list has been set to null, so
                // the three lists must stay non-null. The constructor creates them empty.
                if (System.Linq.Enumerable.Any(Documents, d => d.InclusionStatus != InclusionStatusEnum.Included))
                    return InclusionStatusEnum.PartiallyIncluded;
                if (System.Linq.Enumerable.Any(Requisitions, r => r.InclusionStatus != InclusionStatusEnum.Included))
                    return InclusionStatusEnum.PartiallyIncluded;
                if (System.Linq.Enumerable.Any(Endorsements, e => e.InclusionStatus != InclusionStatusEnum.Included))
                    return InclusionStatusEnum.PartiallyIncluded;
                return InclusionStatusEnum.Included;
            }
        }
        /// <summary>
        /// Creating the three lists here keeps InclusionStatus from throwing on a fresh instance.
        /// Index = 0 repeats the default value.
        /// </summary>
        public FullPublicDisclosureDossierDTO() {
            Documents = new System.Collections.Generic.List<FullPublicDisclosureDocumentDTO>();
            Requisitions = new System.Collections.Generic.List<FullPublicDisclosureRequisitionDTO>();
            Endorsements = new System.Collections.Generic.List<FullPublicDisclosureEndorsementDTO>();
            Index = 0;
        }
        /// <summary>
        /// Hashes "{DossierNodeId}_{type name}", e.g. "7_FullPublicDisclosureDossierDTO" for node
        /// 7. A dossier and a document that share id 7 therefore hash different strings.
        /// </summary>
        public override int GetHashCode() {
            return string.Format("{0}_{1}", DossierNodeId, GetType().Name).GetHashCode();
        }
        public override int GetIdentifier() {
            return string.Format("{0}_{1}", DossierNodeId, GetType().Name).GetHashCode();
        }
        public override bool AreEqual(ICollectionViewItemIdentifier obj) {
            return Equals(obj);
        }
    }
    /// <summary>
    /// Common state for the documents, requisitions and endorsements in a dossier: display name,
    /// PDF document, source dossier and case, change flags and duplicate bookkeeping. The derived
    /// types add only a key and identity.
    /// </summary>
    public abstract class FullPublicDisclosureDossierItemDTO : FullPublicDisclosureItemBaseDTO {
        public string Name {
            get;
            set;
        }
        public Document PDF_Document {
            get;
            set;
        }
        public long OriginalDossierNodeId {
            get;
            set;
        }
        public string OriginalF2CaseNumber {
            get;
            set;
        }
        public bool OriginalItemAlteredSinceAddedToPublicDisclosure {
            get;
            set;
        }
        public bool PDFAlteredSinceAddedToPublicDisclosure {
            get;
            set;
        }
        /// <summary>
        /// NumberOfDuplicates, DuplicateOriginalOnDossierNumber and DuplicateOfId are set
        /// independently; no code in this type derives one from another.
        /// </summary>
        public int NumberOfDuplicates {
            get;
            set;
        }
        public long? DuplicateOriginalOnDossierNumber {
            get;
            set;
        }
        public long? DuplicateOfId {
            get;
            set;
        }
        /// <summary>
        /// Item status is Excluded when not included, PartiallyIncluded when included but
        /// PDFAlteredSinceAddedToPublicDisclosure is true, and Included otherwise.
        /// OriginalItemAlteredSinceAddedToPublicDisclosure plays no part. Example: an included item
        /// with an altered PDF gives PartiallyIncluded, which in turn makes its dossier
        /// PartiallyIncluded.
        /// </summary>
        public override InclusionStatusEnum InclusionStatus {
            get {
                if (!IsIncluded)
                    return InclusionStatusEnum.Excluded;
                if (PDFAlteredSinceAddedToPublicDisclosure)
                    return InclusionStatusEnum.PartiallyIncluded;
                return InclusionStatusEnum.Included;
            }
        }
    }
    /// <summary>
    /// Top of the full disclosure tree for one case: content settings, timestamps, permissions and
    /// the list of dossiers.
    /// </summary>
    public class FullPublicDisclosureDTO {
        public long CaseNodeId {
            get;
            set;
        }
        public bool ActivePublicDisclosureDossierExisits {
            get;
            set;
        }
        public long? ActivePublicDisclosureDossierNodeId {
            get;
            set;
        }
        public string ActivePublicDisclosureDossierTitle {
            get;
            set;
        }
        public bool IsPersonalDataDisclosure {
            get;
            set;
        }
        public bool CreateNewDossierForPublicDisclosure {
            get;
            set;
        }
        public bool RemoveUnwantedContent {
            get;
            set;
        }
        public IncludedContent IncludedContent {
            get;
            set;
        }
        public System.DateTime LastUpdated {
            get;
            set;
        }
        public EsdhParty LastUpdatedBy {
            get;
            set;
        }
        public System.DateTime LastModified {
            get;
            set;
        }
        public System.DateTime? FinishDate {
            get;
            set;
        }
        public PublicDisclosureSortProperties SortProperty {
            get;
            set;
        }
        public PublicDisclosureSortDirection SortDirection {
            get;
            set;
        }
        public bool SeperateCases {
            get;
            set;
        }
        public bool RemoveDuplicateDocuments {
            get;
            set;
        }
        public System.Collections.Generic.List<FullPublicDisclosureDossierDTO> Dossiers {
            get;
            set;
        }
        public bool WriteAccessToCase {
            get;
            set;
        }
        /// <summary>
        /// True when Dossiers is null or no entry has a null Dossier. Example: three entries with
        /// one null Dossier gives false, and an empty list gives true. It is computed on every
        /// read, so it follows later changes to the list.
        /// </summary>
        public bool AccessToAllDossiers {
            get { return Dossiers == null || !System.Linq.Enumerable.Any(Dossiers, d => d.Dossier == null); }
        }
        public string DossiersTitle {
            get;
            set;
        }
        public PrivaVia.Utility.CanResult CanEditCase {
            get;
            set;
        }
        public string Template {
            get;
            set;
        }
        /// <summary>
        /// Only Dossiers is created, as an empty list. CanEditCase, LastUpdatedBy and the string
        /// properties start null.
        /// </summary>
        public FullPublicDisclosureDTO() {
            Dossiers = new System.Collections.Generic.List<FullPublicDisclosureDossierDTO>();
        }
    }
    /// <summary>
    /// Endorsement entry whose identity is OriginalEndorsement_Id plus the type name.
    /// </summary>
    public class FullPublicDisclosureEndorsementDTO : FullPublicDisclosureDossierItemDTO {
        public long OriginalEndorsement_Id {
            get;
            set;
        }
        /// <summary>
        /// Hashes "{OriginalEndorsement_Id}_{type name}", so an endorsement and a requisition with
        /// the same numeric id hash different strings.
        /// </summary>
        public override int GetHashCode() {
            return string.Format("{0}_{1}", OriginalEndorsement_Id, GetType().Name).GetHashCode();
        }
        public override int GetIdentifier() {
            return string.Format("{0}_{1}", OriginalEndorsement_Id, GetType().Name).GetHashCode();
        }
        public override bool AreEqual(ICollectionViewItemIdentifier obj) {
            return Equals(obj);
        }
    }
    /// <summary>
    /// Base for every node in the full disclosure tree. Equals here is built entirely on
    /// GetHashCode, and derived types define what that hash covers.
    /// </summary>
    public abstract class FullPublicDisclosureItemBaseDTO : ICollectionViewItemIdentifier {
        /// <summary>
        /// Derived classes compute the status from their own state; no stored value backs it.
        /// </summary>
        public abstract InclusionStatusEnum InclusionStatus { get; }
        /// <summary>
        /// Re-declaring GetHashCode as abstract forces each concrete subclass to supply its own,
        /// which the Equals below depends on.
        /// </summary>
        public abstract override int GetHashCode();
        public abstract int GetIdentifier();
        public abstract bool AreEqual(ICollectionViewItemIdentifier obj);
        public long Id {
            get;
            set;
        }
        public int Index {
            get;
            set;
        }
        public bool IsIncluded {
            get;
            set;
        }
        public string Comment {
            get;
            set;
        }
        /// <summary>
        /// A nullable status, so null stays distinct from every enum value.
        /// </summary>
        public InclusionStatusEnum? History {
            get;
            set;
        }
        /// <summary>
        /// Equality is hash equality: the result is true when obj is non-null and the two hash
        /// codes match, whatever obj's type. Derived hashes include the type name, so a document
        /// and a dossier with the same id hash different strings.
        /// </summary>
        public override bool Equals(object obj) {
            return obj != null && GetHashCode() == obj.GetHashCode();
        }
    }
    /// <summary>
    /// Adds a final status and a remark to the search row. Identity and AreEqual come unchanged
    /// from FullPublicDisclosureSearchDTO.
    /// </summary>
    public class FullPublicDisclosureOverviewDTO : FullPublicDisclosureSearchDTO {
        public PrivaVia.Product.F2.Common.PublicDisclosure.InclusionStatusEnum? FinalInclusionStatus {
            get;
            set;
        }
        public string Remark {
            get;
            set;
        }
    }
    public class FullPublicDisclosureRequisitionDTO : FullPublicDisclosureDossierItemDTO {
        public long OriginalRequisition_Id {
            get;
            set;
        }
        /// <summary>
        /// Hashes "{OriginalRequisition_Id}_{type name}". For example, id 9 gives
        /// "9_FullPublicDisclosureRequisitionDTO".
        /// </summary>
        public override int GetHashCode() {
            return string.Format("{0}_{1}", OriginalRequisition_Id, GetType().Name).GetHashCode();
        }
        public override int GetIdentifier() {
            return string.Format("{0}_{1}", OriginalRequisition_Id, GetType().Name).GetHashCode();
        }
        public override bool AreEqual(ICollectionViewItemIdentifier obj) {
            return Equals(obj);
        }
    }
    /// <summary>
    /// Search result row for one case. Its identifier is derived from CaseNodeId alone.
    /// </summary>
    public class FullPublicDisclosureSearchDTO : ICollectionViewItemIdentifier {
        public long CaseNodeId {
            get;
            set;
        }
        public string Title {
            get;
            set;
        }
        public string F2CaseNumber {
            get;
            set;
        }
        public System.DateTime? Finished {
            get;
            set;
        }
        /// <summary>
        /// long.GetHashCode XORs the low and high 32 bits. For ids below 2^31 the identifier equals
        /// the id, e.g. 1234 gives 1234.
        /// </summary>
        public int GetIdentifier() {
            return CaseNodeId.GetHashCode();
        }
        /// <summary>
        /// Equals is not overridden in this class, so this compares references: two rows with the
        /// same CaseNodeId are equal only when they are the same instance.
        /// </summary>
        public bool AreEqual(ICollectionViewItemIdentifier obj) {
            return Equals(obj);
        }
    }
    public class GetFullPublicDisclosureArgs {
        public long CaseNodeId {
            get;
            set;
        }
    }
    /// <summary>
    /// An array, so a caller can name several dossiers in one request. The array is null until set.
    /// </summary>
    public class GetInfoForPublicDisclosureArgs {
        public long[] DossierIds {
            get;
            set;
        }
    }
    public class GetPublicDisclosureDossierHtmlArgs {
        public long PublicDisclosureDossierId {
            get;
            set;
        }
    }
    /// <summary>
    /// Each GetPublicDisclosureOverviewFor type carries one key: a document or dossier node id, or
    /// an endorsement or requisition id.
    /// </summary>
    public class GetPublicDisclosureOverviewForDocumentArgs {
        public long Document_NodeId {
            get;
            set;
        }
    }
    public class GetPublicDisclosureOverviewForDossierArgs {
        public long Dossier_NodeId {
            get;
            set;
        }
    }
    public class GetPublicDisclosureOverviewForEndorsementArgs {
        public long Endorsement_Id {
            get;
            set;
        }
    }
    public class GetPublicDisclosureOverviewForRequisitionArgs {
        public long Requisition_Id {
            get;
            set;
        }
    }
    /// <summary>
    /// Names both the target case and the case to import from. overrideMD5 is a string that stays
    /// null unless set.
    /// </summary>
    public class ImportPublicDisclosureArgs {
        public long CaseNodeId {
            get;
            set;
        }
        public long ImportCaseNodeId {
            get;
            set;
        }
        public string overrideMD5 {
            get;
            set;
        }
    }
    public class IncludeDocumentOnPublicDisclosureArgs {
        public long CaseNodeId {
            get;
            set;
        }
        public long DossierNodeId {
            get;
            set;
        }
        public long DocumentNodeId {
            get;
            set;
        }
        public System.DateTime LastUpdated {
            get;
            set;
        }
    }
    public class IncludeDossierOnPublicDisclosureArgs {
        public long CaseNodeId {
            get;
            set;
        }
        public long DossierNodeId {
            get;
            set;
        }
        public System.DateTime LastUpdated {
            get;
            set;
        }
    }
    public class IncludeEndorsementOnPublicDisclosureArgs {
        public long CaseNodeId {
            get;
            set;
        }
        public long DossierNodeId {
            get;
            set;
        }
        public long EndorsementId {
            get;
            set;
        }
        public System.DateTime LastUpdated {
            get;
            set;
        }
    }
    public class IncludeRequisitionOnPublicDisclosureArgs {
        public long CaseNodeId {
            get;
            set;
        }
        public long DossierNodeId {
            get;
            set;
        }
        public long RequisitionId {
            get;
            set;
        }
        public System.DateTime LastUpdated {
            get;
            set;
        }
    }
    /// <summary>
    /// Dossiers starts as an empty list, but IncludedDocumentNodeIds is not created and stays null
    /// until set.
    /// </summary>
    public class NewEmptyPublicDisclosureArgs {
        public PrivaVia.Product.F2.Common.Cases.CreateCaseArgs CreateCaseArgs {
            get;
            set;
        }
        public System.Collections.Generic.List<PublicDisclosureDossierArgs> Dossiers {
            get;
            set;
        }
        public bool IsPersonalDataDisclosure {
            get;
            set;
        }
        public System.Collections.Generic.HashSet<long> IncludedDocumentNodeIds {
            get;
            set;
        }
        public NewEmptyPublicDisclosureArgs() {
            Dossiers = new System.Collections.Generic.List<PublicDisclosureDossierArgs>();
        }
    }
    /// <summary>
    /// Works on an existing case by Case_NodeId instead of creating one. AddDossiersFromCaseToPD
    /// and IsPersonalDataDisclosure default to false, and Dossiers starts empty.
    /// </summary>
    public class NewPublicDisclosureArgs {
        public long Case_NodeId {
            get;
            set;
        }
        public System.Collections.Generic.List<PublicDisclosureDossierArgs> Dossiers {
            get;
            set;
        }
        public bool AddDossiersFromCaseToPD {
            get;
            set;
        }
        public bool IsPersonalDataDisclosure {
            get;
            set;
        }
        public System.Collections.Generic.HashSet<long> IncludedDocumentNodeIds {
            get;
            set;
        }
        public NewPublicDisclosureArgs() {
            Dossiers = new System.Collections.Generic.List<PublicDisclosureDossierArgs>();
        }
    }
    /// <summary>
    /// Adds the original document's node id and file extension to the PDF_NodeId and LastUpdated
    /// inherited from PublicDisclosureDossierItemArgs.
    /// </summary>
    public class PublicDisclosureDocumentArgs : PublicDisclosureDossierItemArgs {
        public long OriginalDocument_NodeId {
            get;
            set;
        }
        public string OriginalFileExtension {
            get;
            set;
        }
    }
    public class PublicDisclosureDocumentDTO {
        public long NodeId {
            get;
            set;
        }
        public string Title {
            get;
            set;
        }
        public string FileExtension {
            get;
            set;
        }
        public bool IncludedInIgnoreFilter {
            get;
            set;
        }
    }
    /// <summary>
    /// Per-dossier input used by the add-dossiers command and by the new and new-empty arguments.
    /// It carries two numeric keys, Dossier_NodeId and Dossier_DocumentNumber.
    /// </summary>
    public class PublicDisclosureDossierArgs {
        public string Title {
            get;
            set;
        }
        public long Dossier_NodeId {
            get;
            set;
        }
        public long Dossier_DocumentNumber {
            get;
            set;
        }
        /// <summary>
        /// UseHashSetToIncludeDocuments defaults to false and IncludedDocumentNodeIds to null. They
        /// are separate properties, and no code here ties one to the other.
        /// </summary>
        public bool UseHashSetToIncludeDocuments {
            get;
            set;
        }
        public System.Collections.Generic.HashSet<long> IncludedDocumentNodeIds {
            get;
            set;
        }
        /// <summary>
        /// The property initializer makes a new entry included by default. It is the only property
        /// initializer among these types, so every other bool starts false.
        /// </summary>
        public bool IsIncluded {
            get;
            set;
        } = true;
    }
    /// <summary>
    /// One dossier with its documents, remarks and requisitions as arrays. LetterDate,
    /// DocumentAccessType and F2DossierNumber are nullable, which keeps a missing value apart from
    /// 0 or MinValue.
    /// </summary>
    public class PublicDisclosureDossierDTO {
        public long NodeId {
            get;
            set;
        }
        public long DocumentNumber {
            get;
            set;
        }
        public string Title {
            get;
            set;
        }
        public string Responsible {
            get;
            set;
        }
        public System.DateTime? LetterDate {
            get;
            set;
        }
        public string CaseTitle {
            get;
            set;
        }
        public int? DocumentAccessType {
            get;
            set;
        }
        public string F2CaseNumber {
            get;
            set;
        }
        public int? F2DossierNumber {
            get;
            set;
        }
        public bool IncludedInIgnoredFilter {
            get;
            set;
        }
        public bool IgnoreEndorsements {
            get;
            set;
        }
        public bool IgnoreRequisitions {
            get;
            set;
        }
        public string To {
            get;
            set;
        }
        public string From {
            get;
            set;
        }
        public F2Dossier.DocumentTypes DocumentType {
            get;
            set;
        }
        public PublicDisclosureDocumentDTO[] Documents {
            get;
            set;
        }
        public PublicDisclosureRemarkDTO[] Remarks {
            get;
            set;
        }
        public PublicDisclosureRequisitionDTO[] Requisitions {
            get;
            set;
        }
    }
    public class PublicDisclosureDossierItemArgs {
        public long PDF_NodeId {
            get;
            set;
        }
        public System.DateTime LastUpdated {
            get;
            set;
        }
    }
    /// <summary>
    /// Returns the dossiers and, separately, the node ids of dossiers listed as failed. Both arrays
    /// are null until set.
    /// </summary>
    public class PublicDisclosureDTO {
        public PublicDisclosureDossierDTO[] Dossiers {
            get;
            set;
        }
        public long[] FailedDossierNodeIds {
            get;
            set;
        }
    }
    public class PublicDisclosureRemarkDTO {
        public long Id {
            get;
            set;
        }
        public string Description {
            get;
            set;
        }
        public bool IsSeen {
            get;
            set;
        }
    }
    /// <summary>
    /// Deadline and InternalDeadline are separate nullable dates, so either can be absent on its
    /// own.
    /// </summary>
    public class PublicDisclosureRequisitionDTO {
        public long Id {
            get;
            set;
        }
        public string Description {
            get;
            set;
        }
        public string Receiver {
            get;
            set;
        }
        public System.DateTime? Deadline {
            get;
            set;
        }
        public PrivaVia.Product.F2.Common.Requisitions.RequisitionStatusTypes Status {
            get;
            set;
        }
        public System.DateTime? InternalDeadline {
            get;
            set;
        }
    }
    /// <summary>
    /// Pairs a template string with a display name. The shared Default instance has a null
    /// Template.
    /// </summary>
    public class PublicDisclosureTemplate {
        /// <summary>
        /// Holds the localizer delegate. It must be assigned before Default is built, and the
        /// static constructor does that.
        /// </summary>
        private static PrivaVia.Utility.LocalizeFormatDelegate _;
        public string Template {
            get;
            set;
        }
        public string DisplayName {
            get;
            set;
        }
        public static readonly PublicDisclosureTemplate Default;
        /// <summary>
        /// Runs once, on first use of the type. Assigning _ first matters: Default's DisplayName
        /// calls _, and with the two lines swapped _ would still be null, the call would throw, and
        /// the error would surface as TypeInitializationException.
        /// </summary>
        static PublicDisclosureTemplate() {
            _ = PrivaVia.Utility.FileLocalizer.Default.Localize;
            // The key is passed with an empty argument array because there are no values to format
            // in. The resulting text is stored once and not looked up again.
            Default = new PublicDisclosureTemplate { Template = null, DisplayName = _("Standard template#publicdisclosure", System.Array.Empty<object>()) };
        }
    }
    /// <summary>
    /// DossierNodeIds is a list, so it can hold the same id twice. No constructor creates it, so it
    /// is null until set.
    /// </summary>
    public class RemoveDossiersFromPublicDisclosureArgs {
        public long CaseNodeId {
            get;
            set;
        }
        public System.Collections.Generic.List<long> DossierNodeIds {
            get;
            set;
        }
        public System.DateTime LastUpdated {
            get;
            set;
        }
    }
    public class RemoveDuplicateDocumentsArgs {
        public long CaseNodeId {
            get;
            set;
        }
    }
    /// <summary>
    /// Bundles the save-settings arguments with the create arguments. Each carries its own
    /// CaseNodeId and options, set independently of the other.
    /// </summary>
    public class SaveAndCreateFullPublicDisclosureArgs {
        public SavePublicDisclosureContentSettingsArgs SavePublicDisclosureContentSettingsArgs {
            get;
            set;
        }
        public CreateFullPublicDisclosureArgs CreateFullPublicDisclosureArgs {
            get;
            set;
        }
    }
    /// <summary>
    /// Holds the same settings as CreateFullPublicDisclosureArgs but non-nullable, so unset bools
    /// read false and unset enums read their zero value. It names the cleanup option
    /// RemoveUnwantedContent rather than RemoveUnwantedFiles.
    /// </summary>
    public class SavePublicDisclosureContentSettingsArgs {
        public long CaseNodeId {
            get;
            set;
        }
        public bool CreateNewDossierForPublicDisclosure {
            get;
            set;
        }
        public bool RemoveUnwantedContent {
            get;
            set;
        }
        public IncludedContent IncludedContent {
            get;
            set;
        }
        public string DossierTitle {
            get;
            set;
        }
        public PublicDisclosureSortProperties SortProperty {
            get;
            set;
        }
        public PublicDisclosureSortDirection SortDirection {
            get;
            set;
        }
        public System.DateTime LastUpdated {
            get;
            set;
        }
        public bool SeperateCases {
            get;
            set;
        }
        public bool RemoveDuplicateDocuments {
            get;
            set;
        }
        public string Template {
            get;
            set;
        }
    }
    public class SetAsOriginalForDuplicatesArgs {
        public long CaseNodeId {
            get;
            set;
        }
        public long DocumentToBeSetAsOriginalId {
            get;
            set;
        }
    }
}
namespace PrivaVia.Product.F2.Common.ProgressCodes {
    /// <summary>
    /// Carries the progress codes to delete and a Confirmed flag. Confirmed starts false and
    /// ProgressCodes null until set.
    /// </summary>
    public class DeleteProgressCodesArgs : IUserConfirmationArgs {
        public System.Collections.Generic.List<ProgressCode> ProgressCodes {
            get;
            set;
        }
        public bool Confirmed {
            get;
            set;
        }
    }
    /// <summary>
    /// Returns a list of progress codes, null until set.
    /// </summary>
    public class DeleteProgressCodesResult {
        public System.Collections.Generic.List<ProgressCode> ProgressCodes {
            get;
            set;
        }
    }
}
