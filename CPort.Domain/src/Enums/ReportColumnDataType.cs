/*
 * Column data kinds; each selects its own default operator list in StandardReportColumnOperator.
 */
using JetBrains.Annotations;

namespace CPort.Domain.Enums
{
    public enum ReportColumnDataType
    {
        Text,
        Number,
        DateTime,
        Bool
    }
}
