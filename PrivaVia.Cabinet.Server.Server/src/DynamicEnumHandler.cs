/*
 * Reads rows from enum-like tables through DBHandler and returns them as row dictionaries, int
 * arrays, single ids or titles. Get builds a select of a key column plus extra columns from a
 * named table and maps each row to a dictionary keyed by column name. The reference-list methods
 * run SQL supplied by the caller with exactly one named parameter bound. The enumTypeItems lookups
 * bind their values as parameters and return null when the result is DBNull. Each method creates
 * its own DBHandler, so calls share no state and need no order.
 */
using System;
using System.Data;
using log4net;
using System.Collections.Generic;
using System.Data.SqlClient;
using PrivaVia.Database;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server
{
    public class DynamicEnumHandler
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof (DynamicEnumHandler));

        public static List<Dictionary<string, object>> Get(string relationname, string[] fieldarray, string keyfield,
            string orderBy)
        {
            var db = new DBHandler();
            // The key column comes first, e.g. keyfield "StaffId" with fieldarray {"Name","Login"}
            // gives "StaffId,Name,Login"; an empty fieldarray selects only the key column.
            var fields = keyfield;
            foreach (var s in fieldarray)
            {
                fields += "," + s;
            }
            var query = "select " + fields + " from " + relationname + " order by " + orderBy;
            var ds = db.SqlQuery(query);

            var list = new List<Dictionary<string, object>>();
            // Only the first result table is read, and an empty table yields an empty list. Column
            // values are stored as returned, so a NULL column appears as DBNull.Value. A field
            // named the same as keyfield, or repeated in fieldarray, makes Dictionary.Add throw
            // ArgumentException.
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                var keyVal = dr[keyfield];
                var value = new Dictionary<string, object>();
                value.Add(keyfield, keyVal);
                foreach (var s in fieldarray)
                {
                    value.Add(s, dr[s]);
                }
                list.Add(value);
            }
            return list;
        }

        public static List<Dictionary<string, object>> Get(string relationname, string[] fieldarray, string keyfield)
        {
            // Sorts by the key column itself.
            return Get(relationname, fieldarray, keyfield, keyfield);
        }

        public static int[] GetReferenceList(string sql, string bindingkey, object bindingvalue, string longfield)
        {
            DBHandler db = new DBHandler();
            SqlCommand cmd = db.BuildCommand(sql);
            // The placeholder is "@" + bindingkey, so sql must use that exact name, e.g.
            // bindingkey "userId" needs @userId in the text.
            cmd.Parameters.AddWithValue("@" + bindingkey, bindingvalue);
            DataSet dsLongs = db.SqlQuery(cmd);
            var list = new List<int>();
            foreach (DataRow r in dsLongs.Tables[0].Rows)
            {
                // Direct unboxing: the column must hold an SQL int; a NULL or bigint value throws
                // InvalidCastException.
                int l = (int) r[longfield];
                list.Add(l);
            }
            return list.ToArray();
        }

        public static void SetReferenceList(string sql, string bindingkey, object bindingvalue)
        {
            DBHandler db = new DBHandler();
            SqlCommand cmd = db.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@" + bindingkey, bindingvalue);
            // Runs sql as a non-query with the single bound value; nothing is returned to the
            // caller.
            db.ExecuteNonQuery(cmd);
        }

        public static int? GetMaxPriorityEnumTypeItemId(string EnumType)
        {
            // Picks the active item with the highest priority for the type; ties are resolved by
            // the database.
            const string query = "select Top 1 id from enumTypeItems where typeId = @typeId and active = 1 order by priority desc";
            DBHandler db = new DBHandler();
            SqlCommand cmd = db.BuildCommand(query);
            cmd.Parameters.AddWithValue("@typeId", EnumType);
            object o = db.ExecuteScalar(cmd);
            // The `as int?` cast also gives null when the returned value is not an int.
            return o == DBNull.Value ? null : o as int?;
        }

        public static int? GetMinPriorityEnumTypeItemId(string EnumType)
        {
            // Same as the max lookup but ascending, so it returns the lowest-priority active item.
            const string query = "select Top 1 id from enumTypeItems where typeId = @typeId and active = 1 order by priority asc";
            DBHandler db = new DBHandler();
            SqlCommand cmd = db.BuildCommand(query);
            cmd.Parameters.AddWithValue("@typeId", EnumType);
            object o = db.ExecuteScalar(cmd);
            return o == DBNull.Value ? null : o as int?;
        }

        public static int? GetEnumTypeItemId(string EnumType, string enumValue)
        {
            // Matches on title with no active filter; if several rows match, ExecuteScalar takes
            // the id from the first one.
            const string query = "select id from enumTypeItems where typeId = @typeId and title= @title";
            DBHandler db = new DBHandler();
            SqlCommand cmd = db.BuildCommand(query);
            cmd.Parameters.AddWithValue("@typeId", EnumType);
            cmd.Parameters.AddWithValue("@title", enumValue);
            object o = db.ExecuteScalar(cmd);
            return o == DBNull.Value ? null : o as int?;
        }

        public static bool Exists(string enumType, int enumTypeItemId)
        {
            // Both type and id must match, and inactive items still count as existing.
            const string query = "select 1 from EnumTypeItems where TypeId = @TypeId and Id = @Id";
            var db = new DBHandler();

            var cmd = db.BuildCommand(query);

            cmd.Parameters.AddWithValue("@TypeId", enumType);
            cmd.Parameters.AddWithValue("@Id", enumTypeItemId);
            var ds = db.SqlQuery(cmd);
            return ds.Tables[0].Rows.Count > 0;
        }

        public static string GetEnumName(int keyValue)
        {
            const string query = "select title from enumTypeItems where id = @id";
            var db = new DBHandler();
            var cmd = db.BuildCommand(query);
            cmd.Parameters.AddWithValue("@id", keyValue);
            object obj = db.ExecuteScalar(cmd);
            // A NULL title gives null; the cast below throws if the column is not a string.
            if (obj == DBNull.Value) return null;

            return (string)obj;
        }
    }
}
