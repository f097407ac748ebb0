using System.Collections.Generic;
using System.Data;

namespace PrivaVia.Utility
{
    public static class DataTableExtensions
    {
        /// <summary>
        /// Puts the named columns first, in the given order, adding an empty text column for a name
        /// the table lacks; the table's other columns follow in their own order.
        /// </summary>
        public static void ReorderColumns(this DataTable table, IEnumerable<string> columnNames)
        {
            var ordinal = 0;
            foreach (var name in columnNames)
            {
                var column = table.Columns.Contains(name) ? table.Columns[name] : table.Columns.Add(name, typeof(string));
                column.SetOrdinal(ordinal++);
            }
        }
    }
}
