/*
 * Provides static helpers over System.Data tables: lookups and counts on a column, column
 * extraction, XML and JSON export, a pivot, conversion of objects to tables, row removal by filter
 * expression, merging by key, and group-boundary markers with running sums. Most methods read a
 * table and return a new value. RemoveRowsFromTable, AddActionsToTable, AddSumsToDataTable,
 * AddColumnToDataTable, MergeTables and the DataSet XML writers change the table or DataSet they
 * are given. AddSumsToDataTable writes the same start_action and end_action markers as
 * AddActionsToTable, and skips writing them when that column already exists. It also uses
 * AddColumnToDataTable to create missing value columns and SumIt to accumulate each value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;

#nullable disable
namespace PrivaVia.Utility;

public class DataTableUtility
{
    /// <summary>
    /// Returns how many rows hold Value in the named column. Each cell is unboxed as int, so every
    /// cell must be a boxed Int32: a DBNull or another numeric type throws InvalidCastException.
    /// </summary>
    public static int CountInDataTableColumn(int Value, DataTable Table, string ColumnName)
    {
        if (!Table.Columns.Contains(ColumnName))
            throw new ApplicationException("Column: " + ColumnName + " does not exist in Table");
        int count = 0;
        foreach (DataRow row in Table.Rows)
        {
            if ((int) row[ColumnName] == Value)
                ++count;
        }
        return count;
    }

    /// <summary>
    /// Compares each cell's ToString form with _value. It scans every row even after a match and
    /// returns false for an empty table. The named column must exist.
    /// </summary>
    public static bool ExistsInDataTable(string _value, DataTable data, string rowTitle)
    {
        bool exists = false;
        foreach (DataRow row in data.Rows)
        {
            if (row[rowTitle].ToString() == _value)
                exists = true;
        }
        return exists;
    }

    /// <summary>
    /// Same as the string overload, but unboxes each cell as int, so the column must hold Int32
    /// values with no DBNull.
    /// </summary>
    public static bool ExistsInDataTable(int _value, DataTable data, string rowTitle)
    {
        bool exists = false;
        foreach (DataRow row in data.Rows)
        {
            if ((int) row[rowTitle] == _value)
                exists = true;
        }
        return exists;
    }

    /// <summary>
    /// Returns the zero-based position of the first row whose string forms match _value pairwise in
    /// the columns named by rowTitle, or -1. rowTitle must be at least as long as _value. With an
    /// empty _value the inner loop never runs, matches stays false, and the result is -1. For
    /// example, _value ["A","7"] with rowTitle ["Name","Id"] matches the first row with Name "A"
    /// and Id 7.
    /// </summary>
    public static int GetRowInDataTable(string[] _value, DataTable data, string[] rowTitle)
    {
        bool matches = false;
        int rowInDataTable = 0;
        foreach (DataRow row in data.Rows)
        {
            int index;
            for (index = 0; index < _value.Length; ++index)
            {
                if (row[rowTitle[index]].ToString() == _value[index])
                {
                    matches = true;
                }
                else
                {
                    matches = false;
                    break;
                }
            }
            if (matches)
                return rowInDataTable;
            ++rowInDataTable;
        }
        return -1;
    }

    /// <summary>
    /// DBNull cells are added as DBNull.Value, so the list has one entry per row.
    /// </summary>
    public static ArrayList GetColumnAsArrayList(DataTable table, string columnName)
    {
        ArrayList columnAsArrayList = new ArrayList();
        foreach (DataRow row in table.Rows)
        {
            columnAsArrayList.Add(row[columnName]);
        }
        return columnAsArrayList;
    }

    /// <summary>
    /// Writes the table as XML with an inline schema, each row an element named tableName and each
    /// column an attribute.
    /// </summary>
    public static string ConvertDataTableToXML(DataTable data, string tableName)
    {
        DataSet ds = new DataSet();
        StringBuilder sb = new StringBuilder();
        StringWriter sw = new StringWriter(sb);
        // Merging copies the rows into a table owned by the new DataSet, together with its key
        // schema. The rename and attribute mapping below then change only that copy, not the
        // caller's table.
        ds.Merge(data, true, MissingSchemaAction.AddWithKey);
        ds.Tables[0].TableName = tableName;
        foreach (DataColumn column in ds.Tables[0].Columns)
        {
            column.ColumnMapping = MappingType.Attribute;
        }
        ds.WriteXml(sw, XmlWriteMode.WriteSchema);
        return sb.ToString();
    }

    /// <summary>
    /// Unlike ConvertDataTableToXML, this changes the caller's DataSet: every column keeps
    /// MappingType.Attribute after the call.
    /// </summary>
    public static string ConvertDataSetToXML(DataSet ds)
    {
        foreach (DataTable table in ds.Tables)
        {
            foreach (DataColumn column in table.Columns)
            {
                column.ColumnMapping = MappingType.Attribute;
            }
        }
        StringBuilder sb = new StringBuilder();
        using (StringWriter sw = new StringWriter(sb))
            ds.WriteXml(sw, XmlWriteMode.WriteSchema);
        return sb.ToString();
    }

    public static void ConvertDataSetToXMLFile(DataSet ds, string fileName)
    {
        foreach (DataTable table in ds.Tables)
        {
            foreach (DataColumn column in table.Columns)
            {
                column.ColumnMapping = MappingType.Attribute;
            }
        }
        // FileMode.Create overwrites an existing file. FileShare.None locks it against other
        // readers and writers until the XML is written.
        using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None, 4096 /*0x1000*/, FileOptions.None))
            ds.WriteXml(fs, XmlWriteMode.WriteSchema);
    }

    /// <summary>
    /// Values that are not of type T are skipped, including DBNull. The list can therefore be
    /// shorter than the row count, and its positions need not match row positions.
    /// </summary>
    public static List<T> GetColumnAsList<T>(DataTable table, string columnName)
    {
        List<T> columnAsList = new List<T>(table.Rows.Count);
        foreach (DataRow row in table.Rows)
        {
            if (row[columnName] is T)
                columnAsList.Add((T) row[columnName]);
        }
        return columnAsList;
    }

    /// <summary>
    /// Turns each distinct value of pivotFieldName into a column holding dataFieldName's value, one
    /// output row per group of the remaining columns. For example, rows (A,Jan,5), (A,Feb,3),
    /// (B,Jan,2) with columns Name, Month and int Amount give columns Name, Feb, Jan, Sum. Row A
    /// gets 3, 5 and 8, and row B gets DBNull, 2 and 2. Columns are ordered by the string order of
    /// orgPivotSortExpression's values when it is given; otherwise by the pivot values themselves.
    /// </summary>
    public static DataTable PivotTransformation(
        DataTable data,
        string pivotFieldName,
        string dataFieldName,
        string orgPivotSortExpression)
    {
        string fieldName = string.IsNullOrEmpty(orgPivotSortExpression) ? pivotFieldName : orgPivotSortExpression;
        List<string> stringList = new List<string>();
        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        SortedList<string, List<DataRow>> sortedList = new SortedList<string, List<DataRow>>();
        foreach (DataRow row in data.Rows)
        {
            string index1 = row[pivotFieldName].ToString();
            string index2 = row[fieldName].ToString();
            // Each distinct sort value is recorded once and mapped to the pivot value seen with it
            // on its first row.
            if (!stringList.Contains(index2))
            {
                stringList.Add(index2);
                dictionary[index2] = index1;
            }
            // Rows that agree in every column other than the pivot, data and sort columns fall
            // into one group, and so form one output row.
            string key = DataTableUtility.MakePivotKey(row, pivotFieldName, dataFieldName, fieldName);
            if (!sortedList.ContainsKey(key))
                sortedList[key] = new List<DataRow>();
            sortedList[key].Add(row);
        }
        stringList.Sort();
        DataTable table = data.Clone();
        Type dataType = table.Columns[dataFieldName].DataType;
        foreach (string index in stringList)
        {
            string str = dictionary[index];
            string columnName = str.Length == 0 ? DataTableUtility.PivotEmptyValue : str;
            // When two sort values map to the same pivot value, only one column is made for it.
            if (!table.Columns.Contains(columnName))
                table.Columns.Add(new DataColumn(columnName, dataType));
        }
        bool hasSumColumn = false;
        // Sum is only added for int or decimal data. It totals every value in the group, including
        // pivot values that repeat within a group.
        if (dataType == typeof (int) || dataType == typeof (Decimal))
        {
            table.Columns.Add(new DataColumn("Sum", typeof (Decimal)));
            hasSumColumn = true;
        }
        table.Columns.Remove(pivotFieldName);
        table.Columns.Remove(dataFieldName);
        // SortedList enumerates the groups in key string order, so output rows come out in that
        // order and not in input order.
        foreach (KeyValuePair<string, List<DataRow>> keyValuePair in sortedList)
        {
            DataRow row = table.NewRow();
            if (hasSumColumn)
                row["Sum"] = Decimal.Zero;
            Hashtable hashtable = new Hashtable();
            foreach (DataRow dataRow in keyValuePair.Value)
            {
                // If a group holds the same pivot value twice, the later row's value wins in the
                // cell, though both count toward Sum.
                hashtable[dataRow[pivotFieldName].ToString()] = dataRow[dataFieldName];
                if (hasSumColumn)
                    row["Sum"] = (Decimal) row["Sum"] + (dataType == typeof (Decimal) ? (Decimal) dataRow[dataFieldName] : (Decimal) (int) dataRow[dataFieldName]);
            }
            foreach (string index in stringList)
            {
                string key = dictionary[index];
                object obj = hashtable[key];
                row[key.Length == 0 ? DataTableUtility.PivotEmptyValue : key] = obj == null ? DBNull.Value : obj;
            }
            // The non-pivot columns are copied from the group's first row. This includes the sort
            // column, which stays in the table until after this loop.
            foreach (DataColumn column in data.Columns)
            {
                if (column.ColumnName != pivotFieldName && column.ColumnName != dataFieldName)
                    row[column.ColumnName] = keyValuePair.Value[0][column.ColumnName];
            }
            table.Rows.Add(row);
        }
        if (!string.IsNullOrEmpty(orgPivotSortExpression))
            table.Columns.Remove(orgPivotSortExpression);
        return table;
    }

    /// <summary>
    /// Builds a grouping key by joining the string forms of all columns except the three named
    /// ones, each preceded by a comma; for example, ",A,North".
    /// </summary>
    private static string MakePivotKey(
        DataRow row,
        string pivotFieldName,
        string dataFieldName,
        string sortFieldName)
    {
        string str = "";
        foreach (DataColumn column in row.Table.Columns)
        {
            if (column.ColumnName != pivotFieldName && column.ColumnName != dataFieldName && column.ColumnName != sortFieldName)
                str = str + "," + row[column].ToString();
        }
        return str;
    }

    /// <summary>
    /// Columns come from the properties of the first item's runtime type. DateTime properties keep
    /// their type and every other column is a string column. Nullable DateTime does not match
    /// "System.DateTime" and also becomes a string. An empty source leaves propertyInfoArray null
    /// and returns a table with no columns.
    /// </summary>
    public static DataTable ConvertIEnumerableToDataTable(IEnumerable dataSource)
    {
        PropertyInfo[] propertyInfoArray = null;
        DataTable dataTable = new DataTable();
        foreach (object obj in dataSource)
        {
            propertyInfoArray = obj.GetType().GetProperties();
            for (int index = 0; index <= propertyInfoArray.Length - 1; ++index)
            {
                string fullName = propertyInfoArray[index].PropertyType.FullName;
                if (fullName == "System.DateTime")
                    dataTable.Columns.Add(propertyInfoArray[index].Name, propertyInfoArray[index].PropertyType);
                else
                    dataTable.Columns.Add(propertyInfoArray[index].Name);
            }
            break;
        }
        // The source is enumerated a second time, so it must yield the same items again. Each item
        // must have properties with the names taken from the first item.
        foreach (object obj1 in dataSource)
        {
            DataRow row = dataTable.NewRow();
            for (int index = 0; index <= propertyInfoArray.Length - 1; ++index)
            {
                object objA = obj1.GetType().InvokeMember(propertyInfoArray[index].Name, BindingFlags.GetProperty, null, obj1, new object[0]);
                string fullName = propertyInfoArray[index].PropertyType.FullName;
                // A null property value is left unset, so the cell keeps the new row's default of
                // DBNull.
                if (objA != null)
                {
                    if (fullName == "System.DateTime")
                        row[index] = objA;
                    else
                        row[index] = objA.ToString();
                }
            }
            dataTable.Rows.Add(row);
        }
        return dataTable;
    }

    /// <summary>
    /// Uses the properties of the static type T, not of each item. Every column is added without a
    /// type, so each is a string column.
    /// </summary>
    public static DataTable ConvertListToDataTable<T>(List<T> list)
    {
        DataTable dataTable = new DataTable();
        PropertyInfo[] properties = typeof (T).GetProperties();
        List<string> columns = new List<string>();
        foreach (PropertyInfo propertyInfo in properties)
        {
            dataTable.Columns.Add(propertyInfo.Name);
            columns.Add(propertyInfo.Name);
        }
        foreach (T instance in list)
        {
            dataTable.Rows.Add(DataTableUtility.GetValues(columns, instance));
        }
        return dataTable;
    }

    /// <summary>
    /// Looks each property up by name on the instance's runtime type. An item without a property of
    /// that name makes GetProperty return null, and GetValue then throws.
    /// </summary>
    private static object[] GetValues(List<string> columns, object instance)
    {
        object[] values = new object[columns.Count];
        for (int index = 0; index < values.Length; ++index)
        {
            PropertyInfo property = instance.GetType().GetProperty(columns[index]);
            values[index] = property.GetValue(instance, null);
        }
        return values;
    }

    public static Dictionary<string, object> GetRowAsDictionary(DataRow row)
    {
        Dictionary<string, object> asDictionary = new Dictionary<string, object>(row.Table.Columns.Count);
        foreach (DataColumn column in row.Table.Columns)
            asDictionary[column.ColumnName] = row[column.ColumnName];
        return asDictionary;
    }

    /// <summary>
    /// Removes every row for which Expression, a DataColumn expression, evaluates to true. It does
    /// this by adding a temporary computed bool column and dropping it afterwards. The table must
    /// not already have a column named __check_column.
    /// </summary>
    public static void RemoveRowsFromTable(DataTable tab, string Expression)
    {
        tab.Columns.Add("__check_column", typeof (bool), Expression);
        int index = 0;
        // The index only advances when the row is kept, because RemoveAt shifts the later rows
        // down into the current position.
        while (index < tab.Rows.Count)
        {
            if ((bool) tab.Rows[index]["__check_column"])
                tab.Rows.RemoveAt(index);
            else
                ++index;
        }
        tab.Columns.Remove("__check_column");
    }

    /// <summary>
    /// Marks group boundaries in string columns start_action and end_action. Each keyColumns entry
    /// is one key, and may be a comma-separated list of column names, written into the markers with
    /// its commas turned into underscores. An empty table is left untouched. If start_action
    /// already exists, both columns are cleared and rewritten.
    /// </summary>
    public static void AddActionsToTable(DataTable tab, string[] keyColumns)
    {
        if (tab.Rows.Count < 1)
            return;
        if (!tab.Columns.Contains("start_action"))
        {
            tab.Columns.Add("end_action", typeof (string));
            tab.Columns.Add("start_action", typeof (string));
        }
        else
        {
            foreach (DataRow row in tab.Rows)
            {
                row["start_action"] = "";
                row["end_action"] = "";
            }
        }
        // The first row gets "start" followed by every key, and the last row gets the keys in
        // reverse followed by "end"; with keys Dept and Team, that is "start Dept Team" and "Team
        // Dept end".
        tab.Rows[0]["start_action"] = "start";
        tab.Rows[tab.Rows.Count - 1]["end_action"] = "end";
        for (int index = 0; index < keyColumns.Length; ++index)
        {
            tab.Rows[0]["start_action"] = tab.Rows[0]["start_action"].ToString() + " " + keyColumns[index].Replace(',', '_');
            tab.Rows[tab.Rows.Count - 1]["end_action"] = keyColumns[index].Replace(',', '_') + " " + tab.Rows[tab.Rows.Count - 1]["end_action"].ToString();
        }
        // Compares each row with the one before it, using the concatenated key values. Where a key
        // changes, its name is appended to the new row's start_action and prepended to the
        // previous row's end_action. For Dept values A, A, B, row 2 gains " Dept" and row 1's
        // end_action becomes " Dept". The extra pass at Rows.Count has no current row and writes
        // nothing.
        for (int index1 = 0; index1 < tab.Rows.Count + 1; ++index1)
        {
            DataRow dataRow = index1 == tab.Rows.Count ? null : tab.Rows[index1];
            DataRow row = index1 == 0 ? dataRow : tab.Rows[index1 - 1];
            for (int index2 = 0; index2 < keyColumns.Length; ++index2)
            {
                string keyName = keyColumns[index2].Replace(',', '_');
                string currentKey = "";
                string previousKey = "";
                foreach (string columnName in keyColumns[index2].Split(','))
                {
                    if (dataRow != null)
                        currentKey += dataRow[columnName].ToString();
                    previousKey += row[columnName].ToString();
                }
                if (dataRow == null || currentKey != previousKey)
                {
                    if (dataRow != null)
                    {
                        dataRow["start_action"] = dataRow["start_action"].ToString() + " " + keyName;
                        row["end_action"] = " " + keyName + row["end_action"].ToString();
                    }
                }
            }
        }
    }

    /// <summary>
    /// For each value column V, it adds a running V_sum and a grand total V_total. For each key K
    /// it adds a running V_sum_K, which restarts when K changes, and V_total_K, which holds the
    /// group's final result on every row of that group. Groups are runs of adjacent rows, so rows
    /// must already be ordered by the keys. sumFunctions chooses sum, max or min for each value
    /// column and defaults to sum. None of the added columns may already exist, or Columns.Add
    /// throws.
    /// </summary>
    public static void AddSumsToDataTable(
        DataTable tab,
        string[] keyColumns,
        string[] valueColumns,
        string[] sumFunctions)
    {
        // Missing value columns are created as Decimal through AddColumnToDataTable even when the
        // table has no rows, because this step runs before the empty-table check.
        foreach (string columnName in valueColumns)
        {
            if (!tab.Columns.Contains(columnName))
                DataTableUtility.AddColumnToDataTable(tab, columnName, typeof (Decimal), r => 0.0);
        }
        if (tab.Rows.Count < 1)
            return;
        if (sumFunctions == null)
        {
            sumFunctions = new string[valueColumns.Length];
            for (int index = 0; index < sumFunctions.Length; ++index)
                sumFunctions[index] = "sum";
        }
        else if (sumFunctions.Length != valueColumns.Length)
            throw new ApplicationException(string.Format("sumFunctions contains {0} elements, should equal number of elements in valueColumns {1}", sumFunctions.Length, valueColumns.Length));
        // If start_action already exists, for example from AddActionsToTable, the markers are left
        // as they are and are not written again below.
        bool writeActions = true;
        if (tab.Columns.Contains("start_action"))
            writeActions = false;
        if (writeActions)
        {
            tab.Columns.Add("end_action", typeof (string));
            tab.Columns.Add("start_action", typeof (string));
            tab.Rows[0]["start_action"] = "start";
            tab.Rows[tab.Rows.Count - 1]["end_action"] = "end";
            for (int index = 0; index < keyColumns.Length; ++index)
            {
                tab.Rows[0]["start_action"] = tab.Rows[0]["start_action"].ToString() + " " + keyColumns[index].Replace(',', '_');
                tab.Rows[tab.Rows.Count - 1]["end_action"] = keyColumns[index].Replace(',', '_') + " " + tab.Rows[tab.Rows.Count - 1]["end_action"].ToString();
            }
        }
        for (int index1 = 0; index1 < valueColumns.Length; ++index1)
        {
            tab.Columns.Add(valueColumns[index1] + "_sum", tab.Columns[valueColumns[index1]].DataType);
            tab.Columns.Add(valueColumns[index1] + "_total", tab.Columns[valueColumns[index1]].DataType);
            for (int index2 = 0; index2 < keyColumns.Length; ++index2)
            {
                tab.Columns.Add(valueColumns[index1] + "_sum_" + keyColumns[index2].Replace(',', '_'), tab.Columns[valueColumns[index1]].DataType);
                tab.Columns.Add(valueColumns[index1] + "_total_" + keyColumns[index2].Replace(',', '_'), tab.Columns[valueColumns[index1]].DataType);
            }
        }
        // Walks every row plus one extra pass past the end, which closes the last group. For keys
        // Dept and Amount, take rows (A,5), (A,3), (B,2). Amount_sum_Dept runs 5, 8, 2. Reaching
        // row 2 writes 8 into Amount_total_Dept of rows 1 and 0, and the final pass writes 2 into
        // row 2's. Amount_sum runs 5, 8, 10, and Amount_total is 10 on every row.
        for (int index3 = 0; index3 < tab.Rows.Count + 1; ++index3)
        {
            DataRow dataRow1 = index3 == tab.Rows.Count ? null : tab.Rows[index3];
            DataRow dataRow2 = index3 == 0 ? dataRow1 : tab.Rows[index3 - 1];
            for (int index4 = 0; index4 < keyColumns.Length; ++index4)
            {
                string keyName = keyColumns[index4].Replace(',', '_');
                string currentKey = "";
                string previousKey = "";
                foreach (string columnName in keyColumns[index4].Split(','))
                {
                    if (dataRow1 != null)
                        currentKey = currentKey + "##" + dataRow1[columnName].ToString();
                    previousKey = previousKey + "##" + dataRow2[columnName].ToString();
                }
                if (dataRow1 == null || currentKey != previousKey)
                {
                    if (dataRow1 != null)
                    {
                        if (writeActions)
                        {
                            dataRow1["start_action"] = dataRow1["start_action"].ToString() + " " + keyName;
                            dataRow2["end_action"] = " " + keyName + dataRow2["end_action"].ToString();
                        }
                        // Resetting the running value to DBNull makes SumIt start the new group
                        // from this row's own value.
                        for (int index5 = 0; index5 < valueColumns.Length; ++index5)
                            dataRow1[valueColumns[index5] + "_sum_" + keyName] = DBNull.Value;
                    }
                    // Walks back over the previous group, the adjacent rows whose key matches
                    // previousKey, and gives each of them the group's final running value. At the
                    // first row the loop starts at -1 and does nothing.
                    for (int index6 = index3 - 1; index6 >= 0; --index6)
                    {
                        string rowKey = "";
                        foreach (string columnName in keyColumns[index4].Split(','))
                            rowKey = rowKey + "##" + tab.Rows[index6][columnName].ToString();
                        if (rowKey != previousKey)
                            break;
                        else
                        {
                            for (int index7 = 0; index7 < valueColumns.Length; ++index7)
                                tab.Rows[index6][valueColumns[index7] + "_total_" + keyName] = dataRow2[valueColumns[index7] + "_sum_" + keyName];
                        }
                    }
                }
                else
                {
                    // The key did not change, so the running value carries over from the previous
                    // row. At row 0 that row is itself, still DBNull.
                    for (int index8 = 0; index8 < valueColumns.Length; ++index8)
                        dataRow1[valueColumns[index8] + "_sum_" + keyColumns[index4].Replace(',', '_')] = dataRow2[valueColumns[index8] + "_sum_" + keyColumns[index4].Replace(',', '_')];
                }
                if (dataRow1 != null)
                {
                    for (int index9 = 0; index9 < valueColumns.Length; ++index9)
                    {
                        DataTableUtility.SumIt(tab.Columns[valueColumns[index9]].DataType, ref dataRow1, valueColumns[index9] + "_sum_" + keyColumns[index4].Replace(',', '_'), dataRow1[valueColumns[index9]], sumFunctions[index9]);
                    }
                }
            }
            // The overall running V_sum ignores the keys: it carries over from the previous row
            // and then adds the current value.
            if (dataRow1 != null)
            {
                for (int index10 = 0; index10 < valueColumns.Length; ++index10)
                {
                    Type dataType = tab.Columns[valueColumns[index10]].DataType;
                    dataRow1[valueColumns[index10] + "_sum"] = dataRow2[valueColumns[index10] + "_sum"];
                    DataTableUtility.SumIt(dataType, ref dataRow1, valueColumns[index10] + "_sum", dataRow1[valueColumns[index10]], sumFunctions[index10]);
                }
            }
        }
        // After the loop, the last row's V_sum is the result for the whole table, and it is copied
        // into V_total on every row.
        for (int index11 = 0; index11 < valueColumns.Length; ++index11)
        {
            for (int index12 = 0; index12 < tab.Rows.Count; ++index12)
            {
                tab.Rows[index12][valueColumns[index11] + "_total"] = tab.Rows[tab.Rows.Count - 1][valueColumns[index11] + "_sum"];
            }
        }
    }

    /// <summary>
    /// Folds addMe into r[index] using sum, max or min. sumFunction is matched case-insensitively.
    /// A DBNull addMe is ignored. An empty target takes addMe as it is, so a column of any other
    /// type accepts its first value and throws only when a second one arrives.
    /// </summary>
    private static void SumIt(
        Type dataType,
        ref DataRow r,
        string index,
        object addMe,
        string sumFunction)
    {
        if (addMe == DBNull.Value)
            return;
        if (r[index] == DBNull.Value)
        {
            r[index] = addMe;
        }
        else
        {
            switch (dataType.ToString())
            {
                case "System.Int32":
                    switch (sumFunction.ToLower())
                    {
                        case "sum":
                            r[index] = (int) r[index] + (int) addMe;
                            return;
                        case "max":
                            r[index] = Math.Max((int) r[index], (int) addMe);
                            return;
                        case "min":
                            r[index] = Math.Min((int) r[index], (int) addMe);
                            return;
                        default:
                            throw new ApplicationException(string.Format("Unknown sumFunction for column '{0}'", sumFunction));
                    }
                case "System.Decimal":
                    switch (sumFunction.ToLower())
                    {
                        case "sum":
                            r[index] = (Decimal) r[index] + (Decimal) addMe;
                            return;
                        case "max":
                            r[index] = Math.Max((Decimal) r[index], (Decimal) addMe);
                            return;
                        case "min":
                            r[index] = Math.Min((Decimal) r[index], (Decimal) addMe);
                            return;
                        default:
                            throw new ApplicationException(string.Format("Unknown sumFunction for column '{0}'", sumFunction));
                    }
                default:
                    throw new ApplicationException(string.Format("Unknown datatype for column '{0}'", dataType.ToString()));
            }
        }
    }

    /// <summary>
    /// Adds the column, then fills each existing row from d. The delegate's result must be storable
    /// in columnType.
    /// </summary>
    public static void AddColumnToDataTable(
        DataTable dt,
        string columnName,
        Type columnType,
        DataTableUtility.AddColumnDelegate d)
    {
        dt.Columns.Add(columnName, columnType);
        foreach (DataRow row in dt.Rows)
        {
            row[columnName] = d(row);
        }
    }

    /// <summary>
    /// Gives each table a single-column primary key from the named column if it has none. Both
    /// tables are changed by this, and each key column must then hold unique, non-null values. The
    /// secondary rows are then merged into the primary table, which is returned.
    /// </summary>
    public static DataTable MergeTables(
        DataTable primaryTable,
        DataTable secondaryTable,
        string primaryKey,
        string secondaryKey)
    {
        if (primaryTable.PrimaryKey.GetLength(0) == 0)
            primaryTable.PrimaryKey = new DataColumn[1]
            {
                primaryTable.Columns[primaryKey]
            };
        if (secondaryTable.PrimaryKey.GetLength(0) == 0)
            secondaryTable.PrimaryKey = new DataColumn[1]
            {
                secondaryTable.Columns[secondaryKey]
            };
        // Rows are matched on primary key values, and unmatched secondary rows are appended.
        primaryTable.Merge(secondaryTable);
        return primaryTable;
    }

    /// <summary>
    /// Returns null, not an empty object, for a null or empty table. Values are written through
    /// ToString with JSON string escaping, and every value becomes a JSON string, e.g. { "Head":[ {
    /// "a":"1","b":"x"} ]}.
    /// </summary>
    public static string ConvertDataTableToJSON(DataTable dt)
    {
        StringBuilder stringBuilder = new StringBuilder();
        if (dt == null || dt.Rows.Count <= 0)
            return null;
        stringBuilder.Append("{ ");
        stringBuilder.Append("\"Head\":[ ");
        for (int index1 = 0; index1 < dt.Rows.Count; ++index1)
        {
            stringBuilder.Append("{ ");
            for (int index2 = 0; index2 < dt.Columns.Count; ++index2)
            {
                if (index2 < dt.Columns.Count - 1)
                    stringBuilder.Append("\"" + dt.Columns[index2].ColumnName.ToString() + "\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(dt.Rows[index1][index2].ToString()) + "\",");
                else if (index2 == dt.Columns.Count - 1)
                    stringBuilder.Append("\"" + dt.Columns[index2].ColumnName.ToString() + "\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(dt.Rows[index1][index2].ToString()) + "\"");
            }
            if (index1 == dt.Rows.Count - 1)
                stringBuilder.Append("} ");
            else
                stringBuilder.Append("}, ");
        }
        stringBuilder.Append("]}");
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Column name used by PivotTransformation for an empty pivot value. It is localized once, when
    /// the class is first used.
    /// </summary>
    private static readonly string PivotEmptyValue = FileLocalizer.Default.Localize("Unknown");

    /// <summary>
    /// Computes the value for one row's new cell; passed to AddColumnToDataTable.
    /// </summary>
    public delegate object AddColumnDelegate(DataRow r);
}
