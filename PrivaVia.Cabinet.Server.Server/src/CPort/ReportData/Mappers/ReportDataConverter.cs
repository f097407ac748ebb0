/*
 * Produces Excel bytes from report data, either as a fresh workbook or merged into a stored
 * template document. Both paths write the rows to the worksheet named by the
 * ExcelMergeDataWorksheetName setting. The template path first loads the template's content by
 * node id as the current user and requires an .xlsx extension. It then has the reporting validator
 * confirm that the template's columns exist in the report before merging.
 */
using PrivaVia.Castle;
using PrivaVia.OpenXML;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Utility;
using CPort.Domain;
using CPort.Domain.Configuration;
using CPort.Domain.Interfaces;
using CPort.Domain.Report;
using CPort.Domain.Report.Conditions;
using CPort.ReportData.Validators;

namespace PrivaVia.Cabinet.Server.Server.CPort.ReportData.Mappers
{
    internal class ReportDataConverter : IReportDataConverter
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        private static string SheetName => CPortDBAppSettings.ExcelMergeDataWorksheetName;
        private readonly ICurrentUserService currentUserService = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
        private readonly IExcelExporter excelExporter;

        public ReportDataConverter()
        {
            excelExporter = PrivaVia.Utility.DependencyContainer.Resolve<IExcelExporter>();
        }

        public byte[] ToExcel(ReportDataDTO data) => excelExporter.ToByteArray(data.DataRows, SheetName);

        /// <summary>
        /// The column check runs before export, so a template whose sheet columns are missing from
        /// the report throws before any workbook is produced.
        /// </summary>
        public byte[] ToExcelUsingTemplate(ReportDataDTO data, IExcelTemplateProvider templateProvider)
        {
            var templateBytes = RetriveTemplateBytes(templateProvider.Template);
            var validator = ObjectContainer.PrivaViaInstance.Resolve<IReportingValidator>();

            validator.ReportDataWorksWithTemplate(data, templateBytes);

            return excelExporter.ToByteArray(templateBytes, data.DataRows, SheetName);
        }

        private byte[] RetriveTemplateBytes(ReportExcelTemplateInfo templateInfo)
        {
            var document = GetLatestTemplateDocumentContentFromNodeId(templateInfo.TemplateNodeId);

            if (document == null)
                throw new System.ApplicationException(_("Unable to find Excel document for merging"));

            return document;
        }

        private byte[] GetLatestTemplateDocumentContentFromNodeId(long nodeId)
        {
            var document = DocHandler.GetDocumentLogged(out var content, out var _,
                nodeId, -1, true, currentUserService.Context.CurrentUserInfo, false);

            // The comparison is exact and case-sensitive, so only the lowercase .xlsx extension is
            // accepted. Extensions such as .xlsm or .XLSX are rejected, and the message names the
            // format that was found.
            if (document.FileExtension != ".xlsx")
                throw new System.ApplicationException(_("The Excel document must be in .xlsx format.\nThe selected document is in the format {0} which is not supported for merging.",
                                                          document.FileExtension));

            return content;
        }
    }
}
