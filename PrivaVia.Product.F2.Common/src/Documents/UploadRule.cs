/*
 * One configurable upload check that TransferValidatorDTO runs against each file. Every criterion
 * left null matches any value. ResponseType decides whether a match counts as an error or a
 * warning, so one rule can yield at most one of the two.
 */
namespace PrivaVia.Product.F2.Common.Documents
{
    public class UploadRule
    {
        public UploadRuleResponseType ResponseType { get; set; }
        public string ResponseMessage { get; set; }
        public string FileType { get; set; }
        public int? SizeFrom { get; set; }
        public int? SizeTo { get; set; }
        public string Network { get; set; }
        public int? StaffId { get; set; }

        public bool IsWarning(string filetype, bool dossierDocumentOrApprovalDocumentUpload, long sizekBytes, string network, int staffId)
        {
            var retval = ResponseType == UploadRuleResponseType.Warning && IsMatch(filetype, dossierDocumentOrApprovalDocumentUpload, sizekBytes, network, staffId);
            return retval;
        }

        public bool IsError(string filetype, bool dossierDocumentOrApprovalDocumentUpload, long sizekBytes, string network, int staffId)
        {
            var retval = ResponseType == UploadRuleResponseType.Error && IsMatch(filetype, dossierDocumentOrApprovalDocumentUpload, sizekBytes, network, staffId);
            return retval;
        }

        private bool IsMatch(string filetype, bool dossierDocumentOrApprovalDocumentUpload, long sizekBytes, string network, int staffId)
        {
            // A rule with a FileType never matches dossier or approval-document uploads, whereas
            // FileType null matches every upload. Both size bounds are inclusive. For example,
            // FileType "pdf", SizeFrom 100 and Network "remote" match a 150 kb remote pdf, but not
            // one of 99 kb or one uploaded locally.
            var retval = ((FileType == null) || (FileType == filetype && !dossierDocumentOrApprovalDocumentUpload)) &&
                         !(SizeFrom != null && SizeFrom > sizekBytes) && !(SizeTo != null && SizeTo < sizekBytes) && ((Network == null) || (Network == network)) &&
                         ((StaffId == null) || (StaffId == staffId)); //apply to all staff if null
            return retval;
        }
    }
}
