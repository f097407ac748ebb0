/*
 * Appends " AND " plus a condition to SQL text; a null or empty condition leaves the text
 * unchanged.
 */
using System;

namespace PrivaVia.Database
{
    public static class StringExtensions
    {
        public static string AppendWithAND(this string sql, string condition)
        {
            if (!String.IsNullOrEmpty(condition))
                sql += " AND " + condition;
            return sql;
        }
    }
}
