/*
 * Serves report data, row counts, Excel exports and the list of Excel templates. Overloads taking
 * a configuration id load the saved configuration, while overloads taking a ConfigurationDTO first
 * require the AccessToCPort privilege. Both reach FetchData, which builds validated provider args,
 * fetches through the reporting handler and logs an event. It then optionally pivots the result
 * and finally renames the data columns to their header texts. Collaborators are resolved from the
 * container on every property access rather than held in fields.
 */
using PrivaVia.Castle;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using PrivaVia.ErrorHandling;
using PrivaVia.Functional;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;
using PrivaVia.Cabinet.Server.Server.CPort.ReportConfiguration.Logging;
using PrivaVia.Cabinet.Server.Server.CPort.ReportData.Handlers;
using PrivaVia.Cabinet.Server.Server.CPort.ReportData.Mappers;
using PrivaVia.Cabinet.Server.Server.CPort.ReportFoundation;
using PrivaVia.Cabinet.Server.Server.CPort.Server.ReportConfiguration;
using PrivaVia.Cabinet.Server.Server.F2;
using CPort.Domain;
using CPort.Domain.Configuration;
using CPort.Domain.Enums;
using CPort.Domain.Foundation;
using CPort.Domain.Report;
using CPort.Domain.Report.Conditions;
using CPort.ReportData.Validators;

