/*
 * Carries a foundation's id, name, columns, and standard and custom operators, plus optional row
 * and timeout limits where null means no limit.
 */
using CPort.Domain.Interfaces;
using CPort.Domain.Report;
using CPort.Domain.Report.Conditions;
using JetBrains.Annotations;
using System.Collections.Generic;

namespace CPort.Domain.Foundation
{
    public class FoundationDTO : IFoundation, IDataFetchingConstraints
    {
        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// These lists are annotated NotNull but have no initializer, so they are null until
        /// assigned.
        /// </summary>
        [NotNull]
        public List<ReportFoundationColumn> Columns { get; set; }

        [NotNull]
        public List<ReportColumnOperator> Operators { get; set; }

        [NotNull]
        public List<CustomReportOperator> CustomOperators { get; set; }

        public int? MaxRows { get; set; }

        public int? TimeoutSeconds { get; set; }
    }
}
