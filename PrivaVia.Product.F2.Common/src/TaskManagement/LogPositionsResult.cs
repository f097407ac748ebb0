/*
 * Reports a log entry's position, if any, together with its extension row id.
 */
using System;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class LogPositionsResult
    {
        public long Id { get; set; }
        public Guid ExtensionRowId { get; set; }
        public int? Position { get; set; }
    }
}
