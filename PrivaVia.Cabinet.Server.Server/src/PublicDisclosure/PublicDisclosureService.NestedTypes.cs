/*
 * Adds nested helpers to the public disclosure service. They create a basic dossier through the
 * dossier import factory, expose the ignore filter as a DTO, and provide a key type that compares
 * documents by MD5 and file extension. They also provide a counter set that numbers cases,
 * dossiers, documents, remarks and requisitions. The counter methods must be called in nesting
 * order: NewCase, then NewDossier, then the document-level calls. WriteToMergeData then copies the
 * current numbers into merge data.
 */
using System.Collections;
using Newtonsoft.Json;

    using PrivaVia.Authenticate.Client;
namespace PrivaVia.Cabinet.Server.Server.PublicDisclosure {
    using System.Collections.Concurrent;
    using System.Net.Mail;

    using PrivaVia.CMail;
    using PrivaVia.Product.F2.Common;
    using PrivaVia.Product.F2.Common.CurrentUser;
    using PrivaVia.Product.F2.Common.MergeFields;
    using PrivaVia.Product.F2.Common.PublicDisclosure;

    using Document = PrivaVia.Product.F2.Common.Document;

    public partial class PublicDisclosureService {
        /// <summary>
        /// Creates a new dossier with the specified caseNodeId parameter.
        /// </summary>
        /// <param name="dossierTitle">Title of the dossier to be created. If this value is null, the default dossier title will be created.</param>
        /// <param name="caseNodeId">The case where the dossier should be placed</param>
        /// <returns>DossierID of the newly created dossier.</returns>
        private long CreateBasicDossier(string dossierTitle, string bodyText, long? caseNodeId, bool skipCreateLocation = false) {
            // A null or whitespace title is replaced by the localized default. The current user is
            // both responsible and sender, and the access type is left null.
            var provider = this.DossierImportFactory;
            return provider.CreateBasicDossier(
                title: string.IsNullOrWhiteSpace(dossierTitle) ? _("Public disclosure report title") : dossierTitle,
                responsible: provider.GetCurrentUserReference(),
                sender: provider.GetCurrentUserReference(),
                logStatement: "Created for public disclosure",
                caseNodeId: caseNodeId,
                accessType: null,
                bodyText: bodyText,
    skipCreateLocation: skipCreateLocation
);
        }
        /// <summary>
        /// The ignoreFilters field belongs to the service. When it is null, an empty DTO is
        /// returned.
        /// </summary>
        public IgnoreFilterDTO GetPublicDisclosureIgnoreFilter() {
            return ignoreFilters == null
                ? new IgnoreFilterDTO()
                : ignoreFilters.ToDTO();
        }
        /// <summary>
        /// A key for matching documents that have the same content hash and file extension.
        /// Equality compares both strings, and the hash comes from their concatenation, so equal
        /// keys hash equally in dictionaries and sets.
        /// </summary>
        public class FileExtensionMD5 {
            public string MD5 { get; set; }
            public string FileExtension { get; set; }
            public FileExtensionMD5(string md5, string fileExtension) {
                this.MD5 = md5;
                this.FileExtension = fileExtension;
            }
            public FileExtensionMD5(Document doc) {
                this.MD5 = doc.Md5;
                this.FileExtension = doc.FileExtension;
            }
            public override bool Equals(object obj) {
                var other = obj as FileExtensionMD5;
                if (other == null)
                    return false;
                return other.MD5 == this.MD5 && other.FileExtension == this.FileExtension;
            }
            public override int GetHashCode() {
                return (this.MD5 + this.FileExtension).GetHashCode();
            }
        }
        /// <summary>
        /// Running counters for numbering report items. A zero counter means that level has not
        /// started and is left out of the merge data.
        /// </summary>
        private class Indices {
            public int CaseIndex { get; set; }
            public int DossierIndexWithinCase { get; set; }
            public int DossierIndexTotal { get; set; }
            public int DocumentIndexWithinDossier { get; set; }
            public int DocumentIndexWithinCase { get; set; }
            public int DocumentIndexTotal { get; set; }
            public int IndexAfterRegularDocuments { get; set; }
            public int RemarkIndex { get; set; }
            public int RequisitionIndex { get; set; }
            /// <summary>
            /// Only positive counters are written, so a zero counter leaves any earlier value for
            /// that key in the hashtable. DocumentIndexTotal is never written here.
            /// </summary>
            public void WriteToMergeData(Hashtable mergeData) {
                if (this.CaseIndex > 0) {
                    mergeData[MergeFieldConstants.Case + "index"] = CaseIndex;
                }
                if (this.DossierIndexWithinCase > 0) {
                    mergeData[MergeFieldConstants.Dossier + "indexWithinCase"] = DossierIndexWithinCase;
                }
                if (this.DossierIndexTotal > 0) {
                    mergeData[MergeFieldConstants.Dossier + "indexTotal"] = DossierIndexTotal;
                }
                if (DocumentIndexWithinDossier > 0) {
                    mergeData[MergeFieldConstants.Document + "indexWithinDossier"] = DocumentIndexWithinDossier;
                }
                if (DocumentIndexWithinCase > 0) {
                    mergeData[MergeFieldConstants.Document + "indexWithinCase"] = DocumentIndexWithinCase;
                }
                if (this.IndexAfterRegularDocuments > 0) {
                    mergeData[MergeFieldConstants.Document + "indexAfterRegular"] = IndexAfterRegularDocuments;
                }
                if (this.RemarkIndex > 0) {
                    mergeData["remark_index"] = RemarkIndex;
                }
                if (this.RequisitionIndex > 0) {
                    mergeData["requistion_index"] = RequisitionIndex;
                }
            }
            /// <summary>
            /// Total dossier and document counters keep counting across cases. Only the within-case
            /// and per-dossier counters restart.
            /// </summary>
            public void NewCase() {
                this.CaseIndex++;
                this.DossierIndexWithinCase = 0;
                this.DocumentIndexWithinCase = 0;
                this.ClearForNewDossier();
            }
            private void ClearForNewDossier() {
                this.DocumentIndexWithinDossier = 0;
                this.IndexAfterRegularDocuments = 0;
                this.RemarkIndex = 0;
                this.RequisitionIndex = 0;
            }
            /// <summary>
            /// Both dossier counters advance together. The per-dossier document, remark and
            /// requisition numbering restarts at zero.
            /// </summary>
            public void NewDossier() {
                this.DossierIndexWithinCase++;
                this.DossierIndexTotal++;
                this.ClearForNewDossier();
            }
            /// <summary>
            /// Advances the document number at all three levels: total, within the dossier and
            /// within the case.
            /// </summary>
            public void NewDocument() {
                this.DocumentIndexTotal++;
                this.DocumentIndexWithinDossier++;
                this.DocumentIndexWithinCase++;
            }
            /// <summary>
            /// A remark also counts as a document. For example, after three documents in a dossier,
            /// NewRemark and then NewRequisition give DocumentIndexWithinDossier 4 and 5,
            /// IndexAfterRegularDocuments 1 and 2, and RemarkIndex 1 and RequisitionIndex 1.
            /// </summary>
            public void NewRemark() {
                this.IndexAfterRegularDocuments++;
                this.RemarkIndex++;
                this.NewDocument();
            }
            /// <summary>
            /// Same pattern as remarks, but it advances the requisition counter instead.
            /// </summary>
            public void NewRequisition() {
                this.IndexAfterRegularDocuments++;
                this.RequisitionIndex++;
                this.NewDocument();
            }
        }
    }
}
