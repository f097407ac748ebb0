using System.Collections;
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;

namespace PrivaVia.Cabinet.Server.Server
{
    /// <summary>
    /// Saves a report: an HTML template merged with merge data, rendered to PDF and stored as a
    /// document on a dossier.
    /// </summary>
    public static class AdvancedRasteringService
    {
        /// <summary>
        /// Merges the template named by titleType in the template group (case template directory),
        /// with the merge data as "c", and stores the PDF on the dossier under the given title.
        /// Returns the new document's node id, or null when the group does not define the template.
        /// When security groups are given, the dossier is restricted to them, saved with inherit off.
        /// </summary>
        public static long? TrySaveReport(string templateGroupName, Hashtable mergeData, int pdfPriority, string title, TitleType titleType,
            long dossierNodeId, NodeHandler.DocumentInsertPosition? insertPosition, List<NodeAccess> securityGroups)
        {
            string templateDir = F2HtmlTemplateHandler.CaseTemplateDir;
            if (!HtmlMerge.TemplateNameIsDefined(templateGroupName, titleType.ToString(), templateDir))
                return null;

            string html = HtmlMerge.Merge("c", mergeData, templateGroupName, titleType.ToString(), templateDir);

            byte[] content;
            using (var pdf = HtmlToPdfConverter.ConvertHtmlToPdfTmpFile(html, templateDir))
                content = pdf.ReadAllBytes();

            EsdhUserInfo user = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            if (securityGroups != null && securityGroups.Count > 0)
                NodeAccessHandler.SetNodeSecurityGroups(dossierNodeId, securityGroups, false, true, true, user, true, null, true, true);

            var document = new Document(user.Login, user.StaffId) { Name = title, FileExtension = ".pdf" };
            return DocHandler.CreateDocument(document, content, Document.ContentMd5(content), dossierNodeId, user,
                pdfPriority: pdfPriority, insertPosition: insertPosition);
        }
    }
}
