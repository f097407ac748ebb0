using System.Data;

namespace PrivaVia.Database
{
    /// <summary>
    /// A wrapper for <see cref="DataRow"/>.
    /// </summary>
    /// <remarks>
    /// <see cref="DataRow"/> can't be mocked with Moq or other isolation frameworks because they create new
    /// <see cref="DataRow"/> objects via reflection but the classes don't have default constructors. Therefore, for the
    /// purpose of testing code that uses the <see cref="DataRow"/> interface, it is something we can't isolate.
    /// </remarks>
    public class DataRowWrapper : IDataRow
    {

        /// <summary>
        /// Creates a new wrapper for the given DataRow object.
        /// </summary>
        /// <param name="row">The DataRow to wrap.</param>
        public DataRowWrapper(DataRow row)
        {
            this.Row = row;
        }

        /// <summary>
        /// The wrapped <see cref="DataRow"/>.
        /// </summary>
        protected DataRow Row { get; set; }

        /// <summary>
        /// Gets a value of a field of the wrapped <see cref="DataRow"/> by name.
        /// </summary>
        /// <param name="column">The name of the column to get.</param>
        /// <returns>The value of the field in that column, or null.</returns>
        public object this[string column] => Row[column];

        /// <summary>
        /// Gets a value of a field from the wrapped <see cref="DataRow"/> by column name and returns indication of
        /// success.
        /// </summary>
        /// <remarks>
        /// <see cref="DataColumn"/>s in a <see cref="DataTable"/> are case insensitive by default, meaning if a column
        /// names "Foo" exists in the table, a query for "Foo" or "foo" is equivalent.
        /// </remarks>
        /// <param name="column">The name of the column to get.</param>
        /// <param name="value">An out parameter containing the value of the field in that column, or null.</param>
        /// <returns>True if the column exists, false otherwise.</returns>
        public bool TryGetValue(string column, out object value)
        {
            // A lookup by name returns null instead of throwing when the column is absent, which
            // is why it is used here in place of the indexer.
            var c = Row.Table.Columns[column];
            if (c == null)
            {
                value = null;
                return false;
            }
            value = Row[c];
            return true;
        }

    }
}
