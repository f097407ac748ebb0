/*
 * Narrows working documents to the current user. The single-document lookup returns null when the
 * record is missing or its StaffId differs, and the list read filters on staffId in the query.
 * Content is decoded from the stored bytes to text. The user info and the raw content read come
 * from the base handler.
 */
using PrivaVia.Database.Generic;
using PrivaVia.EncodingTools;
using PrivaVia.Product.F2.Common;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server
{
    public class AutosaveRecoveryWorkingDocumentHandler : WorkingDocumentHandler
    {
        GenericHandler<AutosaveRecoveryWorkingDocument> Handler { get; }
        public AutosaveRecoveryWorkingDocumentHandler() : base()
        {
            Handler = new GenericHandler<AutosaveRecoveryWorkingDocument>(this);
        }
        public AutosaveRecoveryWorkingDocument GetAutosaveRecoveryWorkingDocument(int workingDocumentId) =>
            Handler.GetNullable(workingDocumentId) is AutosaveRecoveryWorkingDocument document
                && document.StaffId == _userInfo.StaffId ? document : null;
        public List<AutosaveRecoveryWorkingDocument> GetAutosaveRecoveryWorkingDocuments() =>
            Handler.Read("staffId = @param1", _userInfo.StaffId);
        public string GetHtmlWorkingDocumentContent(int workingDocumentId)
        {
            byte[] content = ReadContent(workingDocumentId);
            // No stored content gives null rather than an empty string.
            if (content is null)
            {
                return null;
            }
            return EncodingUtility.GetString(content, false);
        }
    }
}
