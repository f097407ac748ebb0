using System.Collections.Generic;
using System.IO;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.F2Manager;
using PrivaVia.Product.F2.Common.MeetingOrganizer;

namespace PrivaVia.Cabinet.Server.Server.MeetingOrganizer
{
    /// <summary>
    /// Builds the PDF of a meeting's agenda or minutes, with the PDF versions of the selected
    /// documents of its agenda items (the annexes, each under its appendix header) after it.
    /// </summary>
    public class AgendaPDFHelper
    {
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
            var headers = new List<string> { null };
            try
            {
                if (addAnnexes)
                {
                    var meetingDossierHandler = new MeetingDossierHandler();
                    foreach (var agendaItem in agendaItems.Where(i => i.MeetingDossiersBucket != null))
                    {
                        files.AddRange(meetingDossierHandler.GetMeetingDossierDocumentsPdf(meeting.Title, agendaItem, out _, out var withoutPdf, out var itemHeaders));
                        headers.AddRange(itemHeaders);
                        documentsWithoutPdf.AddRange(withoutPdf);
                    }
                }
                return global::PrivaVia.PdfSharp.Utility.ConcatenatePDFFiles(global::PrivaVia.PdfSharp.Utility.GetFilesToConcatenate(files, headers), F2HtmlTemplateHandler.HeaderParameters);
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
