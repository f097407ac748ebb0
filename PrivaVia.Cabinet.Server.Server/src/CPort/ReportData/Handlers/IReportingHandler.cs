/*
 * Declares the two report-data steps for one ReportDataProviderArgs: fetching the row count and
 * fetching the data.
 */
using PrivaVia.Database;
using CPort.Domain;
using CPort.Domain.Configuration;

namespace PrivaVia.Cabinet.Server.Server.CPort.ReportData.Handlers
{
	interface IReportingHandler
	{
        ReportDataInfoDTO FetchDataRowCount(ReportDataProviderArgs args);
        ReportDataDTO FetchData(ReportDataProviderArgs args);
	}
}
