/*
 * Turns a report request into results by asking ReportDataProviderFactory for a provider built
 * from the arguments and then either returning that provider's row count or fetching one page of
 * rows. Fetched rows first get the foundation's format strings applied, which swaps each formatted
 * column for a string column at the same position. Column metadata is then built from the finished
 * table by matching each column name to a foundation column, so formatting must run before
 * GetColumns.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;

using PrivaVia.Log;
using PrivaVia.Castle;
using PrivaVia.Utility;
using PrivaVia.Product.F2.Common.CurrentUser;

using CPort.Domain;
using CPort.Domain.Report;
using CPort.Domain.Enums;
using CPort.Domain.Foundation;

namespace PrivaVia.Cabinet.Server.Server.CPort.ReportData.Handlers
{
    internal class ReportingHandler : IReportingHandler
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ReportDataProviderFactory));

        /// <summary>
        /// Creates a fresh provider per call, so no provider state carries over between a count
        /// request and a data request.
        /// </summary>
        public ReportDataInfoDTO FetchDataRowCount(ReportDataProviderArgs args)
        {
            Logger.Info($"Fetching row count for configuration (NodeId: {args.Configuration.NodeId})");

            var provider = ReportDataProviderFactory.CreateDataSourceProvider(args);

            ReportDataInfoDTO rowCount = new ReportDataInfoDTO()
            {
                TotalRows = provider.FetchQueryRowCount()
            };

            return rowCount;
        }

        public ReportDataDTO FetchData(ReportDataProviderArgs args)
        {
            Logger.Info($"Fetching Data for configuration (NodeId: {args.Configuration.NodeId})");

            var provider = ReportDataProviderFactory.CreateDataSourceProvider(args);            

            // PageNumber and PageSize are passed as given; the provider decides whether paging
            // applies or a row limit is used instead.
            DataTable ReportTableData = provider.FetchData(args.PageNumber, args.PageSize);          

            this.ApplyFormatToDataTableRows(ReportTableData, args.Foundation);            

            return new ReportDataDTO
            {
                Columns = GetColumns(args.Foundation, ReportTableData),
                DataRows = ReportTableData,
                Executed = DateTime.Now
            };
        }

        /// <summary>
        /// Only columns present in the table with a non-empty FormatString are touched; the others
        /// keep their original type and values.
        /// </summary>
        private void ApplyFormatToDataTableRows(DataTable reportTableData, FoundationDefinition foundation)
        {
            List<ReportFoundationColumn> columnsWithFormats = foundation.Columns
                .Where(column => reportTableData.Columns.Contains(column.Id) && !column.FormatString.IsNullOrEmpty())
                .ToList();

            // A parallel string column is needed because the original column keeps its typed
            // values and cannot hold formatted text.
            foreach (ReportFoundationColumn column in columnsWithFormats) reportTableData.Columns.Add(column.Id + "_formatted", typeof(string));

            foreach (DataRow row in reportTableData.Rows) ApplyFormatToDataTableRow(row, columnsWithFormats);

            foreach (ReportFoundationColumn column in columnsWithFormats)
            {
                // The ordinal is read before removal because it no longer exists afterwards.
                // Example: columns A, B, C where B is formatted gives A, B, C, B_formatted;
                // removing B leaves B_formatted at index 2, and after renaming, SetOrdinal(1)
                // restores A, B, C with B now a string column.
                Int32 ordinal = reportTableData.Columns[column.Id].Ordinal;
                
                reportTableData.Columns.Remove(column.Id);

                DataColumn newFormattedColumn = reportTableData.Columns[column.Id + "_formatted"];

                newFormattedColumn.ColumnName = column.Id;
                newFormattedColumn.SetOrdinal(ordinal);
            }
        }

        private void ApplyFormatToDataTableRow(DataRow row, List<ReportFoundationColumn> columns)
        {
            // Each value is passed as argument {0}, so a FormatString such as "{0:N2}" turns
            // 3.14159 into "3.14" under the current culture.
            foreach (ReportFoundationColumn column in columns) row[column.Id + "_formatted"] = string.Format(column.FormatString, row[column.Id]);
        }

        private static List<ReportDataColumn> GetColumns(FoundationDefinition reportDef, DataTable reportTableData)
        {
            List<ReportDataColumn> columns = new List<ReportDataColumn>();

            foreach (DataColumn col in reportTableData.Columns)
            {
                ReportDataColumn domainColumn = GetColumn(reportDef, col);
                columns.Add(domainColumn);
            }
            return columns;
        }

        private static ReportDataColumn GetColumn(FoundationDefinition reportDef, DataColumn column)
        {
            // First throws if a table column has no foundation column with the same Id, so every
            // column the provider returns must be defined in the foundation.
            ReportFoundationColumn fColumn = reportDef.Columns.First(col => col.Id == column.ColumnName);
            return new ReportDataColumn
            {
                Id = fColumn.Id,
                HeaderText = fColumn.Name ?? fColumn.Id,
                DataType = fColumn.ColumnType
            };
        }
    }
}
