/*
 * Chooses the data provider for a foundation's data source type. SQL tables and SQL views share
 * the SQL-backed provider, and any other type throws ArgumentException, so a new source type needs
 * a new case here.
 */
using System;
using CPort.Domain.Enums;

namespace PrivaVia.Cabinet.Server.Server.CPort.ReportData.Handlers
{
    internal static class ReportDataProviderFactory
    {
        public static IReportDataProvider CreateDataSourceProvider(ReportDataProviderArgs args)
        {
            var reportDataSourceType = args.Foundation.DataSourceType;
            switch (reportDataSourceType)
            {
                case DataSourceType.SqlTable:
                case DataSourceType.SqlView:
                     return new SqlReportDataProvider(args);
                default:
                    throw new ArgumentException("No such data source type defined.", nameof(reportDataSourceType));
            }
        }
    }
}
