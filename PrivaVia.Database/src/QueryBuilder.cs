using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Text;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;

namespace PrivaVia.Database
{
  /// <summary>
  /// Builder for creating queries.
  /// </summary>
  public class QueryBuilder : SQLAPI
  {
    /// <summary>
    /// Initializes a new instance of the QueryBuilder class, with as well data table name as view name given. Note that this constructor does assumes no primary keys exist.
    /// </summary>
    /// <param name="dataname">Name of the data table.</param>
    /// <param name="viewname">Name of the view.</param>
    public QueryBuilder(string dataname, string viewname)
      : base(dataname, viewname)
    {
    }

    /// <summary>
    /// Initializes a new instance of the QueryBuilder class, using the view name as data table name as well. Note that this constructor does assumes no primary keys exist.
    /// </summary>
    /// <param name="viewname">Name of the view.</param>
    public QueryBuilder(string viewname)
        : base(viewname, viewname)
    {

    }

    /// <summary>
    /// Initializes a new instance of the QueryBuilder class, with as well data table name as view name given.
    /// </summary>
    /// <param name="dataname">Name of the data table.</param>
    /// <param name="viewname">Name of the view.</param>
    /// <param name="primaryKey">Primary key column.</param>
    /// <param name="lineNoFieldName">Line number field name.</param>
    public QueryBuilder(string dataname, string viewname, DataColumn primaryKey, string lineNoFieldName)
      : base(dataname, viewname, primaryKey, lineNoFieldName)
    {
      this.dataname = dataname;
      this.viewname = viewname;

      this.PrimaryKey = primaryKey;
      this.LineNoFieldName = lineNoFieldName;
    }

    /// <summary>
    /// Gets whether any sub tables (details) exist.
    /// </summary>
    public bool HasSubTable { get { return _hasSubTable; } set { _hasSubTable = value; } }
    protected Boolean _hasSubTable = true;

    /// <summary>
    /// Inserts data row with specified values into data table.
    /// </summary>
    /// <param name="values">Columns and their fields.</param>
    /// <returns>Inserted row new identity.</returns>
    public override int Insert(Hashtable values)
    {
      return Insert(values, null);
    }

    /// <summary>
    /// Inserts data row with specified values into data table.
    /// </summary>
    /// <param name="values">Columns and their fields.</param>
    /// <param name="types">Columns and their datatypes.</param>
    /// <returns>Inserted row new identity.</returns>
    public override int Insert(Hashtable values, Hashtable types)
    {
      String[] fields = { "docTitle" };
      return Insert(values, types, fields);

    }

    /// <summary>
    /// Inserts data row with specified values into data table.
    /// </summary>
    /// <param name="values">Columns and their fields.</param>
    /// <param name="types">Columns and their datatypes.</param>
    /// <param name="fields">Specification of number of fields.</param>
    /// <returns>Inserted row new identity.</returns>
    public int Insert(Hashtable values, Hashtable types, string[] fields)
    {
      values["docType"] = dataname.ToLower();
      Hashtable DocValues = new Hashtable();
      Hashtable SecValues = new Hashtable();
      // Keys beginning with "doc" go to the main insert and the rest to the sub-table insert;
      // docType is set first so it lands in the main part.
      extractDocValues(values, DocValues, SecValues);
      DocValues["docCreatedDate"] = db.Now;

      string db_insert_query = "";
      string secIdColName = dataname + "Id";
      // SCOPE_IDENTITY is captured in a variable named after the table so the second insert can
      // reference the new parent id in the same batch.
      db_insert_query = Utility.CreateInsertSQL(dataname, DocValues) + "; DECLARE @" + secIdColName + " INT = (SELECT SCOPE_IDENTITY()); ";

      if (HasSubTable)
      {
        // The key is added only so the generated insert lists the column; it is removed before
        // parameters are added so the batch variable supplies the value.
        SecValues[secIdColName] = -1; // Place holder

        db_insert_query += Utility.CreateInsertSQL(dataname, SecValues) + "; SELECT @" + secIdColName;

        SecValues.Remove(secIdColName);
      }
      else
      {
        db_insert_query += "SELECT @" + secIdColName;
      }

      SqlCommand cmd = db.BuildCommand(db_insert_query);

      Utility.AddSQLParameters(cmd, DocValues, types);
      Utility.AddSQLParameters(cmd, SecValues, types);

      db.Open();

      // The batch returns the new id as its last result; a null scalar makes this throw.
      int res = int.Parse(cmd.ExecuteScalar().ToString());



      return res;
    }

