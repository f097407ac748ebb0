using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Linq;
using System.Xml;
using PrivaVia.Linq;
using StrUtil = PrivaVia.StringUtility.Utility;
using static PrivaVia.Database.SQLAPI;

namespace PrivaVia.Database
{
    public static class Utility
    {
        /// <summary>
        /// Class contains functions for assisting data base operations
        /// </summary>

        /// <summary>
        /// Replace <c>'</c> with <c>''</c>
        /// </summary>
        /// <param name="text">Text to sanitize</param>
        public static string Sanitize(string text)
        {
            return text.Replace("'", "''");
        }

        static Regex VariableInvalidChars = new Regex("[^a-zA-Z0-9_.]");
        /// <summary>
        /// Replace illegal chars from variable name with <c>''</c>
        /// </summary>
        /// <param name="v">Variable to remove illegal chars from</param>
        public static string SanitizeVariable(string v)
        {
            return VariableInvalidChars.Replace(v, "");
        }

        /// <summary>
        /// Creates the Update SQL <c>UPDATE xxx SET ...</c> statements based on a parameter table
        /// </summary>
        /// <param name="table">The table of the SQl statement</param>
        /// <param name="data">Table with datafields to create parameters for</param>
        /// <returns>The update SQL statement</returns>
        ///  
        public static string CreateUpdateSQL(string table, Hashtable data)
        {
            return CreateUpdateSQL(table, data, null);
        }

