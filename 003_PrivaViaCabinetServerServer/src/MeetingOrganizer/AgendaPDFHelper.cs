using System.Collections.Generic;
using System.IO;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.F2Manager;
using PrivaVia.Product.F2.Common.MeetingOrganizer;
using PrivaVia.Windows.FileHandling;

namespace PrivaVia.Cabinet.Server.Server.MeetingOrganizer
{
    /// <summary>
    /// Builds the PDF of a meeting's agenda or minutes, with the PDF versions of the selected
    /// documents of its agenda items (the annexes) after it.
    /// </summary>
    public class AgendaPDFHelper
    {
        private ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
        private EsdhUserInfo CurrentUserInfo => CurrentUserService.Context.CurrentUserInfo;

        /// <summary>
        /// The items come in their numbered order; onlyOpenAgendaItems leaves the closed ones out,
        /// and agendaItemIds, when given, keeps only those. The titles of selected documents that
        /// have no PDF version come back in documentsWithoutPdf.
        /// </summary>
        public byte[] GetPdfContent(Meeting meeting, bool addAnnexes, out List<string> documentsWithoutPdf, PdfType pdfType, bool onlyOpenAgendaItems, IEnumerable<long> agendaItemIds)
        {
            documentsWithoutPdf = new List<string>();
            var agendaItems = meeting.Agenda.AgendaItems
                .Where(i => !onlyOpenAgendaItems || i.ConfidentialityType != AgendaItemConfidentiality.Closed)
                .Where(i => agendaItemIds == null || agendaItemIds.Contains(i.Id))
                .OrderBy(i => i.Number)
                .ToList();

            var files = new List<string> { new AgendaPDFGenerator().CreateMeetingPDF(meeting, agendaItems, pdfType) };
            try
            {
                if (addAnnexes)
                {
                    var documents = agendaItems
                        .Where(i => i.MeetingDossiersBucket != null)
                        .SelectMany(i => i.MeetingDossiersBucket.MeetingDossiers)
                        .Where(d => d.Attachments != null)
                        .SelectMany(d => d.Attachments.OfType<DocumentDTO>().Where(a => a.IsSelected));
                    foreach (var document in documents)
                    {
                        if (DocHandler.GetPdfTransformation(out var content, out _, document.DocumentId, CurrentUserInfo) && content != null)
                        {
                            var file = new TemporaryFile(F2GeneralServerAppSettings.TmpDir, ".pdf", false);
                            File.WriteAllBytes(file.FilePath, content);
                            files.Add(file.FilePath);
                        }
                        else
                            documentsWithoutPdf.Add(document.Title);
                    }
                }
                return global::PrivaVia.PdfSharp.Utility.ConcatenatePDFFiles(global::PrivaVia.PdfSharp.Utility.GetFilesToConcatenate(files));
            }
            finally
            {
                foreach (var file in files)
                    File.Delete(file);
            }
        }

        /// <summary>
        /// Reads the file and deletes it.
        /// </summary>
        public byte[] GetByteContentAndDeleteTempFile(string path)
        {
            var content = File.ReadAllBytes(path);
            File.Delete(path);
            return content;
        }
    }
}
