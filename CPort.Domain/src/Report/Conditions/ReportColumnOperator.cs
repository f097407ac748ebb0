using CPort.Domain.Enums;
using CPort.Domain.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CPort.Domain.Report.Conditions
{
    /// <summary>
    /// Represents an operator on a report column.
    /// </summary>
    public class ReportColumnOperator : IColumnOperator
    {
        /// <summary>
        /// Unique id of this operator, must be unique across cport.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Display name of this operator.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Specifies the operator type this class represents.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ColumnOperatorType Type { get; set; } = ColumnOperatorType.Custom;

        /// <summary>
        /// Number of arguments required by this operator (e.g. Between absolutely requires two arguments:
        /// any lowerbound and any upperbound).
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public RequiredArguments ArgumentNumber { get; set; } = RequiredArguments.One;
    }
}
