/*
 * Tests the search-clause helpers and row-to-object copying in PrivaVia.Database.Utility and
 * SQLAPITyped. It uses in-memory tables and commands that are never executed.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using PrivaVia.Database;
using Xunit;
using DbUtility = PrivaVia.Database.Utility;

namespace PrivaVia.Tests.Database
{
    public class DatabaseUtilityTests
    {
        /// <summary>
        /// The target type has a nullable property and a plain int field, so copying covers both
        /// kinds of member and both outcomes of a null column.
        /// </summary>
        public class Item
        {
            public int? Size { get; set; }
            public int Count;
        }

        [Fact]
        public void A_date_restriction_on_a_table_qualified_column_names_the_parameter_that_is_added()
        {
            var restrictions = new Hashtable { { "d.Created", new DateTime(2024, 3, 1) } };
            var cmd = new SqlCommand();
            DbUtility.AddSearchSQLParameters(cmd, restrictions);

            // A date becomes a one-day range. The dot in d.Created turns into a double underscore
            // in the parameter name, since a T-SQL variable name cannot contain a dot.
            Assert.Equal("(d.Created BETWEEN @d__Created AND DATEADD(day,1,@d__Created))", DbUtility.CreateSearchWhereClause(restrictions));
            Assert.Equal("@d__Created", cmd.Parameters[0].ParameterName);
        }

        [Fact]
        public void A_row_with_null_columns_is_copied_to_an_object_with_those_members_left_empty()
        {
            var table = new DataTable();
            table.Columns.Add("Size", typeof(int));
            table.Columns.Add("Count", typeof(int));
            table.Rows.Add(DBNull.Value, DBNull.Value);

            var copied = DbUtility.CopyDataRowToObject<Item>(table.Rows[0]);
            var typed = new SQLAPITyped("Items").ConvertRowToObject<Item>(table.Rows[0]);

            // DBNull leaves the nullable property null and the int field at its default of 0.
            Assert.Null(copied.Size);
            Assert.Equal(0, copied.Count);
            Assert.Null(typed.Size);
        }
    }
}
