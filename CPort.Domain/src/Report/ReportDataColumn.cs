using CPort.Domain.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CPort.Domain.Report
{
    /// <summary>
    /// Describes one column of result data, as delivered with each page.
    /// </summary>
    public class ReportDataColumn
    {
        /// <summary>
        /// Expression that must be unique within the cport and may be used to identify this column.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Output name of this column.
        /// </summary>
        public string HeaderText { get; set; }

        /// <summary>
        /// Indicated what kind of data is stored in this column (e.g. text or number)
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ReportColumnDataType DataType { get; set; }
    }
}