        /// <summary>
        /// Creates the Update SQL <c>UPDATE xxx SET ...</c> statements based on a parameter table
        /// </summary>
        /// <param name="table">The table of the SQl statement</param>
        /// <param name="data">Table with datafields to create parameters for</param>
        /// <returns>The update SQL statement</returns>
        ///  
        private static string CreateUpdateSQL(string table, Hashtable data, string[] ignoredColumns)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("UPDATE [" + table + "] SET ");
            bool first = true;
            foreach (DictionaryEntry de in data)
            {
                bool ignoreColumn = false;
                if (ignoredColumns != null)
                {
                    foreach (string s in ignoredColumns)
                        if (de.Key.ToString() == s) ignoreColumn = true;
                }
                if (!ignoreColumn)
                {
                    if (!first)
                        sb.Append(", ");

                    first = false;
                    sb.Append("[" + de.Key + "] = @" + de.Key);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Creates the Update SQL <c>UPDATE xxx SET ...</c> statements based on a parameter table
        /// </summary>
        /// <param name="table">The table of the SQl statement</param>
        /// <param name="data">Table with datafields to create parameters for</param>
        /// <returns>The update SQL statement</returns>
        ///  
        public static string CreateUpdateSQL(string table, DataRow data)
        {
            return CreateUpdateSQL(table, data, null);
        }

        /// <summary>
        /// Creates the Update SQL <c>UPDATE xxx SET ...</c> statements based on a parameter table
        /// </summary>
        /// <param name="table">The table of the SQl statement</param>
        /// <param name="data">Table with datafields to create parameters for</param>
        /// <returns>The update SQL statement</returns>
        ///  
        public static string CreateUpdateSQL(string table, DataRow data, string[] ignoredColumns)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("UPDATE [" + table + "] SET ");
            bool first = true;
            foreach (DataColumn de in data.Table.Columns)
            {
                bool ignoreColumn = false;
                if (ignoredColumns != null)
                {
                    foreach (string s in ignoredColumns)
                        if (de.ColumnName == s) ignoreColumn = true;
                }
                if (!ignoreColumn)
                {
                    if (!first)
                        sb.Append(", ");

                    first = false;
                    sb.Append(de.ColumnName + " = @" + de.ColumnName);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Creates the Insert SQL <c>INSERT INTO xxx VALUES (@a, @b)</c> statements based on a parameter table
        /// </summary>
        /// <param name="table">The table of the SQl statement</param>
        /// <param name="data">Table with datafields to create a insert statement from</param>
        /// <returns>The insert sql statemant</returns>
        /// 
        public static string CreateInsertSQL(string table, Hashtable data)
        {
            return CreateInsertSQL(table, data, null);
        }


        /// <summary>
        ///  Creates the Insert SQL <c>INSERT INTO xxx VALUES (@a, @b)</c> statements based on a parameter table
        /// </summary>
        /// <param name="table">The table of the SQl statement</param>
        /// <param name="data">Table with datafields to create a insert statement from</param>
        /// <param name="ignoredColumns">Which columns should be excluded</param>
        /// <returns>The insert sql statement</returns>
        public static string CreateInsertSQL(string table, Hashtable data, string[] ignoredColumns)
        {
            string names = StringUtility.Utility.Join("],[", data.Keys, ignoredColumns);

            string values = "@" + StringUtility.Utility.Join(", @", data.Keys, ignoredColumns);

            return "INSERT INTO [" + table + "] ([" + names + "]) VALUES (" + values + ")";
        }

        /// <summary>
        /// Creates the Insert SQL <c>INSERT INTO xxx VALUES (@a, @b)</c> statements based on a parameter table
        /// </summary>
        /// <param name="table">The table of the SQl statement</param>
        /// <param name="data">Table with datafields to create a insert statement from</param>
        /// <returns>The insert sql statemant</returns>
        /// 
        public static string CreateInsertSQL(string table, DataRow data)
        {
            return CreateInsertSQL(table, data, null);
        }

        /// <summary>
        ///  Creates the Insert SQL <c>INSERT INTO xxx VALUES (@a, @b)</c> statements based on a parameter table
        /// </summary>
        /// <param name="table">The table of the SQl statement</param>
        /// <param name="data">Table with datafields to create a insert statement from</param>
        /// <param name="ignoredColumns">Which columns should be excluded</param>
        /// <returns>The insert sql statement</returns>
        public static string CreateInsertSQL(string table, DataRow data, string[] ignoredColumns)
        {
            string names = StringUtility.Utility.Join(", ", data.Table.Columns, ignoredColumns);

            string values = "@" + StringUtility.Utility.Join(", @", data.Table.Columns, ignoredColumns);

            return "INSERT INTO [" + table + "] (" + names + ") VALUES (" + values + ")";
        }

        /// <summary>
        /// Creates the Insert SQL <c>INSERT INTO xxx VALUES (@a, @b)</c> statements based on a parameter table
        /// </summary>
        /// <param name="table">The table of the SQl statement</param>
        /// <param name="data">Table with datafields to create a insert statement from</param>
        /// <param name="mapping">A Hashtable with Keys that consis of tableColumns. The data fields of the Hashtable will be ignored in 
        /// the sql and instead the keys will be replaced by the mapped value.
        /// Think of the key as tableColumnNames and the data as what columns the insert statement is to be put into</param>
        /// <returns></returns>
        public static string CreateInsertSQL2(string table, DataRow data, Hashtable mapping)
        {
            string names = "";
            string values = "";

            bool first = true;
            foreach (DictionaryEntry de in mapping)
            {
                foreach (DataColumn dc in data.Table.Columns)
                {
                    if (dc.ColumnName == de.Key.ToString())
                    {
                        if (!first)
                        {
                            names += ", ";
                            values += ", ";
                        }

                        names += de.Value;
                        values += "@" + de.Key;

                        first = false;
                    }
                }
            }

            return "INSERT INTO [" + table + "] (" + names + ") VALUES (" + values + ")";
        }

        /// <summary>
        /// Creates the where clause for <c>SELECT</c>-statemetns for use in search methods.
        /// Keys prefixed with "-" are ignored, keys prefixed with "!" are not matched with LIKE.
        /// </summary>
        /// <param name="restrictions">Hashtable with restrictions (search parameters)</param>
        public static string CreateSearchWhereClause(Hashtable restrictions)
        {
            string where = "";

            // Tilføj alle de ønskede restriktioner til where clausulen
            foreach (DictionaryEntry restriction in restrictions)
            {
                if (restriction.Value is string)
                {
                    string tmpstr = (string)restriction.Value;
                    if (tmpstr.Trim().Length == 0)
                        continue;
                }
                else if(restriction.Value is IFreeTextSearchInput)
                {
                    IFreeTextSearchInput searchParam = (IFreeTextSearchInput)restriction.Value;
                    if (searchParam.Query.Length == 0)
                        continue;

                    // fix search string to work with freetext search function
                    SearchExpression se = new SearchExpression(searchParam.Query);
                    if (se.SearchString.Length == 0)
                        continue;
                }
                else
                {
                    if (restriction.Value == DBNull.Value)
                        continue;
                    if (restriction.Value == null)
                        continue;
                }

                char[] division = { ',' };

                string[] keys = restriction.Key.ToString().Split(division);

                // go through all keys

                string keyPart = "";

                foreach (string v in keys)
                {

                    if (v[0] == '-')
                        continue;

                    bool negate = v[0] == '!';
                    string key = negate ? v.Substring(1) : v; 

                    if (keyPart != "")
                        keyPart += " OR ";

                    if (restriction.Value is string && !negate)
                    {
                        keyPart += key + " LIKE @" + ConvertToParameter(key);
                        continue;
                    } 
                    else if(restriction.Value is IFreeTextSearchInput)
                    {
                        IFreeTextSearchInput searchParam = (IFreeTextSearchInput)restriction.Value;
                        if (searchParam.Query != "")
                        {
                            keyPart += "CONTAINS(" + searchParam.Field + ", @" + ConvertToParameter(key) + ")";
                        }
                    } 
                    else if (UseLikeOperator(restriction))
                    {
                        keyPart += key + " LIKE @" + ConvertToParameter(key);
                    }
                    else if (restriction.Value is DateTime)
                    {
                        keyPart += key + " BETWEEN @" + ConvertToParameter(key) + " AND DATEADD(day,1,@" + ConvertToParameter(key) + ")";
                        continue;
                    } 
                    else if (restriction.Value is DateTimeSearch)
                    {
                        DateTimeSearch dts = (DateTimeSearch) restriction.Value;
                        keyPart += dts.GetSqlExpr(key);
                        continue;
                    }
                    else if (restriction.Value is NullSearch)
                    {
                        NullSearch ns = (NullSearch)restriction.Value;
                        keyPart += ns.GetSqlExpr(key);
                        continue;
                    }
                    else
                    {
                        keyPart += key + " = @" + ConvertToParameter(key);
                    }
                }

                if (keyPart.Length > 0)
                {
                    if (where != "") where += " \r\n      AND ";

                    if (keys.Length != 0)
                    {
                        where += "(" + keyPart + ")";
                    }
                    else
                    {
                        where += keyPart;
                    }
                }

            }

            return where;
        }

        public static bool UseLikeOperator(DictionaryEntry i)
        {
            return i.Value.ToString().IndexOf("*") > -1 || i.Value.ToString().IndexOf("?") > -1;
        }

        /// <summary>
        /// Creates the SQL parameter-list based on the where-clause
        /// </summary>
        public static void AddSearchSQLParameters(SqlCommand cmd, Hashtable restrictions)
        {
            foreach (DictionaryEntry restriction in restrictions)
            {
                if (restriction.Value is string)
                {
                    string tmpstr = (string)restriction.Value;
                    if (tmpstr.Trim().Length == 0)
                        continue;
                }
                else if (restriction.Value is IFreeTextSearchInput)
                {
                    IFreeTextSearchInput searchParam = (IFreeTextSearchInput)restriction.Value;
                    if (searchParam.Query.Length == 0)
                        continue;
                }
                else if (restriction.Value == DBNull.Value)
                    continue;

                char[] division = { ',' };

                string[] keys = restriction.Key.ToString().Split(division);

                // go through all keys
                foreach (string k in keys)
                {
                    bool negate = k[0] == '-' || k[0] == '!';
                    string key = negate ? k.Substring(1) : k;

                    if (restriction.Value is string && !negate)
                    {
                        cmd.Parameters.AddWithValue("@" + ConvertToParameter(key), "%" + restriction.Value.ToString() + "%");
                    }
                    else if (restriction.Value is IFreeTextSearchInput)
                    {
                        IFreeTextSearchInput searchParam = (IFreeTextSearchInput)restriction.Value;
                        if (searchParam.Query != "")
                        {
                            SearchExpression se = new SearchExpression(searchParam.Query);
                            if (se.SearchString != "")
                                cmd.Parameters.Add("@" + ConvertToParameter(key), SqlDbType.VarChar, se.SearchString.Length).Value = se.SearchString;
                        }
                    }
                    else if (restriction.Value != null)
                    {
                        if (restriction.Value is DateTime)
                            cmd.Parameters.Add("@" + ConvertToParameter(key), SqlDbType.DateTime).Value = restriction.Value;
                        else if (restriction.Value is bool)
                            cmd.Parameters.Add("@" + ConvertToParameter(key), SqlDbType.Bit).Value = restriction.Value;
                        else if(restriction.Value is DateTimeSearch)
                        {
                            DateTimeSearch dts = (DateTimeSearch)restriction.Value;
                            if (dts.HasFirstArgument())
                            {
                                cmd.Parameters.Add("@" + ConvertToParameter(key + "1"), SqlDbType.DateTime).Value = dts.startDate;
                            }
                            if(dts.HasSecondArgument())
                            {
                                cmd.Parameters.Add("@" + ConvertToParameter(key + "2"), SqlDbType.DateTime).Value = dts.endDate;
                            }
                        }
                        else if(restriction.Value is NullSearch)
                        {
                            continue;
                        } else
                        {
                            string tmp = UseLikeOperator(restriction)
                                             ? SearchExpression.FixSentenceForLikeOperator(restriction.Value.ToString())
                                             : restriction.Value.ToString();

                            cmd.Parameters.Add("@" + ConvertToParameter(key), SqlDbType.VarChar, tmp.Length).Value =
                                tmp;
                        }
                    }
                }

            }

        }

        static string ConvertToParameter(string key)
        {
            return key.Replace(".", "__");
        }

        /// <summary>
        /// Creates the SQL parameter-list based on the where-clause
        /// </summary>
        public static void AddSQLParameters(SqlCommand cmd, Hashtable data)
        {
            AddSQLParameters(cmd, data, null);
        }

        /// <summary>
        /// Creates the SQL parameter-list based on the where-clause
        /// </summary>
        /// <param name="types">Miscellaneous settings for specific datafields. The key is the data fields name, the value is a <c>System.Data.SqlDbType</c></param>
        public static void AddSQLParameters(SqlCommand cmd, Hashtable data, Hashtable types)
        {
            foreach (DictionaryEntry parameter in data)
            {
                object obj = types == null ? null : types[parameter.Key];

                if(obj is SqlDbType)
                    cmd.Parameters.Add("@" + parameter.Key, (SqlDbType)obj).Value = parameter.Value;
                else
                    cmd.Parameters.AddWithValue("@" + parameter.Key, parameter.Value);
            }
        }

        public static void AddSQLParametersVar(SqlCommand cmd, object[] parameters)
        {
            if (parameters != null)
            {
                for (int i = 0; i < parameters.Length; i++)
                {
                    if (parameters[i] is string)
                        cmd.Parameters.Add("@param" + (i + 1), SqlDbType.NVarChar, ((string)parameters[i]).Length).Value = parameters[i];
                    else
                        cmd.Parameters.AddWithValue("@param" + (i + 1), parameters[i] ?? DBNull.Value);
                }
            }
        }

        /// <summary>
        /// Creates the SQL parameter-list based on the where-clause
        /// </summary>
        public static void AddSQLParameters(SqlCommand cmd, DataRow data)
        {
            foreach (DataColumn dc in data.Table.Columns)
            {
                cmd.Parameters.AddWithValue("@" + dc.ColumnName, data[dc.ColumnName]);
            }
        }

        /// <summary>
        /// Creates the SQL parameter-list based on the where-clause
        /// </summary>
        /// <param name="mapping">A Hashtable with Keys that consis of tableColumns. The data fields of the Hashtable will be ignored in 
        /// the sql and instead the keys will be replaced by the mapped value.
        /// Think of the key as tableColumnNames and the data as what columns the insert statement is to be put into.
        /// </param>
        public static void AddSQLParameters2(SqlCommand cmd, DataRow data, Hashtable mapping)
        {
            foreach (DataColumn dc in data.Table.Columns)
            {
                if (mapping.Contains(dc.ColumnName))
                    cmd.Parameters.AddWithValue("@" + dc.ColumnName, data[dc.ColumnName]);
            }
        }


        /// <summary>
        /// Kopierer indholdet af et helt dataTable over i en liste af hashtables, hvorved det bliver nemmere at arbejde med dataen
        /// der skal måske komme en masse "rykken rundt" og det er nemmere at have ting i en hashtable end i en datarow..
        /// Hashtables der indeholder referencer til komponenter eller andet der ikke kan castes til en streng, kan ikke
        /// bliver gemt i disse hashtables. Bør opsamles DataRow-baseret.
        /// </summary>
        /// <param name="dt">Datasættet der skal kopieres</param>
        /// <returns>Liste af Hashtables</returns>
        public static List<Hashtable> CopyDataTabletoHashtables(DataTable dt)
        {
            List<Hashtable> returnlist = new List<Hashtable>();

            foreach (DataRow dr in dt.Rows)
            {
                returnlist.Add(copyDataRowToHashtable(dr));
            }

            return returnlist;
        }

        public static void copyDataRowToHashtable(DataRow row, Hashtable table)
        {
            if (table == null) return;

            foreach (DictionaryEntry de in copyDataRowToHashtable(row))
                table[de.Key] = de.Value;
        }

        /// <summary>
        /// Copies the content of a single dataRow to a hashtable, conserving datatypes.
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public static Hashtable copyDataRowToHashtable(DataRow row)
        {
            return copyDataRowToHashtable(row, null, null);
        }

        /// <summary>
        /// Copies the content of a dataRow to a Hashtable with a prefix, conserving datatypes.
        /// </summary>
        /// <param name="row">The source DataRow to copy from</param>
        /// <param name="prefix">The prefix to add to the column names</param>
        /// <returns>Hashtable</returns>
        public static Hashtable copyDataRowToHashtable(DataRow row, string prefix)
        {
            return copyDataRowToHashtable(row, prefix, null);
        }

        /// <summary>
        /// Copies the content of a dataRow to a Hashtable, conserving datatypes and optionally replacing certain values.
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public static Hashtable copyDataRowToHashtableAndReplaceValues(DataRow row, Hashtable dictionary = null)
        {
            return copyDataRowToHashtable(row, null, dictionary);
        }


        public static Hashtable copyDataRowToHashtable(DataRow row, string prefix, Hashtable replaceValueDictionary)
        {
            return copyDataRowToHashtable(row, prefix, replaceValueDictionary, true);
        }


        /// <summary>
        /// Copies the content of a dataRow to a Hashtable with a prefix, conserving datatypes and optionally replacing certain values
        /// </summary>
        /// <param name="row">The source DataRow to copy from</param>
        /// <param name="prefix">The prefix to add to the column names</param>
        /// <param name="replaceValueDictionary">A Hashtable of "translation" pairs, ie. if the value found in the original
        /// datarow is a key in this hashtable, it will be "translated" to the value found in the respective key/value pair
        /// (typically used to replace chars with their equivalent value in the database to save bytes)</param>
        /// <param name="useCaseInsensitivHashtable">Selects the kind of key comparison of the resulting Hashtable</param>
        /// <returns>Hashtable</returns>
        public static Hashtable copyDataRowToHashtable(DataRow row, string prefix, Hashtable replaceValueDictionary, bool useCaseInsensitivHashtable)
        {
            Hashtable htable = useCaseInsensitivHashtable ? new Hashtable(StringComparer.CurrentCultureIgnoreCase) : new Hashtable();

            if (prefix == null)
                prefix = "";

            foreach (DataColumn dc in row.Table.Columns)
            {
                string colName = prefix + dc.ColumnName;
                object value = row[dc.Ordinal];
                if (replaceValueDictionary != null && value != null && replaceValueDictionary.ContainsKey(value))
                {
                    value = replaceValueDictionary[value];
                }

                htable[colName] = value;
            }

            return htable;
        }

        /// <summary>
        /// Copies the content of a hashtableList to a DataTable, conserving datatypes.
        /// 
        /// Note that a list will be created containing all possible fields, including where some hashtables are missing fields from this total list - in this case a "empty" value will be inserted.
        /// 
        /// Note also that the drawbacks (see copyDataListToHashtable) on not naming all the CBrainforms field correctly and the possible need to replace chars because of database space
        /// efficiency considerations, both applies here.
        /// </summary>
        /// <param name="hashtableList">The list of hashtables to be copied to the datatable</param>
        /// <returns>The prefilled datatable</returns>
        public static DataTable CopyHashtableListToDataTable(List<Hashtable> hashtableList)
        {
            DataTable returnTable = new DataTable();

            foreach (Hashtable h in hashtableList)
            {
                DataRow dr = returnTable.NewRow();

                foreach (string key in h.Keys)
                {
                    if (!returnTable.Columns.Contains(key))
                        returnTable.Columns.Add(key);

                    dr[key] = h[key];
                }
                returnTable.Rows.Add(dr);
            }
            return returnTable;
        }


        /// <summary>
        /// Kopierer indholdet af et hashtable over i et datatable som indeholder Key og value som de 2 kolonner.
        /// Datatyper bliver konverteret til strings. Det er tiltænkt brugt når man skal bruge et hashtables data
        /// til fx datagrid databinding.
        /// </summary>
        /// <param name="h">Hashtable der skal kopieres</param>
        /// <returns>datatable</returns>
        public static DataTable CopyHashtableToDataTable(Hashtable h)
        {
            DataTable t = new DataTable();
            t.Columns.Add(new DataColumn("key", typeof(string)));
            t.Columns.Add(new DataColumn("value", typeof(string)));

            IDictionaryEnumerator e = h.GetEnumerator();
            while (e.MoveNext())
            {
                DataRow row = t.NewRow();

                row["key"] = e.Key;
                row["value"] = e.Value;

                t.Rows.Add(row);
            }
            return t;
        }

        /// <summary> 
        /// Kopierer en hashtable indhold til et DataRow, og beholder datatyperne i hashtable
        /// </summary>
        /// <param name="data">Den kilde hashtable der skal kopieres fra</param>
        /// <returns>En datarow med samme datatyper og data som den kilde hashtable</returns>
        public static DataRow CopyHashTableToDataRow(Hashtable data)
        {
            DataTable table = new DataTable();

            IDictionaryEnumerator e = data.GetEnumerator();
            while (e.MoveNext())
            {
                // If null or DBNull add a object columns 
                if (e.Value is DBNull || e.Value == null)
                    table.Columns.Add(e.Key.ToString());
                else
                    table.Columns.Add(e.Key.ToString(), e.Value.GetType());
            }

            DataRow row = table.NewRow();

            CopyHashTableToDataRow(data, row);

            table.Rows.Add(row);

            return table.Rows[0];
        }

        /// <summary>
        /// Kopierer et objects Properties til en Datarow
        /// </summary>
        /// <typeparam name="T">Typen af objektet</typeparam>
        /// <param name="o">Objektet</param>
        /// <returns>DataRow</returns>
        public static DataRow CopyPropertiesToDataRow<T>(T o)
        {
            Type type = typeof(T);

            DataTable table = new DataTable();
            DataRow row = table.NewRow();


            PropertyInfo[] propertyInfos = type.GetProperties(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

            foreach (PropertyInfo pi in propertyInfos)
            {
                if (pi.CanRead)
                {
                    if (pi.PropertyType.IsGenericType && pi.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                        table.Columns.Add(pi.Name, pi.PropertyType.BaseType);
                    else
                        table.Columns.Add(pi.Name, pi.PropertyType);

                    row[pi.Name] = pi.GetValue(o, null);
                }
            }

            return row;
        }

        /// <summary>
        /// Copies the contents a DataRow to a object instantieret with its defaoult constructor. Assumes that the names
        /// of the fields in the DataRow correponds with the names of the properties in the mentioned object
        /// </summary>
        /// <param name="row">The DataRow to copy from</param>
        /// <returns>The object to populate</returns>
        public static T CopyDataRowToObject<T>(DataRow row, bool includeFields = true) where T : new()
        {
            // Create a instance of the object
            T instance = new T();

            // Copy the datarow data to the properties
            CopyDataRowToProperties(row, instance);

            if (includeFields) 
                CopyDataRowToFields(row, instance);

            return instance;
        }

        /// <summary>
        /// Copies the contents a DataRow to the properties of a referenced object
        /// </summary>
        /// <param name="row">The DataRow to copy</param>
        /// <param name="objectReference">Reference to the object where the properties should be set</param>
        public static void CopyDataRowToProperties<T>(DataRow row, T objectReference)
        {
            PropertyInfo[] infos = typeof(T).GetProperties();

            foreach (PropertyInfo info in infos)
            {
                if (row.Table.Columns.Contains(info.Name) && row[info.Name] != null)
                {
                    if (info.CanWrite)
                    {
                        if (info.PropertyType == typeof(string) && row[info.Name].GetType() != typeof(string))
                            info.SetValue(objectReference, row[info.Name].ToString(), null);
                        else
                            info.SetValue(objectReference, row[info.Name] == DBNull.Value ? null : row[info.Name], null);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the contents a DataRow to the fields of a referenced object
        /// </summary>
        /// <param name="row">The DataRow to copy</param>
        /// <param name="objectReference">Reference to the object where the fields should be set</param>
        public static void CopyDataRowToFields<T>(DataRow row, T objectReference)
        {
            FieldInfo[] fields = typeof(T).GetFields();

            foreach (FieldInfo info in fields)
            {
                if (row.Table.Columns.Contains(info.Name) && row[info.Name] != null)
                {
                    if (info.FieldType == typeof(string) && row[info.Name].GetType() != typeof(string))
                        info.SetValue(objectReference, row[info.Name].ToString());
                    else
                        info.SetValue(objectReference, row[info.Name] == DBNull.Value ? null : row[info.Name]);
                }
            }
        }

        public static Hashtable CopyFieldsToHashTable<T>(T objectReference)
        {
            Hashtable retHashtable = new Hashtable();

            FieldInfo[] fields = typeof(T).GetFields();

            foreach (FieldInfo info in fields)
            {
                retHashtable[info.Name] = info.GetValue(objectReference);
            }

            return retHashtable;
        }

        /// <summary>
        /// Copies the contents of the hashtable into the referenced objects properties.
        /// </summary>
        /// <param name="data">The hashtable to copy from</param>
        /// <param name="o">Reference to the object</param>
        public static void CopyHashtableToProperties<T>(Hashtable data, T o)
        {
            if (o == null) return;
            
            Type t = o.GetType();

            PropertyInfo[] propertyInfos = t.GetProperties();

            foreach (PropertyInfo pi in propertyInfos)
            {
                if (pi.CanWrite && data.ContainsKey(pi.Name))
                {
                    if (data[pi.Name] is Hashtable && !((pi.GetValue(o, null)) is Hashtable))
                        CopyHashtableToProperties((Hashtable)(data[pi.Name]), pi.GetValue(o, null));
                    else
                        pi.SetValue(o, data[pi.Name], null);
                }
            }
        }

        /// <summary>
        /// Copies the contents of the hashtable into a datatable row
        /// </summary>
        /// <param name="data">The hashtable to copy from</param>
        /// <param name="row">Reference to the datatable row</param>
        public static DataRow CopyHashTableToDataRow(Hashtable data, DataRow row)
        {
            IDictionaryEnumerator e = data.GetEnumerator();
            while (e.MoveNext())
            {
                row[e.Key.ToString()] = e.Value != null ? e.Value : DBNull.Value;
            }

            return row;
        }

        public static Hashtable CopyDataTableToHashtable(DataTable d)
        {
            if (d.Columns.Count != 2)
                throw new Exception(String.Format("Datatable '{0}' has {1} columns, it must have two to match this method",
                    d.TableName, d.Columns.Count));

            Hashtable h = new Hashtable();

            foreach (DataRow row in d.Rows)
            {
                object key = row[0];
                object val = row[1];

                h.Add(key, val);
            }

            return h;
        }

        public static Hashtable CopyDataTableToHashtable(DataTable d, string keyColumn, string valColumn)
        {
            Hashtable h = new Hashtable();

            foreach (DataRow row in d.Rows)
            {
                object key = row[keyColumn];
                object val = row[valColumn];

                if (key == DBNull.Value)
                    throw new Exception(String.Format("Hashtable could not be created. Keycolumn={0}, Valcolumn={1}", keyColumn, valColumn));

                h.Add(key, val);
            }

            return h;
        }


        #region MergeHashTable
        public static Hashtable MergeHashtables(Hashtable h1, Hashtable h2)
        {
            return MergeHashtables(h1, h2, "", "", false);
        }
        public static Hashtable MergeHashtables(Hashtable h1, Hashtable h2, string h1Prefix, string h2Prefix)
        {
            return MergeHashtables(h1, h2, h1Prefix, h2Prefix, false);
        }
        public static Hashtable MergeHashtables(Hashtable h1, Hashtable h2, string h1Prefix, string h2Prefix, bool upcaseOrgFirstLetter)
        {
            return MergeHashtables(h1, h2, h1Prefix, h2Prefix, "", "", upcaseOrgFirstLetter);
        }
        public static Hashtable MergeHashtables(Hashtable h1, Hashtable h2, string h1Prefix, string h2Prefix, string h1Postfix, string h2Postfix, bool upcaseOrgFirstLetter)
        {
            Hashtable htable1 = new Hashtable();

            IDictionaryEnumerator enumerator = h1.GetEnumerator();

            while (enumerator.MoveNext())
            {
                string key = h1Prefix + (upcaseOrgFirstLetter && h1Prefix != "" ? StrUtil.ToUpperFirst(enumerator.Key.ToString().Substring(0, 1)) : enumerator.Key.ToString().Substring(0, 1)) + enumerator.Key.ToString().Substring(1) + h1Postfix;
                htable1[key] = enumerator.Value;
            }

            enumerator = h2.GetEnumerator();

            while (enumerator.MoveNext())
            {
                string key = h2Prefix + (upcaseOrgFirstLetter && h2Prefix != "" ? StrUtil.ToUpperFirst(enumerator.Key.ToString().Substring(0, 1)) : enumerator.Key.ToString().Substring(0, 1)) + enumerator.Key.ToString().Substring(1) + h2Postfix;
                htable1[key] = enumerator.Value;
            }


            // This is the "finetuning"
            Hashtable dubletlist = new Hashtable();

            IDictionaryEnumerator enumerator2 = htable1.GetEnumerator();
            Hashtable htable2 = new Hashtable();

            while (enumerator2.MoveNext())
            {
                // Make sure there is no allrady two keys with the same name only differenttiated by Lower or Upper Case
                if (htable2.ContainsKey(enumerator2.Key.ToString().ToLower()))
                {
                    // Keep a list too remember which ones were changed... however may not be needed anymore!
                    dubletlist[enumerator2.Key.ToString().ToLower()] = enumerator2.Value.ToString().ToLower();
                }
                else
                {
                    htable2.Add(enumerator2.Key, enumerator2.Value);
                }
            }

            return htable2;
        }
        #endregion

        public static String ConvertDataTableToXML(DataTable data, string tableName)
        {
            DataSet ds = new DataSet();

            StringBuilder sb = new StringBuilder();
            StringWriter writer = new StringWriter(sb);

            ds.Merge(data, true, MissingSchemaAction.AddWithKey);
            ds.Tables[0].TableName = tableName;

            foreach (DataColumn col in ds.Tables[0].Columns)
            {
                col.ColumnMapping = MappingType.Attribute;
            }

            ds.WriteXml(writer, XmlWriteMode.WriteSchema);

            return sb.ToString();
        }

        public static String ConvertDataSetToXML(DataSet ds)
        {
            StringBuilder sb = new StringBuilder();
            StringWriter writer = new StringWriter(sb);

            foreach (DataTable table in ds.Tables)
            {
                foreach (DataColumn col in table.Columns)
                {
                    col.ColumnMapping = MappingType.Attribute;
                }
            }

            ds.WriteXml(writer, XmlWriteMode.WriteSchema);

            return sb.ToString();
        }

        public static void SetColumn(DataTable data, string columnName, object val)
        {
            foreach (DataRow row in data.Rows)
                row[columnName] = val;
        }

        public static DataTable AddRowCountColumn(DataTable t)
        {
            return AddRowCountColumn(t, "rowCount", 1);
        }


        public static DataTable AddRowCountColumn(DataTable t, string columnName, int offset)
        {
            t.Columns.Add(columnName, typeof(int));

            for (int i = 0; i < t.Rows.Count; i++)
                t.Rows[i][columnName] = i + offset;

            return t;
        }

        public static string LogSql(SqlCommand cmd)
        {
            string sql = cmd.CommandText;

            foreach (SqlParameter sp in cmd.Parameters)
            {
                string val;

                if (sp.Value is char || sp.Value is string || sp.Value is DateTime)
                {
                    val = "'" + sp.Value + "'";
                }
                else if (sp.Value == DBNull.Value)
                {
                    val = "null";
                }
                else
                {
                    val = sp.Value.ToString();
                }

                sql = sql.Replace(sp.ParameterName, val);
            }

            return sql;
        }

        public static string CreateDateRangeCheck(string fromDateName, PrivaVia.Utility.NamedOrRegularDate fromDate, string toDateName, PrivaVia.Utility.NamedOrRegularDate toDate, string dbFieldName)
        {
            if(fromDate?.NamedDate is PrivaVia.Utility.UndefinedDate || toDate?.NamedDate is PrivaVia.Utility.UndefinedDate)
            {
                return dbFieldName + " is null";
            }

            return CreateDateRangeCheck(fromDateName, fromDate?.DisplayValue, toDateName, toDate?.DisplayValue, dbFieldName);
        }

        public static string CreateDateRangeCheck(string fromDateName, DateTime? fromDate, string toDateName, DateTime? toDate, string dbFieldName)
        {
            string sql;

            if (fromDate != null || toDate != null)
                if (fromDate == null)
                    sql = dbFieldName + " <= @" + toDateName + " ";

                else if (toDate == null)
                    sql = dbFieldName + " >= @" + fromDateName + " ";
                else
                    sql = dbFieldName + " >= @" + fromDateName + " and " + dbFieldName + " <= @" + toDateName + " ";
            else
                sql = "";

            return sql;
        }

        public static object ReadDataRowValue(this DataRow row, string columnName)
        {
            if (row[columnName] == DBNull.Value) return null;

            return row[columnName];
        }

        public static string CreateSQLInString(IEnumerable enumerable)
        {
            StringBuilder sb = new StringBuilder("(");
            foreach(var item in enumerable)
            {
                sb.Append(item.ToString() + ", ");
            }
            if (sb.Length == 1) return "()";
            sb.Remove(sb.Length - 2, 2);
            sb.Append(")");
            return sb.ToString();
        }

        public static void GenerateIdListAsXML(List<long> idList, string listTableName, string xmlHandleName, string parameterName, int defaultTopValue, out string preSelectCommands, out string selectStatement, out string idListAsXml)
        {
            var idListTempTable = new DataTable("dossierList");
            idListTempTable.Columns.Add(new DataColumn("id", typeof(long)));

            foreach (long t in idList)
                idListTempTable.Rows.Add(new object[] { t });

            var ds = new DataSet("ListDataSet");
            ds.Merge(idListTempTable, true, MissingSchemaAction.AddWithKey);
            ds.Tables[0].TableName = listTableName;

            foreach (DataColumn col in ds.Tables[0].Columns)
                col.ColumnMapping = MappingType.Attribute;

            var sb = new StringBuilder();
            using (StringWriter writer = new StringWriter(sb))
            {
                ds.Tables[0].WriteXml(writer, XmlWriteMode.WriteSchema);
                idListAsXml = sb.ToString();
            }

            selectStatement = string.Format(
                        @"
SELECT TOP {0} id
    FROM OPENXML ({1}, '/ListDataSet/{2}',1) 
        WITH ([id] BigInt)
", 
            idList.Count <= defaultTopValue && idList.Count > 5 ? defaultTopValue.ToString() : idList.Count.ToString(),
            xmlHandleName, 
            listTableName);

            preSelectCommands = string.Format(@"
DECLARE {0} INT 
EXEC sp_xml_preparedocument {0} output, {1}
",
xmlHandleName,
parameterName
);
        }

        public static void GenerateItemListAsXml<T>(ICollection<T> itemsList, string tableName, string xmlHandleName, string parameterName, out string itemsAsXml, out string selectStatement, out string preselectCommands, int? defaultTopValue = null)
        {
            var itemsTempTable = new DataTable("itemsTempTable");
            itemsTempTable.Columns.Add(new DataColumn("item"));

            itemsList.DoForEach(i => itemsTempTable.Rows.Add(new object[] {i}));          

            var ds = new DataSet("ItemsDataSet");
            var sb = new StringBuilder();
            var writer = new StringWriter(sb);

            ds.Merge(itemsTempTable, true, MissingSchemaAction.AddWithKey);
            ds.Tables[0].TableName = tableName;

            foreach(DataColumn col in ds.Tables[0].Columns)
                col.ColumnMapping = MappingType.Attribute;

            ds.Tables[0].WriteXml(writer, XmlWriteMode.WriteSchema);
            itemsAsXml = sb.ToString();

            var defualt = (defaultTopValue != null && itemsList.Count > defaultTopValue) ? (int)defaultTopValue : itemsList.Count;

            selectStatement = string.Format(@"
          SELECT TOP {0} item
          FROM OPENXML ({1}, '/ItemsDataSet/{2}', 1)
          WITH([item] VARCHAR(max))
        ",
             defualt,
             xmlHandleName,
             tableName,
             xmlHandleName
             );

            preselectCommands = @"
          DECLARE " + xmlHandleName + @" INT
          EXEC sp_xml_preparedocument " + xmlHandleName + " output, " + parameterName +
        @"
        ";

            writer.Dispose();
            
        }

        public static SqlXml BuildIdListXmlParameter<T>(IEnumerable<T> ids)
        {
            var sb = new StringBuilder();
            sb.Append("<List>");
            foreach (var id in ids)
            {
                sb.AppendFormat("<Value id=\"{0}\"/>", id);
            }
            sb.Append("</List>");
            using (var sr = new StringReader(sb.ToString()))
            {
                using (var xr = XmlReader.Create(sr))
                {
                    return new SqlXml(xr);
                }
            }
        }

        public static bool TableExists(string tableName, string schemaName = "dbo")
        {
            const string sql =
            @"
        SELECT 1 FROM INFORMATION_SCHEMA.TABLES
         WHERE TABLE_NAME = @tableName
           AND TABLE_SCHEMA = @schemaName";

            var handler = new DBHandler();
            return handler
                .Command(sql)
                .Parameter("@tableName", tableName)
                .Parameter("@schemaName", schemaName)
                .Scalar<object>() != null;
        }

        public static bool TryGetApplicationLock(string lockName)
        {
            if (string.IsNullOrEmpty(lockName)) throw new ArgumentNullException("lockName");

            //http://msdn.microsoft.com/en-us/library/ms189823.aspx            
            const string sql = @"
        DECLARE @result int
        EXEC @result = sp_getapplock @Resource=@lockName, @LockMode='Exclusive', @LockOwner='Session', @LockTimeout = 0
        SELECT @result";

            var handle = new DBHandler();
            return handle
                .Command(sql)
                .Parameter("@lockName", lockName).Scalar<int>() >= 0;
        }

        public static object ToDB<T>(this T obj)
        {
            if (obj == null)
                return DBNull.Value;

            return obj;
        }

        public class DateTimeSearch
        {
            // Args

            // Start, End
            // Start, *
            // *, End

            // All other args are ignored

            public DateTime? startDate;
            public DateTime? endDate;

            private bool canBeNull;

            public DateTimeSearch(object myStartDate, object myEndDate, bool canBeNull = false)
            {
                startDate = null;
                endDate = null;

                if (myStartDate is DateTime)
                {
                    startDate = (DateTime)myStartDate;
                }
                if (myEndDate is DateTime)
                {
                    endDate = (DateTime)myEndDate;
                }

                this.canBeNull = canBeNull;
            }

            public bool HasFirstArgument()
            {
                return startDate != null;
            }

            public bool HasSecondArgument()
            {
                return endDate != null;
            }

            public string GetSqlExpr(string key)
            {
                string sql = "";

                bool bothArgumentsAreGiven = startDate != null && endDate != null;
                bool atLeastOneArgumentIsGiven = startDate != null || endDate != null;

                if(atLeastOneArgumentIsGiven)
                {

                    if(canBeNull)
                    {
                        sql += "( ";
                    }

                    sql += "(";
                    if (startDate != null)
                    {
                        sql += key + " >= @" + Utility.ConvertToParameter(key + "1");
                    }

                    if(bothArgumentsAreGiven)
                    {
                        sql += " AND ";
                    }

                    if (endDate != null)
                    {
                        sql += key + " < @" + Utility.ConvertToParameter(key + "2");
                    }
                    sql += ")";

                    if (canBeNull)
                    {
                        sql += " OR " + key + " is null";
                        sql += " )";
                    }
                }
                return sql;
            }
        }

        public class NullSearch
        {
            private bool mustBeNull;

            public NullSearch(bool mustBeNull = true)
            {
                this.mustBeNull = mustBeNull;
            }

            public string GetSqlExpr(string key)
            {
                string sql;
                if(mustBeNull)
                {
                    sql = key + " is null";
                } else
                {
                    sql = key + " is not null";
                }


                return sql;
            }
        }
    }
}
