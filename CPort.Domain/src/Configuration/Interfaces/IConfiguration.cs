using PrivaVia.Product.F2.Common.Interfaces;
using CPort.Domain.Interfaces;
using CPort.Domain.Report;
using CPort.Domain.Report.Conditions;
using System.Collections.Generic;

namespace CPort.Domain.Configuration.Interfaces
{
    /// <summary>
    /// Specifies minimum properties necessary to depict a report configuration.
    /// </summary>
    public interface IConfiguration : INodeAccessInfoProvider, IExcelTemplateProvider, IDataFetchingConstraints
    {
        /// <summary>
        /// The name of the configuration. Does not have to be unique.
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// Description of the report. Will be displayed to user when browsing/editing.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// Id of the foundation this configuration is formed upon.
        /// </summary>
        string FoundationId { get; set; }

        /// <summary>
        /// Whether the output is pivoted; it is serialized only when true in
        /// ConfigurationDefinition.
        /// </summary>
        bool Pivot { get; set; }

        /// <summary>
        /// Conditions saved with the setup. The argument lists of each condition may be empty.
        /// </summary>
        List<ReportColumnConditionDTO> FilterConditions { get; set; }

        /// <summary>
        /// Conditions whose values are supplied as input; they have the same shape as filter
        /// conditions.
        /// </summary>
        List<ReportColumnConditionDTO> InputConditions { get; set; }

        /// <summary>
        /// List of output columns that should appear in the output of this query.
        /// </summary>
        List<string> OutputColumnIds { get; set; }

    }
}
