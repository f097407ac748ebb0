/*
 * Supplies the shared state and limit rules for report data providers. The constructor copies the
 * foundation, the configuration and the two prebuilt condition trees out of a
 * ReportDataProviderArgs, and subclasses implement the paged fetch and the row count. The timeout
 * and row-limit helpers both resolve to the smallest of three candidate limits.
 */
using System.Data;
using System.Linq;
using PrivaVia.Log;
using CPort.Domain;
using CPort.Domain.Configuration;
using CPort.Domain.Foundation;
using CPort.Domain.Report.Conditions;

namespace PrivaVia.Cabinet.Server.Server.CPort.ReportData.Handlers
{
    internal abstract class ReportDataProvider : IReportDataProvider
    {
        protected FoundationDefinition Foundation { get; }
        protected ConfigurationDTO Configuration { get; }
        protected ReportCondition ColumnConditions { get; }
        protected ReportCondition FunctionConditions { get; }

        public ReportDataProvider(ReportDataProviderArgs args)
        {
            Foundation = args.Foundation;
            Configuration = args.Configuration;
            ColumnConditions = args.ColumnConditions;
            FunctionConditions = args.FunctionConditions;
        }

        public abstract DataTable FetchData(int pageNumber, int? pageSize);
        public abstract long FetchQueryRowCount();

        protected int GetTimeOut()
        {
            return GetPropertyLimit(Configuration.TimeoutSeconds, Foundation.TimeoutSeconds ?? CPortDBAppSettings.FoundationDefaultTimeOut, CPortDBAppSettings.ServerTimeOutLimit);
        }

        protected int GetRowLimit()
        {
            return GetPropertyLimit(Configuration.MaxRows, Foundation.MaxRows ?? CPortDBAppSettings.FoundationDefaultRows, CPortDBAppSettings.MaxRows);
        }

        /// <summary>
        /// The lifted Min over int? skips nulls, so a missing or non-positive configuration limit
        /// drops out of the comparison. The other two values are never null, so the cast always
        /// succeeds. Example: configuration 30, foundation 60 and server 120 gives 30, while
        /// configuration 0 gives 60.
        /// </summary>
        private int GetPropertyLimit(int? configurationLimit, int foundationLimit, int serverLimit)
        {
            configurationLimit = configurationLimit > 0 ? configurationLimit : null;

            var setting = new[] { configurationLimit, foundationLimit, serverLimit };

            return (int)setting.Min();
        }
    }
}
