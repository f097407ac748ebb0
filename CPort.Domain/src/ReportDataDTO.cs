/*
 * Carries one page of report output: column descriptions, the rows as a DataTable, an execution
 * time, a page number defaulting to 0 and an optional page size.
 */
using System.Collections.Generic;
using CPort.Domain.Report;

namespace CPort.Domain
{
    public class ReportDataDTO
    {
        public int PageNumber { get; set; } = 0;
        public List<ReportDataColumn> Columns { get; set; }
        public System.Data.DataTable DataRows { get; set; }

        public System.DateTime Executed { get; set; }

        private int? _pageSize = null;
        public int? PageSize
        {
            get
            {
                if (_pageSize == null) return null;

                return _pageSize.Value;
            }
            set
            {
                _pageSize = value;
            }
        }
    }
}
