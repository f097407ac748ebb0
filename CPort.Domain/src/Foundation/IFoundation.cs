/*
 * Minimum shape of a foundation: an id, its columns and custom operators, plus inherited
 * data-fetching limits.
 */
using CPort.Domain.Interfaces;
using CPort.Domain.Report;

namespace CPort.Domain.Foundation
{
    public interface IFoundation : IDataFetchingConstraints
    {
        string Id { get; set; }

        System.Collections.Generic.List<ReportFoundationColumn> Columns { get; set; }

        System.Collections.Generic.List<CustomReportOperator> CustomOperators { get; set; }
    }
}