namespace PrivaVia.Cabinet.Server.Server.CPort.ReportData
{
    public class ReportingService : IReportingService
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ReportingService));
        #region Dependency injects

        /// <summary>
        /// Each access calls Resolve, so every use gets whatever the container returns at that
        /// moment.
        /// </summary>
        private IReportingHandler ReportingHandler => ObjectContainer.PrivaViaInstance.Resolve<IReportingHandler>();

        private IReportDataConverter ReportDataExcelConverter => ObjectContainer.PrivaViaInstance.Resolve<IReportDataConverter>();

        private IReportingValidator ReportValidator => ObjectContainer.PrivaViaInstance.Resolve<IReportingValidator>();

        private IReportConfigurationService ConfigurationService => ObjectContainer.PrivaViaInstance.Resolve<IReportConfigurationService>();

        private IFoundationService FoundationService => ObjectContainer.PrivaViaInstance.Resolve<IFoundationService>();

        private CPortEventLogHandler cPortEventLogHandler { get; } = new CPortEventLogHandler();
        #endregion Dependency injects

        /// <summary>
        /// Returns count information through FetchDataRowCount rather than the rows themselves, and
        /// no fetch event is logged on this path.
        /// </summary>
        public ReportDataInfoDTO GetDataRows(long reportConfigurationId, List<ReportColumnConditionDTO> userConditions)
        {
            var reportConfiguration = ConfigurationService.GetConfiguration(reportConfigurationId);

            var foundation = FoundationService.GetFoundationDefinition(reportConfiguration.FoundationId);

            var args = ReportDataProviderArgs.CreateArgsWithValidation(foundation, reportConfiguration, userConditions);

            return ReportingHandler.FetchDataRowCount(args);
        }

        /// <summary>
        /// An unsaved configuration can only be evaluated by a user holding the AccessToCPort
        /// privilege, and this check runs before any foundation lookup.
        /// </summary>
        public ReportDataInfoDTO GetDataRows(ConfigurationDTO configuration, List<ReportColumnConditionDTO> userConditions)
        {
            if (!ReportValidator.UserIsCPortAdmin())
                throw new AccessDeniedException("The user lacks a privilege to fetch data from an unsaved report configuration");

            var foundation = FoundationService.GetFoundationDefinition(configuration.FoundationId);

            var args = ReportDataProviderArgs.CreateArgsWithValidation(foundation, configuration, userConditions);

            return ReportingHandler.FetchDataRowCount(args);
        }

        /// <summary>
        /// page and pageSize flow unchanged into the provider args. The defaults of 0 and null are
        /// also the values the Excel export uses.
        /// </summary>
        public ReportDataDTO GetReportData(long reportConfigurationId, List<ReportColumnConditionDTO> userConditions, int page = 0, int? pageSize = null)
        {
            var result = ConfigurationService.GetConfiguration(reportConfigurationId);

            var reportDataDto = FetchData(result, userConditions, page, pageSize);

            return reportDataDto;
        }

        /// <summary>
        /// Uses the same privilege gate as the configuration-based GetDataRows, but here the
        /// message is localized.
        /// </summary>
        public ReportDataDTO GetReportData(ConfigurationDTO configuration, List<ReportColumnConditionDTO> userConditions, int page = 0, int? pageSize = null)
        {
            if (!ReportValidator.UserIsCPortAdmin())
                throw new AccessDeniedException(_("The user lacks a privilege to fetch data from an unsaved report configuration"));

            var reportDataDto = FetchData(configuration, userConditions, page, pageSize);

            return reportDataDto;
        }

        public IEnumerable<ReportExcelTemplateInfo> GetExcelTemplates()
        {
            var parentId = GetTemplateFolderId();
            // Documents are listed as the system user, so the result does not depend on the
            // caller's own document access. When no folder is found, the method returns an empty
            // sequence instead of failing.
            if (parentId.HasValue)
                return DocHandler.GetNoneHiddenChildrenDocuments(parentId.Value, false, EmployeeHandler.GetSystemUser())
                    .Where(document => IsValidExcelTemplateExtension(document.FileExtension))
                    .Select(x => new ReportExcelTemplateInfo { Title = x.Title, TemplateNodeId = x.NodeId });

            Logger.Debug("No F2 Analytics excel template folder found");
            return Enumerable.Empty<ReportExcelTemplateInfo>();
        }

        /// <summary>
        /// Uses the ExcelMergeTemplatePath setting when it is set, and otherwise the localized
        /// default folder under Standard. The lookup runs as the system user, and a null result
        /// means no folder.
        /// </summary>
        private static long? GetTemplateFolderId()
        {
            Maybe<string> path = CPortDBAppSettings.ExcelMergeTemplatePath.Value;

            if (path.HasNoValue)
            {
                Logger.Debug("ExcelMergeTemplatePath has no value, so we default to the standard folder");
                path = "Standard/" + _("Reporttemplates#cPortExcelMerge");
            }

            return DocumentTemplateHandler.GetTemplateFolderIdByPath(path.Value, EmployeeHandler.GetSystemUser());
        }

        /// <summary>
        /// Uses substring matching, so any extension containing .xlt (such as .xltx) or .xlsx
        /// passes.
        /// </summary>
        private static bool IsValidExcelTemplateExtension(string extension)
        {
            return extension.Contains(".xlt") || extension.Contains(".xltm") || extension.Contains(".xlsx");
        }

        public byte[] GetReportInExcel(long reportConfigurationId, List<ReportColumnConditionDTO> userConditions)
        {
            var configuration = ConfigurationService.GetConfiguration(reportConfigurationId);

            var excel = FetchReportAsExcel(configuration, userConditions);
            return excel;
        }

        public byte[] GetReportInExcel(ConfigurationDTO configuration, List<ReportColumnConditionDTO> userConditions)
        {
            if (!ReportValidator.UserIsCPortAdmin())
                throw new AccessDeniedException(_("The user lacks a privilege to fetch data from an unsaved report configuration"));

            var excel = FetchReportAsExcel(configuration, userConditions);
            return excel;
        }

        /// <summary>
        /// Exports the whole result set, with page 0 and no page size. A missing template or a
        /// template node id of 0 produces a plain workbook. Otherwise the configuration itself is
        /// passed as the template provider.
        /// </summary>
        private byte[] FetchReportAsExcel(ConfigurationDTO configuration, List<ReportColumnConditionDTO> userConditions)
        {
            var reportData = FetchData(configuration, userConditions, 0, null);

            if (configuration.Template is null || configuration.Template.TemplateNodeId.Equals(0))
                return ReportDataExcelConverter.ToExcel(reportData);

            Logger.Info($"Exporting ReportData using Excel template ({configuration.Template.Title}: {configuration.Template.TemplateNodeId})");
            return ReportDataExcelConverter.ToExcelUsingTemplate(reportData, configuration);
        }

        /// <summary>
        /// The order of steps matters. Pivoting and the header rename both match data columns by
        /// their column ids, so the rename must come last.
        /// </summary>
        private ReportDataDTO FetchData(ConfigurationDTO configuration, List<ReportColumnConditionDTO> userConditions, int page, int? pageSize)
        {
            var foundation = FoundationService.GetFoundationDefinition(configuration.FoundationId);
            var args = ReportDataProviderArgs.CreateArgsWithValidation(foundation, configuration, userConditions, page, pageSize);
            var result = ReportingHandler.FetchData(args);

            var foundationType = foundation.GetFoundationType();
            // A NodeId of 0 selects the unsaved-configuration event, and any other NodeId logs the
            // regular fetch event.
            var isSaved = configuration.NodeId.Equals(0);
            if (isSaved)
            {
                cPortEventLogHandler.LogUnsavedConfigurationFetchDataEvent(configuration, foundationType);
            }
            else 
            {
                cPortEventLogHandler.LogFetchDataEvent(configuration, foundationType);
            }
            

            if (configuration.Pivot)
                PivotData(result);

            SetColumnNames(result);
            return result;
        }

        /// <summary>
        /// Pivots the data based on the last two columns of the data row
        /// using the second to last column as category and last column as the data.
        /// This means that the resulting report will have fewer rows but more columns.
        /// </summary>
        private static void PivotData(ReportDataDTO result)
        {
            // Needs at least two columns, because with fewer the index lookups throw. Example:
            // columns Dept, Month and Hours make Month the pivot field and Hours the data field.
            var lastIndex = result.Columns.Count - 1;
            var pivotFieldName = result.Columns[lastIndex - 1].Id;
            var dataFieldName = result.Columns[lastIndex].Id;

            result.DataRows = DataTableUtility.PivotTransformation(result.DataRows, pivotFieldName, dataFieldName, null);

            // The pivot and data column descriptors are removed first. Then every DataTable column
            // without a descriptor gets a new one, so the columns generated from pivot values are
            // appended at the end.
            result.Columns.RemoveAll(column => column.Id.Equals(pivotFieldName) || column.Id.Equals(dataFieldName));
            foreach (DataColumn dataColumn in result.DataRows.Columns)
            {
                if (result.Columns.Exists(column => column.Id.Equals(dataColumn.ColumnName)))
                    continue;

                result.Columns.Add(ConvertToReportDataColumn(dataColumn));
            }
        }

        /// <summary>
        /// Descriptors built for pivoted columns use the DataTable column name as both the id and
        /// the header text.
        /// </summary>
        private static ReportDataColumn ConvertToReportDataColumn(DataColumn dataColumn)
        {
            var column = new ReportDataColumn
            {
                Id = dataColumn.ColumnName,
                HeaderText = dataColumn.ColumnName,
                DataType = ConvertToType(dataColumn.DataType),
            };

            return column;
        }

        /// <summary>
        /// Only double and int map to Number. Other numeric types such as decimal or long fall
        /// through to Text, as do strings and any other type.
        /// </summary>
        private static ReportColumnDataType ConvertToType(Type columnType)
        {
            switch (columnType)
            {
                case Type doubleType when doubleType == typeof(double):
                case Type intType when intType == typeof(int):
                    return ReportColumnDataType.Number;

                case Type dateTime when dateTime == typeof(DateTime):
                    return ReportColumnDataType.DateTime;

                case Type boolType when boolType == typeof(bool):
                    return ReportColumnDataType.Bool;

                default:
                    return ReportColumnDataType.Text;
            }
        }

        /// <summary>
        /// Transfers column names from ReportConfigurationColumns to the DataTable of DataRows
        /// </summary>
        private static void SetColumnNames(ReportDataDTO reportData)
        {
            // Descriptors whose id has no matching DataTable column are skipped. After this loop
            // the table is keyed by header text, which is what template validation compares
            // against.
            foreach (var column in reportData.Columns)
            {
                if (!reportData.DataRows.Columns.Contains(column.Id))
                    continue;

                reportData.DataRows.Columns[column.Id].ColumnName = column.HeaderText;
            }
        }
    }
}
