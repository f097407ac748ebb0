using System.Collections.Generic;
using System.Data.SqlClient;

namespace PrivaVia.Database
{
    /// <summary>
    /// Wraps <see cref="SqlDataReader"/> with support for name lookup behavior on <see cref="IDataRow"/>, enabling
    /// functions that work on Result of type <see cref="IDataRow"/> to be usable for SqlCommand where the caller does
    /// not want to keep the results in memory but wishes to do something like connect to a reporting service and stream
    /// large Results.
    /// </summary>
    public class DataRowSqlDataReaderWrapper : IDataRow
    {

        /// <summary>
        /// Creates a new wrapper over the provided <see cref="SqlDataReader"/> instance.
        /// </summary>
        /// <param name="reader">The <see cref="SqlDataReader">SqlDataReader</see> to wrap.</param>
        public DataRowSqlDataReaderWrapper(SqlDataReader reader)
        {
            this.Reader = reader;
        }

        /// <summary>
        /// The wrapped <see cref="SqlDataReader"/>.
        /// </summary>
        protected SqlDataReader Reader { get; set; }

        /// <summary>
        /// The dictionary where the key is the case-sensitive ordinal of each field in the reader.
        /// </summary>
        /// <remarks>
        /// This is lazily initialized in EnsureFieldNameLookup() since a field name lookup is only necessary if we
        /// actually want to use it.
        /// </remarks>
        private Dictionary<string, int> fieldNameLookupCS;

        /// <summary>
        /// The dictionary where the key is the case-insensitive ordinal of each field in the reader.
        /// </summary>
        /// <remarks>
        /// This is lazily initialized in EnsureFieldNameLookup() since a field name lookup is only necessary if we
        /// actually want to use it.
        /// </remarks>
        private Dictionary<string, int> fieldNameLookupCI;

        /// <summary>
        /// Gets a value of a field of the wrapped <see cref="SqlDataReader"/> by name in a case-insensitive search.
        /// </summary>
        /// <param name="column">The name of the column to get.</param>
        /// <returns>The value of the field in that column, or null.</returns>
        public object this[string column]
        {
            get
            {
                // Throws rather than returning null, so that a missing column is not confused with
                // a database NULL. Use TryGetValue to probe for a column.
                if (!TryGetOrdinal(column, out int i))
                    throw new System.ArgumentException("No such column: " + column, nameof(column));
                return this.Reader[i];
            }
        }

        /// <summary>
        /// Gets a value of a field from the wrapped <see cref="SqlDataReader"/> (case-insensitive by field name) and
        /// returns indication of success.
        /// </summary>
        /// <param name="column">The name of the column to get.</param>
        /// <param name="value">An out parameter to store the value of the field in that column, or null.</param>
        /// <returns>True if the column exists, false otherwise.</returns>
        public bool TryGetValue(string column, out object value)
        {
            if (TryGetOrdinal(column, out int i))
            {
                value = Reader[i];
                return true;
            }
            value = null;
            return false;
        }

        private bool TryGetOrdinal(string column, out int i)
        {
            EnsureFieldNameLookup();
            // The exact-case match is tried first. The case-insensitive lookup is only a fallback,
            // so a column whose name differs only by case can still be reached exactly.
            return fieldNameLookupCS.TryGetValue(column, out i) || fieldNameLookupCI.TryGetValue(column, out i);
        }

        private void EnsureFieldNameLookup()
        {
            // Both dictionaries are assigned together at the end, so either being null means the
            // lookup has not been built yet.
            if (fieldNameLookupCI != null && fieldNameLookupCS != null) return;

            // Lookups are built from the reader's current result set. If the reader moves to
            // another result set, the cached names no longer apply.
            var ci = new Dictionary<string, int>(
                this.Reader.FieldCount, System.StringComparer.InvariantCultureIgnoreCase
            );
            var cs = new Dictionary<string, int>(
                this.Reader.FieldCount, System.StringComparer.InvariantCulture
            );
            // Iterating backwards means that, for duplicate names, the later assignment of the
            // lower ordinal wins. The first column with that name is therefore the one used.
            for (int i = this.Reader.FieldCount - 1; i >= 0; i--)
            {
                string n = this.Reader.GetName(i);
                ci[n] = i;
                cs[n] = i;
            }

            fieldNameLookupCI = ci;
            fieldNameLookupCS = cs;
        }
    }
}
