using System.Data;

namespace PrivaVia.Database
{
    public static class DataRowExtensions
    {

        /// <summary>
        /// Gets a value from the specified column of a data row.
        /// </summary>
        /// <typeparam name="T">The type of the value to return.</typeparam>
        /// <param name="dr">The DataRow.</param>
        /// <param name="column">The column header.</param>
        /// <returns>Returns the value in the specified column of the DataRow.</returns>
        public static T Get<T>(this DataRow dr, string column)
        {
            // This is a direct cast, so it throws InvalidCastException on DBNull. The stored type
            // must match T exactly; for example, a boxed int does not unbox as long.
            return (T)dr[column];
        }

        /// <summary>
        /// Gets a value from the specified column of a data row. If it is NULL, returns the defaults for its type.
        /// </summary>
        /// <typeparam name="T">The type of the value to return.</typeparam>
        /// <param name="dr">The DataRow.</param>
        /// <param name="column">The column header.</param>
        /// <returns>Returns the value in the specified column of the DataRow, with NULL values returned as default values.</returns>
        public static T GetWithDefault<T>(this DataRow dr, string column)
        {
            return (dr.IsNull(column) ? default(T) : (T)dr[column]);
        }

        /// <summary>
        /// Gets a string value from the specified column of a data row. If NULL, returns an empty string.
        /// </summary>
        /// <param name="dr">The DataRow.</param>
        /// <param name="column">The column header.</param>
        /// <returns>Returns the string in the specified column of the DataRow, with NULL converted to an empty string.</returns>
        public static string GetString(this DataRow dr, string column) => dr.IsNull(column) ? string.Empty : (string)dr[column];

        /// <summary>
        /// Gets a int value from the specified column of a data row. If NULL, returns zero.
        /// </summary>
        /// <param name="dr">The DataRow.</param>
        /// <param name="column">The column header.</param>
        /// <returns>Returns the value in the specified column of the DataRow, with NULL converted to zero.</returns>
        public static int GetInt(this DataRow dr, string column) => dr.GetWithDefault<int>(column);

        /// <summary>
        /// Gets a nullable enumeration value from the specified column of a data row. If NULL, returns null.
        /// </summary>
        /// <typeparam name="T">The nullable enumeration type to return.</typeparam>
        /// <param name="dr">The DataRow.</param>
        /// <param name="column">The column header.</param>
        /// <returns>Returns the enumeration value in the specified column of the DataRow, with NULL converted to null.</returns>
        public static T GetNullableEnum<T>(this DataRow dr, string column)
        {
            // T is expected to be a Nullable enum type. For a non-nullable T, GetUnderlyingType
            // returns null, and Enum.ToObject then throws.
            if (dr.IsNull(column))
                return default(T);
            var type = typeof(T);
            var underlyingType = System.Nullable.GetUnderlyingType(type);
            // Enum.ToObject accepts the column's integral value even when no enum member has that
            // value.
            return (T)System.Enum.ToObject(underlyingType, dr[column]);
        }
    }
}
