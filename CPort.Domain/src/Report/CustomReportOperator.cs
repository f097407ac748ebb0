/*
 * Extends the column operator with a list of applicable column strings and a Definition string.
 */
using JetBrains.Annotations;
using System.Collections.Generic;

namespace CPort.Domain.Report
{
    public class CustomReportOperator : Conditions.ReportColumnOperator
    {
        [NotNull]
        public List<string> ApplicableForColumns { get; set; } = new List<string>();

        public string Definition { get; set; }
    }
}