    /// <summary>
    /// Updates a data row on specified id with specified values.
    /// </summary>
    /// <param name="id">Data row to update.</param>
    /// <param name="values">Columns and their fields.</param>
    public override void Update(int id, Hashtable values)
    {
      Update(id, values, null);
    }

    /// <summary>
    /// Updates a data row on specified id with specified values.
    /// </summary>
    /// <param name="id">Data row to update.</param>
    /// <param name="values">Columns and their fields.</param>
    /// <param name="types">Columns and their datatypes.</param>
    public override void Update(int id, Hashtable values, Hashtable types)
    {
      String[] fields = { "docTitle" };
      Update(id, values, types, fields);
    }

    /// <summary>
    /// Updates a data row on specified id with specified values.
    /// </summary>
    /// <param name="id">Data row to update.</param>
    /// <param name="values">Columns and their fields.</param>
    /// <param name="types">Columns and their datatypes.</param>
    public void Update(int id, Hashtable values, Hashtable types, string[] fields)
    {
      Hashtable DocValues = new Hashtable();
      Hashtable SecValues = new Hashtable();
      extractDocValues(values, DocValues, SecValues);
      // The edit date is always written, so every update touches the main row even if no doc
      // fields changed.
      DocValues["docEditedDate"] = db.Now;

      string db_update_query = Utility.CreateUpdateSQL(dataname, DocValues) + " WHERE id = @id;";

      // The sub-table update runs only when there are non-doc values, and uses the same id as the
      // main row.
      if (HasSubTable && SecValues.Count > 0)
      {
        db_update_query += Utility.CreateUpdateSQL(dataname, SecValues) + " WHERE id = @id";
      }

      SqlCommand cmd = db.BuildCommand(db_update_query);

      Utility.AddSQLParameters(cmd, DocValues, types);
      Utility.AddSQLParameters(cmd, SecValues, types);

      // One @id parameter serves both statements in the batch.
      cmd.Parameters.AddWithValue("@id", id);

      db.Open();
      cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Removes a data row from data table.
    /// </summary>
    /// <param name="id">Primary key to delete.</param>
    public override void Delete(object id)
    {
      string déleteQuery;
      SqlCommand delCmd;

      // Detail rows are deleted before the main row so references to it do not block the delete.
      if (HasSubTable)
      {
        déleteQuery = "DELETE FROM [" + dataname + "Details] WHERE " + dataname.ToLower() + "Id = @id";
        delCmd = db.BuildCommand(déleteQuery);
        delCmd.Parameters.AddWithValue("@id", id);

        db.Open();
        delCmd.ExecuteNonQuery();
      }

      déleteQuery = "DELETE FROM Doc WHERE id = @id";
      delCmd = db.BuildCommand(déleteQuery);
      delCmd.Parameters.AddWithValue("@id", id);

      db.Open();
      delCmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Removes all data rows in a subset from data table.
    /// </summary>
    /// <param name="keyWhereClause">Where clause that defines the subset.</param>
    /// <param name="parameters">Parameters for the subset where clause.</param>
    public override void Delete(string keyWhereClause, params Object[] parameters)
    {
      DataTable subset = GetSubset(keyWhereClause, null, parameters);

      foreach (DataRow row in subset.Rows)
      {
        // Deletes row by row, each in its own call; a failure part-way leaves earlier rows deleted
        // unless a surrounding transaction rolls them back.
        Delete(row["id"]);
      }
    }

    /// <summary>
    /// Gets a data subset containing specified primary keys.
    /// </summary>
    /// <param name="ids">Primary key values.</param>
    public virtual DataTable GetIdRangedSubset(ArrayList ids)
    {
      // An empty list is rejected because "in ()" is not valid SQL.
      if (ids == null || ids.Count == 0)
        throw new ArgumentException();

      StringBuilder args = new StringBuilder();
      for (int i = 0; i < ids.Count; i++)
      {
        if (i == 0)
          args.Append("@param0");
        else
          args.Append(", @param" + i);
      }

      string query = "select * from [" + viewname + "] where id in (" + args.ToString() + ")";
      SqlCommand cmd = db.BuildCommand(query);
      for (int i = 0; i < ids.Count; i++)
      {
        // Each id must be a boxed int; other types make this cast throw.
        cmd.Parameters.AddWithValue("@param" + i, (int) ids[i]);
      }

      var res = db.SqlQuery(cmd);
      if (res.Tables.Count == 0)
        throw new MissingResourceException(FileLocalizer.Default.Localize("Kan ikke finde data i '{0}'", viewname));

      return res.Tables[0];
    }

    /// <summary>
    /// Splits values by key prefix: "docTitle" goes to docValues, "price" to secValues; keys
    /// shorter than three characters go to secValues.
    /// </summary>
    protected void extractDocValues(Hashtable values, Hashtable docValues, Hashtable secValues)
    {
      IEnumerator enm = values.Keys.GetEnumerator();
      while (enm.MoveNext())
      {
        String key = enm.Current.ToString();
        if (key.Length >= 3 && key.Substring(0, 3) == "doc")
          docValues[key] = values[key];
        else
          secValues[key] = values[key];
      }
    }

    /// <summary>
    /// Records the first read only; repeat calls leave the original read date in place.
    /// </summary>
    public virtual void MarkAsRead(int docId, int userId)
    {
      string db_insert_query = @"
      IF NOT EXISTS (Select * from DocRead where docid = @docid and userid = @userid)
      BEGIN
        INSERT INTO DocRead(docid, userid, readdate) VALUES( @docId, @userId, DEFAULT )
      END
      ";

      SqlCommand cmd = db.BuildCommand(db_insert_query);
      cmd.Parameters.AddWithValue("@docId", docId);
      cmd.Parameters.AddWithValue("@userId", userId);

      db.Open();

      cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Activates a data row.
    /// </summary>
    /// <param name="docId">The row to activate.</param>
    public virtual void Activate(int docId)
    {
      string db_update_query = @"
UPDATE Doc 
  SET docActive=1, docActiveTo=@param2, docActiveFrom=@param3
WHERE id = @param1";

      // The far-future end and far-past start make the row active with no effective time limit.
      ExecuteNonQuery(db_update_query, docId, new DateTime(9999, 1, 1), new DateTime(1900, 1, 1));
    }

    /// <summary>
    /// Gets whether a data row is activated.
    /// </summary>
    public virtual bool GetActiveStatus(int docId)
    {
      db.Open();
      var result = ExecuteScalar(@"
        SELECT COUNT(*) FROM Doc 
          WHERE     id = @param1
                AND docActive = 1
                AND (docActiveFrom <= GETDATE() OR docActiveFrom IS NULL) 
                AND (GETDATE() < docActiveTo OR docActiveTo IS NULL)", docId);

      // Active means docActive is 1 and now lies in the from/to window, with a null bound treated
      // as open.
      return (int)result > 0;
    }

    /// <summary>
    /// Sets the activation status for a specific data row.
    /// </summary>
    /// <param name="docId">The row to set activation status for</param>
    /// <param name="activeStatus">The new activation status</param>
    public virtual void SetActiveStatus(int docId, bool activeStatus)
    {
      // Deactivating ends the window now rather than clearing it; activating pushes the end to the
      // largest SQL datetime.
      DateTime activeTo = activeStatus ? SqlDateTime.MaxValue.Value : db.Now;
      ExecuteNonQuery("UPDATE Doc SET docActive = @param1, docActiveTo = @param2 WHERE id = @param3", activeStatus, activeTo, docId);
    }
  }
}
