#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using PrivaVia.ErrorHandling;
using PrivaVia.Linq;
using PrivaVia.StringUtility;
using PrivaVia.Utility;

#endregion

namespace PrivaVia.Database
{
	public class SQLAPI {
		private string _lineNoFieldName;

		private bool _zeroBasedLinoNo;

		public DataColumn PrimaryKey {		
			get { return _primaryKey; }
			set { _primaryKey = value; }
		}

		public string LineNoFieldName {
			get { return _lineNoFieldName; }
			set { _lineNoFieldName = value; }
		}

		public bool ZeroBasedLinoNo {
			get { return _zeroBasedLinoNo; }
			set { _zeroBasedLinoNo = value; }
		}

		/// <summary>
		/// Reads and writes go to the same object.
		/// </summary>
		public SQLAPI(string dataname)
			: this(dataname, dataname) {
		}

		/// <summary>
		/// Defaults to an int key column named "id" and no line-number column.
		/// </summary>
		public SQLAPI(string dataname, string viewname)
			: this(dataname, viewname, new DataColumn("id", typeof (int)), null) {
		}

		protected DBHandler _db = new DBHandler();
		protected string viewname;
		protected string dataname;
		protected Hashtable Columns = new Hashtable();
		private DataColumn _primaryKey;
		protected Dictionary<string, ManyToManyRelation> ManyToManyRelations = new Dictionary<string, ManyToManyRelation>();
		private BulkInserter _bulkInserter;

		/// <summary>
		/// Konstructor til datalag/repository til datalagets egne tabeller/views.
		/// </summary>
		/// <param name="dataname">dbotable eller stored procedure navnet hvis man ønsker at kunne inserte / updatere i både tabellen og selv viewet.</param>
		/// <param name="viewname">viewnavnet.</param>
		/// <param name="primaryKey"></param>
		/// <param name="lineNoFieldName"></param>
		public SQLAPI(string dataname, string viewname, DataColumn primaryKey, string lineNoFieldName) {
			this.dataname = dataname;
			this.viewname = viewname;
			PrimaryKey = primaryKey;
			LineNoFieldName = lineNoFieldName;			
			// Line numbers are 1-based unless this is changed.
			ZeroBasedLinoNo = false;
		}

		/// <summary>
		/// Keeps an existing bulk inserter on the same handler as this repository.
		/// </summary>
		public DBHandler db {
			get { return _db; }
			set {
				_db = value;
				if(_bulkInserter != null) _bulkInserter.db = value;
			}
		}

		/// <summary>
		/// Define al column specifications here.
		/// </summary>
		/// <param name="c"></param>
		public void AddColumnSpecification(ColumnSpecification c) {
			// A second specification for the same column replaces the first.
			Columns[c.ColumnName] = c;
		}


		public virtual void ExecuteNonQuery(string sql, params object[] parameters) {
			db.ExecuteNonQuery(sql, parameters);
		}


		public virtual object ExecuteScalar(string sql, params object[] parameters) {
			return db.ExecuteScalar(sql, parameters);
		}

		/// <summary>
		/// Liste over kolonner relatereret til vores "attributer" (som html->image osv)
		/// </summary>
		public class ColumnSpecification {
			public enum Attribute {
				None,
				HtmlToImage
			};

			public string ColumnName;
			public Attribute Attributes;

			public ColumnSpecification(string columnName, Attribute attributes) {
				ColumnName = columnName;
				Attributes = attributes;
			}
		}

		/// <summary>
		/// Gets an empty DataTable with the database schema
		/// </summary>
		/// <returns>DataTable with schema</returns>
		public virtual DataTable GetEmptyTable() {
			// WHERE 1=0 returns no rows, only the column schema.
			var sql = "SELECT * FROM [" + viewname + "] WHERE 1=0";
			DataSet ds = db.SqlQuery(sql);
			return ds.Tables[0];
		}

		public virtual DataRow GetEmptyRow() {
			var sql = "SELECT * FROM [" + viewname + "] WHERE 1=0";
			var cmd = db.BuildCommand(sql);
			DataSet ds = db.SqlQuery(cmd);
			DataTable tab = ds.Tables[0];
			DataRow row = tab.NewRow();
			tab.Rows.Add(row);

			// Many-to-many columns are added after the row so new rows already hold empty id
			// lists.
			foreach (KeyValuePair<string, ManyToManyRelation> r in ManyToManyRelations) {
				tab.Columns.Add(r.Key, typeof(List<int>));
				row[r.Key] = new List<int>();
			}

			return row;
		}

		public virtual DataTable GetEmptyDataNameTable() {
			// The condition is always false, so only the schema is read.
			var sql = "SELECT * FROM [" + dataname + "] WHERE 'Buh' = 'Bæh'";
			var cmd = db.BuildCommand(sql);
			DataSet ds = db.SqlQuery(sql);
			return ds.Tables[0];
		}

		public virtual DataRow GetEmptyDataNameRow() {
			var sql = "SELECT * FROM [" + dataname + "] WHERE 1=0";
			var cmd = db.BuildCommand(sql);
			DataSet ds = db.SqlQuery(cmd);
			// The new row is not added to its table.
			return ds.Tables[0].NewRow();
		}

		/// <summary>
		/// Gets the data row for the specified id
		/// </summary>
		/// <param name="id">id of the row</param>
		/// <returns>the row or throws if not found</returns>
		public virtual DataRow Get(int id) {
			return Get((object)id);
		}

		/// <summary>
		/// gets the row with the given id
		/// </summary>
		/// <param name="id">the row id</param>
		/// <param name="row">the row if found, or null if not found</param>
		/// <returns>true of found, false if not found</returns>
		public virtual bool TryGet(int id, out DataRow row) {
			return TryGet((object)id, out row);
		}

		/// <summary>
		/// Gets the data row for the specified id
		/// </summary>
		/// <param name="id">id of the row</param>
		/// <returns>the row or throws if not found</returns>
		public virtual DataRow Get(object id) {
			return Get(id, null);
		}

		/// <summary>
		/// gets the row with the given id
		/// </summary>
		/// <param name="id">the row id</param>
		/// <param name="row">the row if found, or null if not found</param>
		/// <returns>true of found, false if not found</returns>
		public virtual bool TryGet(object id, out DataRow row) {
			return TryGet(id, out row, null);
		}

		/// <summary>
		/// Gets the data row for the specified id. I want the nolock database hint
		/// </summary>
		/// <param name="id">id of the row</param>
		/// <returns>the row or throws if not found</returns>
		public virtual DataRow GetNoLock(object id)
		{
			return Get(id,null,true);
		}

		/// <summary>
		/// Gets the data row for the specified id.  I want the nolock database hint
		/// </summary>
		/// <param name="id">id of the row</param>
		/// <returns>the row or throws if not found</returns>
		public virtual DataRow GetNoLock(int id)
		{
			return Get((object)id, null, true);
		}

		public virtual object GetScalar(object id, string columnName) {
			// @param1 is the first positional parameter, filled from id.
			return GetScalarFromWhereClause(columnName, PrimaryKey.ColumnName + " = @param1", new[] { id });
		}

		/// <summary>
		/// Exactly one row must match. Zero throws MissingResourceException and more than one
		/// throws CriticalException. The first column is returned.
		/// </summary>
		public virtual object GetScalarFromWhereClause(string columnName, string keyWhereClause, params object[] parameters) {
			DataTable tab = GetColsSubset(columnName, keyWhereClause, null, parameters);
			if(tab.Rows.Count == 0) {
				throw new MissingResourceException(FileLocalizer.Default.Localize("Kan ikke finde data i '{0}' med de angivne parametre '{1}' -- {2}", viewname, keyWhereClause, parameters));
			}
			if(tab.Rows.Count > 1) throw new CriticalException(FileLocalizer.Default.Localize("Der var mere end een række data i '{0}' med de angivne parametre '{1}'", viewname, keyWhereClause));
			return tab.Rows[0][0];
		}

		/// <summary>
		/// Gets the data row for the specified id
		/// </summary>
		/// <param name="id">id of the row</param>
		/// <param name="columnNames">An IEnumerable of column names</param>
		/// <returns>the row or throws if not found</returns>
		public virtual DataRow Get(object id, IEnumerable columnNames) {
			return Get(id, columnNames, false);
		}

		/// <summary>
		/// Gets the data row for the specified id
		/// </summary>
		/// <param name="id">id of the row</param>
		/// <param name="columnNames">An IEnumerable of column names</param>
		/// <param name="nolock">nolock database hint</param>
		/// <returns>the row or throws if not found</returns>
		public virtual DataRow Get(object id, IEnumerable columnNames, bool nolock) {
			// A string is used as the column list as given; any other enumerable is joined with ",
			// ". Null selects every column.
			string cols = columnNames == null ? "*" : columnNames is string ? (string)columnNames : StringUtility.Utility.Join(", ", columnNames);

			string sql = "SELECT " + cols + " FROM [" + viewname + "]" + (nolock?" (NOLOCK)":"") + " WHERE " + PrimaryKey.ColumnName + " = @id";
			SqlCommand command = db.BuildCommand(sql);
			command.Parameters.AddWithValue("@id", id);

			DataSet ds = db.SqlQuery(command);

			// A missing row throws; TryGet catches only this exception type.
			if(ds.Tables[0].Rows.Count == 0)
				throw new MissingResourceException(FileLocalizer.Default.Localize("Kan ikke finde data for " + PrimaryKey.ColumnName + " '{0}' i '{1}'", id, viewname));

			AddManyToManyData(ds.Tables[0]);
			return ds.Tables[0].Rows[0];
		}

		/// <summary>
		/// gets the row with the given id
		/// </summary>
		/// <param name="id">the row id</param>
		/// <param name="row">the row if found, or null if not found</param>
		/// <param name="columnNames">columns to get</param>
		/// <returns>true of found, false if not found</returns>
		public virtual bool TryGet(object id, out DataRow row, IEnumerable columnNames) {
			// Only the not-found case becomes false. Other database errors still propagate.
			try {
				row = Get(id, columnNames);
			} catch(MissingResourceException) {
				row = null;
			}

			return row != null;
		}

		/// <summary>
		/// Get a table of rows from the specified ids
		/// </summary>
		/// <param name="ids"></param>
		/// <returns>DataTable with the specified data rows</returns>
		public virtual DataTable Get(IEnumerable<int> ids) {
			// No ids returns an empty table with the schema, but ids that all miss throw.
			if(ids.None()) return GetEmptyTable();

			// Ids are int, so they are inlined as literals rather than parameters. This filter
			// always uses the column "id".
			string cols = StringUtility.Utility.Join(", ", ids);
			string sql = string.Format("SELECT * FROM [" + viewname + "] WHERE id IN ({0})", cols);
			SqlCommand command = db.BuildCommand(sql);

			DataSet ds = db.SqlQuery(command);

			if(ds.Tables[0].Rows.Count == 0)
				throw new MissingResourceException(FileLocalizer.Default.Localize("Kan ikke finde data i '{0}'", viewname));

			AddManyToManyData(ds.Tables[0]);
			return ds.Tables[0];
		}

		/// <summary>
		/// Get a table row from a single restriction
		/// </summary>
		/// <param name="keyWhereClause">A complete "standalone" SQL-WHERE clause to do the restriction</param>
		/// <param name="parameters">parameters references in the keyWhereClause</param>
		/// <returns>the requested row, or throws if the requested data is not found</returns>
		public virtual DataRow GetRow(string keyWhereClause, params object[] parameters) {
			// Exactly one match is required. The loop below builds strings that are never used;
			// the message takes the raw parameter array.
			DataTable tab = GetSubset(keyWhereClause, null, parameters);
			if(tab.Rows.Count == 0) {
				int ctr = 1;

				foreach(var param in parameters) {
					string str = "(@param" + ctr.ToString() + " = ";
					str = str + param.ToString() + ",";
					str = str.Substring(0, str.Length - 1);
					str += ")";
					ctr++;
				}
				throw new MissingResourceException(FileLocalizer.Default.Localize("Kan ikke finde data i '{0}' med de angivne parametre '{1}' -- {2}", viewname, keyWhereClause, parameters));
			}
			if(tab.Rows.Count > 1) throw new CriticalException(FileLocalizer.Default.Localize("Der var mere end een række data i '{0}' med de angivne parametre '{1}'", viewname, keyWhereClause));
			return tab.Rows[0];
		}

		/// <summary>
		/// Try to get a table row from a single restriction
		/// </summary>
		/// <param name="keyWhereClause">A complete "standalone" SQL-WHERE clause to do the restriction</param>
		/// <param name="row">the row, if found or null, if not found</param>
		/// <param name="parameters">parameters references in the keyWhereClause</param>
		/// <returns>true if found, false if not found</returns>
		public virtual bool TryGetRow(string keyWhereClause, out DataRow row, params object[] parameters) {
			// Zero rows returns false, but more than one still throws.
			row = null;
			DataTable tab = GetSubset(keyWhereClause, null, parameters);
			if(tab.Rows.Count == 1) row = tab.Rows[0];
			else if(tab.Rows.Count > 1) throw new CriticalException(FileLocalizer.Default.Localize("Der var mere end een række data i '{0}' med de angivne parametre '{1}'", viewname, keyWhereClause));
			return row != null;
		}


		/// <summary>
		/// With checkIfActive, only rows where docActive is non-zero and GETDATE() falls inside the
		/// optional docActiveFrom/docActiveTo window are returned. A null bound is open.
		/// </summary>
		public DataRow Get(int id, bool checkIfActive) {
			var sql = "SELECT * FROM [" + viewname + "] WHERE id = @id";
			if(checkIfActive) {
				sql += " AND docActive != 0 \r\n                  AND (docActiveFrom IS NULL OR docActiveFrom <= GETDATE())\r\n                  AND (docActiveTo IS NULL OR GETDATE() <= docActiveTo)";
			}
			var cmd = db.BuildCommand(sql);
			cmd.Parameters.AddWithValue("@id", id);
			DataSet ds = db.SqlQuery(cmd);
			if(ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
				throw new MissingResourceException(FileLocalizer.Default.Localize("Kan ikke finde data for id '{0}' i '{1}'", id.ToString(), viewname));
			AddManyToManyData(ds.Tables[0]);
			return ds.Tables[0].Rows[0];
		}

		/// <summary>
		/// Returns the first row even when several match, unlike GetRow.
		/// </summary>
		public virtual DataRow GetAccessControl(string whereClause, int userId, bool isLoggedIn, string accessType, params object[] parameters) {
			DataTable tab = GetSubsetAccessControl(whereClause, null, userId, isLoggedIn, accessType, true, parameters);
			if(tab.Rows.Count == 0) throw new MissingResourceException(FileLocalizer.Default.Localize("Kan ikke finde data i '{0}'", viewname));
			return tab.Rows[0];
		}
		#region Get subsets (multiple rows)

		/// <summary>
		/// Get all rows in a table
		/// </summary>
		/// <returns>DataTable with all the rows</returns>
		public virtual DataTable GetAll() {
			return GetSubset(null, null);
		}

		public virtual DataTable GetAll(string orderBy) {
			return GetSubset(null, orderBy);
		}

		public DataTable GetAllPaged(int pageIndex, int pageSize) {
			return GetSubsetPaged(null, null, pageIndex, pageSize);
		}

		public virtual DataTable GetAllPaged(string orderBy, int pageIndex, int pageSize) {
			return GetSubsetPaged(null, orderBy, pageIndex, pageSize);
		}

		public virtual int GetAllCount() {
			return GetSubsetCount(null);
		}

		/// <summary>
		/// Get all rows in a table
		/// </summary>
		/// <returns>DataTable with all the rows</returns>
		public virtual DataTable GetAll(int userId, bool isLoggedIn, string accessType) {
			return GetSubsetAccessControl(null, null, userId, isLoggedIn, accessType, true);
		}

		/// <summary>
		/// userId and accessType go in only as positional where-clause parameters; the null where
		/// clause does not use them.
		/// </summary>
		public DataTable GetAllPaged(int pageIndex, int pageSize, int userId, string accessType) {
			return GetSubsetPaged(null, pageIndex, pageSize, new object[] { userId, accessType });
		}

		/// <summary>
		/// Get a the subset of rows designated by a list of ids
		/// </summary>
		/// <param name="ids">List of relevant ids</param>
		/// <param name="orderBy">sort order</param>
		/// <returns>DataTable with the specified rows</returns>
		public virtual DataTable GetSubsetByIds(List<int> ids, string orderBy) {
			// One parameter per id, named @param1..@paramN, in the form AddSQLParametersVar
			// expects for positional values. An empty list gives "IN ()", which is invalid SQL.
			List<SqlParameter> parameters = new List<SqlParameter>();
			foreach(int id in ids) {
				parameters.Add(new SqlParameter("@param" + (parameters.Count + 1).ToString(), id));
			}
			var whereClause = string.Format("{0} IN ({1})",
				PrimaryKey.ColumnName,
				String.Join(", ", parameters.Select(p => p.ParameterName).ToList())
				);
			return GetSubset(whereClause, orderBy, parameters.Select(p => p.Value).ToArray());
		}

		/// <summary>
		/// Get the designated subset of rows
		/// </summary>
		/// <param name="whereClause">An SQL-clause. Specify null to get all rows</param>
		/// <param name="orderBy">How to sort the rows</param>
		/// <param name="parameters">additional sql parameters</param>
		/// <returns>the selected rows</returns>
		public virtual DataTable GetSubset(string whereClause, string orderBy, params object[] parameters) {
			return GetColsSubset(null, whereClause, orderBy, parameters);
		}

		/// <summary>
		///  Get all the rows, but only the default columns specified for this viewname
		///  or - if null is given as a collection - all columns, like GetSubset(); 
		/// </summary>
		/// <param name="columnNames"></param>
		/// <param name="whereClause"></param>
		/// <param name="orderBy"></param>
		/// <param name="parameters"></param>
		/// <returns></returns>
		public virtual DataTable GetColsSubsetNoLock(IEnumerable columnNames, string whereClause, string orderBy,params object[] parameters)
		{
			return GetColsSubsetJoin(columnNames,whereClause,orderBy,null,true,parameters);
		}

		/// <summary>
		/// Get all the rows, but only the default columns specified for this viewname
		/// or - if null is given as a collection - all columns, like GetSubset(); 
		/// </summary>
		/// <param name="columnNames"></param>
		/// <param name="whereClause"></param>
		/// <param name="orderBy"></param>
		/// <param name="parameters"></param>
		/// <returns></returns>
		public virtual DataTable GetColsSubset(IEnumerable columnNames, string whereClause, string orderBy, params object[] parameters) {
			return GetColsSubsetJoin(columnNames, whereClause, orderBy, null, false, parameters);
		}

		public virtual DataTable GetSubsetJoin(string whereClause, string orderBy, string joinSql, params object[] parameters) {
			return GetColsSubsetJoin(null, whereClause, orderBy, joinSql, false, parameters);
		}

		public virtual DataTable GetColsSubsetJoin(IEnumerable columnNames, string whereClause, string orderBy, string joinSql, bool nolock, params object[] parameters) {

			// joinSql goes right after FROM, before WHERE, so the where clause can use joined
			// columns.
			string cols = columnNames == null ? "*" : columnNames is string ? (string)columnNames : StringUtility.Utility.Join(", ", columnNames);

			string sql = "SELECT " + cols + " \r\nFROM [" + viewname + "]" + (nolock ? " (NOLOCK)" : "");
			if(joinSql != null) sql = sql + " " + joinSql;
			if(whereClause != null) sql = sql + " \r\nWHERE " + whereClause;
			if(orderBy != null) sql = sql + " \r\nORDER BY " + orderBy;
			SqlCommand command = db.BuildCommand(sql);
			Utility.AddSQLParametersVar(command, parameters);

			DataSet ds = db.SqlQuery(command);
			// A query that returns no result set is treated as a database error, not as an empty
			// result.
			if(ds.Tables.Count == 0) throw new CriticalException(FileLocalizer.Default.Localize("Der opstod en databasefejl i GetSubset for {0}", viewname));

			AddManyToManyData(ds.Tables[0]);

			return ds.Tables[0];
		}

		/// <summary>
		/// Count the rows in the designated subset of rows
		/// </summary>
		/// <param name="whereClause">An SQL-clause. Specify null to get all rows</param>
		/// <param name="parameters">additional sql parameters</param>
		/// <returns>the number of rows that satisfy the clause</returns>
		public virtual int GetSubsetCount(string whereClause, params object[] parameters) {
			return GetSubsetCountJoin(whereClause, null, parameters);
		}

		public virtual int GetSubsetCountJoin(string whereClause, string joinSql, params object[] parameters) {
			var sql = "SELECT COUNT(*) FROM [" + viewname + "]";
			if(joinSql != null) sql = sql + " " + joinSql;
			if(whereClause != null) sql = sql + " WHERE " + whereClause;
			var cmd = db.BuildCommand(sql);
			Utility.AddSQLParametersVar(cmd, parameters);

			db.Open();
			// COUNT(*) returns int, so the cast holds.
			return (int)db.ExecuteScalar(cmd);
		}

		public virtual int GetFilterTextCount(string filterField, string filterText) {
			var sql = "SELECT COUNT(*) FROM [" + viewname + "]";
			// Prefix match: the filter text is followed by '%'. Wildcards inside the text stay
			// active.
			if(filterField != null && filterText != null) sql = sql + "\r\nWHERE " + filterField + " LIKE @filterText + '%' ";
			var cmd = db.BuildCommand(sql);
			if(filterField != null && filterText != null) cmd.Parameters.AddWithValue("@filterText", filterText);
			db.Open();
			return (int)db.ExecuteScalar(cmd);
		}

		public virtual int GetSubsetCountAccessControl(string whereClause, int userId, bool isLoggedIn, string accessType, bool checkIfActive, params object[] parameters) {
			return GetSubsetCountAccessControl(whereClause, userId, isLoggedIn, accessType, checkIfActive, "id", parameters);
		}

		/// <summary>
		/// accessIdField is inserted as raw SQL and is normally "id".
		/// </summary>
		public virtual int GetSubsetCountAccessControl(string whereClause, int userId, bool isLoggedIn, string accessType, bool checkIfActive, string accessIdField, params object[] parameters) {
			string sql = "SELECT COUNT(*) " +
				"\r\nFROM [" + viewname + "] " +
				"\r\nWHERE  HasAccess(" + accessIdField + ",@accessType)";
			if(checkIfActive) {
				sql += " \r\n      AND  docActive != 0 \r\n      AND (docActiveFrom IS NULL OR docActiveFrom <= GETDATE())\r\n      AND (docActiveTo IS NULL OR GETDATE() <= docActiveTo)";
			}
			if(whereClause != null) {
				sql = sql + " \r\n      AND (" + whereClause + ")";
			}

			// The macro command is what must resolve HasAccess(...) using @userId, @isLoggedIn,
			// @date and @accessType. Those four are added after the caller's parameters.
			SqlCommand command = db.BuildMacroCommand(sql);
			if(parameters != null) Utility.AddSQLParametersVar(command, parameters);
			command.Parameters.AddWithValue("@userId", userId);
			command.Parameters.AddWithValue("@isLoggedIn", isLoggedIn);
			command.Parameters.AddWithValue("@date", DateTime.Now);
			command.Parameters.AddWithValue("@accessType", accessType);
			db.Open();

			return (int)db.ExecuteScalar(command);
		}

		public virtual DataTable GetSubsetAccessControl(string whereClause, string orderBy, int userId, bool isLoggedIn, string accessType, bool checkIfActive, params object[] parameters) {
			return GetSubsetAccessControl2(whereClause, orderBy, userId, isLoggedIn, accessType, checkIfActive, "id", parameters);
		}

		public virtual DataTable GetSubsetAccessControl2(string whereClause, string orderBy, int userId, bool isLoggedIn, string accessType, bool checkIfActive, string accessIdField, params object[] parameters) {
			string sql = "SELECT * " +
				"\r\nFROM [" + viewname + "] " +
				"\r\nWHERE  HasAccess(" + accessIdField + ",@accessType)";
			if(checkIfActive) {
				sql += " \r\n      AND  docActive != 0 \r\n      AND (docActiveFrom IS NULL OR docActiveFrom <= GETDATE())\r\n      AND (docActiveTo IS NULL OR GETDATE() <= docActiveTo)";
			}
			if(whereClause != null) {
				sql = sql + " \r\n      AND (" + whereClause + ")";
			}
			if(orderBy != null) sql = sql + " \r\nORDER BY " + orderBy;
			SqlCommand command = db.BuildMacroCommand(sql);
			if(parameters != null) Utility.AddSQLParametersVar(command, parameters);
			command.Parameters.AddWithValue("@userId", userId);
			command.Parameters.AddWithValue("@isLoggedIn", isLoggedIn);
			command.Parameters.AddWithValue("@date", DateTime.Now);
			command.Parameters.AddWithValue("@accessType", accessType);

			DataSet ds = db.SqlQuery(command);
			if(ds.Tables.Count == 0) throw new CriticalException(FileLocalizer.Default.Localize("Der opstod en databasefejl i GetSubsetAccessControl for {0}", viewname));

			AddManyToManyData(ds.Tables[0]);

			return ds.Tables[0];
		}

		/// <summary>
		/// Get a paged subset of data
		/// </summary>
		/// <param name="whereClause">An SQL-clause. Specify null to get all rows</param>
		/// <param name="pageIndex"></param>
		/// <param name="pageSize"></param>
		/// <param name="parameters"></param>
		/// <returns></returns>
		public virtual DataTable GetSubsetPaged(string whereClause, int pageIndex, int pageSize, params object[] parameters) {
			return GetSubsetPaged(whereClause, null, pageIndex, pageSize, parameters);
		}

		/// <summary>
		/// Get a paged subset of data
		/// </summary>
		/// <param name="whereClause">An SQL-clause. Specify null to get all rows</param>
		/// <param name="orderBy">Order by field</param>
		/// <param name="pageIndex"></param>
		/// <param name="pageSize"></param>
		/// <param name="parameters"></param>
		/// <returns></returns>
		public virtual DataTable GetSubsetPaged(string whereClause, string orderBy, int pageIndex, int pageSize, params object[] parameters) {
			return GetSubsetPagedJoin(whereClause, orderBy, pageIndex, pageSize, null, parameters);
		}

		public virtual DataTable GetSubsetPagedJoin(string whereClause, string orderBy, int pageIndex, int pageSize, string joinSql, params object[] parameters) {
			// Paging takes the first rowEnd rows and the adapter drops the first rowStart.
			// Example: pageIndex 2, pageSize 10 gives TOP 30, of which rows 20 to 29 are kept.
			// Stable pages need an orderBy.
			int rowStart = pageIndex * pageSize;
			int rowEnd = pageIndex * pageSize + pageSize;

			string sql = "SELECT TOP " + rowEnd.ToString() + " * FROM [" + viewname + "]";
			if(joinSql != null) sql = sql + " " + joinSql;
			if(whereClause != null) sql = sql + " WHERE " + whereClause;
			if(orderBy != null) sql = sql + " ORDER BY " + orderBy;

			SqlCommand command = db.BuildCommand(sql);
			Utility.AddSQLParametersVar(command, parameters);

			DataSet ds = new DataSet();
			SqlDataAdapter sqlDA = new SqlDataAdapter(command);

			// Skipped rows still travel from the server, so deep pages cost more.
			sqlDA.Fill(ds, rowStart, pageSize, viewname);
			if(ds.Tables.Count == 0) throw new CriticalException(FileLocalizer.Default.Localize("Der opstod en databasefejl i GetSubsetPaged for {0}", viewname));

			AddManyToManyData(ds.Tables[0]);
			return ds.Tables[0];
		}

		public virtual DataTable GetFilterTextPaged(string orderBy, int pageIndex, int pageSize, string filterField, string filterText) {
			int rowStart = pageIndex * pageSize;
			int rowEnd = pageIndex * pageSize + pageSize;

			var sql = "SELECT TOP " + rowEnd.ToString() + " * FROM [" + viewname + "]";
			if(filterField != null && filterText != null) sql = sql + " WHERE " + filterField + " LIKE @filterText + '%' ";
			if(orderBy != null) sql = sql + " ORDER BY " + orderBy;

			var cmd = db.BuildCommand(sql);
			if(filterField != null && filterText != null) cmd.Parameters.AddWithValue("@filterText", filterText);

			var ds = new DataSet();
			var sqlDA = new SqlDataAdapter(cmd);

			sqlDA.Fill(ds, rowStart, pageSize, viewname);
			if(ds.Tables.Count == 0) throw new CriticalException(FileLocalizer.Default.Localize("Der opstod en databasefejl i GetFilterTextPaged for {0}", viewname));

			AddManyToManyData(ds.Tables[0]);
			return ds.Tables[0];
		}

		/// <summary>
		/// Get a paged subset of data w. access control
		/// </summary>
		/// <param name="whereClause">An SQL-clause. Specify null to get all rows</param>
		/// <param name="pageIndex"></param>
		/// <param name="pageSize"></param>
		/// <param name="userId">The user for access control</param>
		/// <param name="isLoggedIn">Is the user logged in</param>
		///<param name="accessType">the type of access</param>
		/// <param name="parameters">LINQ paramters</param>
		/// <returns></returns>
		public virtual DataTable GetSubsetPaged(string whereClause, int pageIndex, int pageSize, int userId, bool isLoggedIn, string accessType, params object[] parameters) {
			return GetSubsetPaged(whereClause, pageIndex, pageSize, null, userId, isLoggedIn, accessType, true, parameters);
		}

		/// <summary>
		/// Get a paged subset of data w. access control
		/// </summary>
		/// <param name="whereClause">An SQL-clause. Specify null to get all rows</param>
		/// <param name="pageIndex"></param>
		/// <param name="pageSize"></param>
		/// <param name="orderBy">Order by field</param>
		/// <param name="userId">The user for access control</param>
		/// <param name="isLoggedIn">Is the user logged in</param>
		///<param name="accessType">the type of access</param>
		/// <param name="checkIfActive"></param>
		/// <param name="parameters">LINQ paramters</param>
		/// <returns></returns>
		public virtual DataTable GetSubsetPaged(string whereClause, int pageIndex, int pageSize, string orderBy, int userId, bool isLoggedIn, string accessType, bool checkIfActive, params object[] parameters) {
			return GetSubsetPaged2(whereClause, pageIndex, pageSize, orderBy, userId, isLoggedIn, accessType, checkIfActive, "id", parameters);
		}

		/// <summary>
		/// Get a paged subset of data w. access control
		/// </summary>
		/// <param name="whereClause">An SQL-clause. Specify null to get all rows</param>
		/// <param name="pageIndex"></param>
		/// <param name="pageSize"></param>
		/// <param name="orderBy">Order by field</param>
		/// <param name="userId">The user for access control</param>
		/// <param name="isLoggedIn">Is the user logged in</param>
		///<param name="accessType">the type of access</param>
		/// <param name="checkIfActive"></param>
		/// <param name="accessIdField"></param>
		/// <param name="parameters">LINQ paramters</param>
		/// <returns></returns>
		public virtual DataTable GetSubsetPaged2(string whereClause, int pageIndex, int pageSize, string orderBy, int userId, bool isLoggedIn, string accessType, bool checkIfActive, string accessIdField, params object[] parameters) {
			// There is no TOP here; every matching row is read and the adapter keeps only one
			// page.
			int rowStart = pageIndex * pageSize;

			string sql = "SELECT * FROM [" + viewname + "] " +
				"\r\n                              WHERE 1=1";
			if(checkIfActive) sql += " AND docActive != 0 \r\n                  AND (docActiveFrom IS NULL OR docActiveFrom <= GETDATE())\r\n                  AND (docActiveTo IS NULL OR GETDATE() <= docActiveTo)";
			// A null accessType turns off the HasAccess filter and the @accessType parameter
			// together.
			if(accessType != null) sql = sql + " AND HasAccess(" + accessIdField + ", @accessType)";
			if(whereClause != null) sql = sql + " AND (" + whereClause + ")";
			if(orderBy != null) sql = sql + " ORDER BY " + orderBy;

			SqlCommand command = db.BuildMacroCommand(sql);
			Utility.AddSQLParametersVar(command, parameters);
			command.Parameters.AddWithValue("@userId", userId);
			command.Parameters.AddWithValue("@isLoggedIn", isLoggedIn);
			command.Parameters.AddWithValue("@date", DateTime.Now);
			if(accessType != null) command.Parameters.AddWithValue("@accessType", accessType);

			// When the command carries an ORDER BY, the adapter keeps rows rowStart to
			// rowStart+pageSize-1 of the sorted result.
			DataSet ds = new DataSet();
			SqlDataAdapter sqlDA = new SqlDataAdapter(command);

			sqlDA.Fill(ds, rowStart, pageSize, viewname);
			if(ds.Tables.Count == 0)
				throw new CriticalException(FileLocalizer.Default.Localize("Der opstod en databasefejl i GetSubsetPaged(access control) for {0}", viewname));

			AddManyToManyData(ds.Tables[0]);
			return ds.Tables[0];
		}

		#endregion

		#region Store (Insert, Update, Delete)

		/// <summary>
		/// Inserts a new DB row and returns its new identity
		/// </summary>
		/// <param name="data">data row as key-value pairs (ie. fields and values</param>
		/// <returns>the identity of the new row</returns>
		public virtual int Insert(Hashtable data) {
			return Insert(data, null);
		}

		/// <summary>
		/// Inserts a new DB row and returns its new identity
		/// </summary>
		/// <param name="data">data row as key-value pairs (ie. fields and values</param>
		///<param name="types">Special handling in the kind "the value is a list, but it should be translated to a HTML formatted bullet list".
		///Fx. Hashtable t = new Hashtable(); t["products"] = SQLTypes.HTMLUnorderdList;</param>
		/// <returns>the identity of the new row</returns>
		public virtual int Insert(Hashtable data, Hashtable types) {
			// Links are pulled out first, because the insert can only write them after the new
			// identity is known.
			var m2mData = ExtractManyToManyData(data);
			var id = InsertIdentityReturn(data, types);
			if(id == null || id == DBNull.Value) throw new CriticalException("Insert did not return identity value for new row");
			// SCOPE_IDENTITY() returns a numeric value that ADO.NET reads as decimal, so the
			// result is narrowed to int. The int branch covers overrides that already return an
			// int.
			int res = (id is int) ? (int)id : (int)(decimal)id;
			UpdateManyToMany(res, m2mData);

			return res;
		}

		/// <summary>
		/// Inserts the data in a new DB row 
		/// </summary>
		/// <param name="data"></param>
		public virtual void InsertNoIdentityReturn(Hashtable data) {
			InsertNoIdentityReturn(data, null);
		}

		/// <summary>
		/// Inserts the data in a new DB row 
		/// </summary>
		/// <param name="values"></param>
		///<param name="types">Special handling in the kind "the value is a list, but it should be translated to a HTML formatted bullet list".
		///Fx. Hashtable t = new Hashtable(); t["products"] = SQLTypes.HTMLUnorderdList;</param>

		public virtual void InsertNoIdentityReturn(Hashtable values, Hashtable types) {
			PreProcessValuesForStore(values);
			values = StripNullValues(values);
			string sql = Utility.CreateInsertSQL(dataname, values);
			SqlCommand command = db.BuildCommand(sql);
			Utility.AddSQLParameters(command, values, types);
			db.Open();
			command.ExecuteNonQuery();
		}

		public virtual object InsertIdentityReturn(Hashtable values, Hashtable types) {
			PreProcessValuesForStore(values);
			values = StripNullValues(values);
			// SCOPE_IDENTITY() is read in the same batch, so it returns this statement's identity
			// rather than one created by a trigger.
			string sql = Utility.CreateInsertSQL(dataname, values) + "; SELECT SCOPE_IDENTITY()";
			SqlCommand command = db.BuildCommand(sql);
			Utility.AddSQLParameters(command, values, types);
			db.Open();
			return db.ExecuteScalar(command);
		}

		public virtual void InsertNoIdentityReturn2(DataRow row, string tableName, Hashtable mapping) {
			string sql = Utility.CreateInsertSQL2(tableName, row, mapping);
			SqlCommand command = db.BuildCommand(sql);
			Utility.AddSQLParameters2(command, row, mapping);
			db.Open();
			command.ExecuteNonQuery();
		}

		public virtual void InsertNoIdentityReturn(DataRow row) {
			PreProcessValuesForStore(row);
			string sql = Utility.CreateInsertSQL(dataname, row);
			SqlCommand command = db.BuildCommand(sql);
			Utility.AddSQLParameters(command, row);
			db.Open();
			command.ExecuteNonQuery();
		}

		public virtual void Insert(DataTable data) {
			foreach(DataRow row in data.Rows) {
				InsertNoIdentityReturn(row);
			}
		}


		/// <summary>
		/// Update a row
		/// </summary>
		/// <param name="id">Identity of the row</param>
		/// <param name="values">new fields and values</param>
		public virtual void Update(int id, Hashtable values) {
			UpdateByObjId(id, values, null);
		}

		public virtual void Update(string id, Hashtable values) {
			UpdateByObjId(id, values, null);
		}

		public virtual void Update(int id, Hashtable values, Hashtable types) {
			UpdateByObjId(id, values, types);
		}

		public virtual void UpdateByObjId(object id, Hashtable values, Hashtable types)
		{
			PreProcessValuesForStore(values);
			// Links are written only for int ids. For string keys, relation entries stay in values
			// and reach the UPDATE SQL.
			if(id is int) UpdateManyToMany((int)id, values);
			string sql = Utility.CreateUpdateSQL(dataname, values);
			sql = sql + " \r\nWHERE " + PrimaryKey.ColumnName + " = @id";

			SqlCommand command = db.BuildCommand(sql);
			Utility.AddSQLParameters(command, values, types);
			command.Parameters.AddWithValue("@id", id);
			db.Open();
			command.ExecuteNonQuery();
		}

		/// <summary>
		/// Modify a row
		/// </summary>
		/// <param name="keyWhereClause">Restricts the row(s) to update</param>
		/// <param name="values">new fields and values</param>
		/// <param name="types">Special handling in the kind "the value is a list, but it should be translated to a HTML formatted bullet list".
		/// Fx. Hashtable t = new Hashtable(); t["products"] = SQLTypes.HTMLUnorderdList;</param>
		/// <param name="parameters">parameters for the keyWhereClause</param>
		public virtual void Update(string keyWhereClause, Hashtable values, Hashtable types, params object[] parameters) {
			PreProcessValuesForStore(values);
			var sql = Utility.CreateUpdateSQL(dataname, values);
			if(keyWhereClause != null) sql = sql + " WHERE " + keyWhereClause;
			var cmd = db.BuildCommand(sql);
			Utility.AddSQLParameters(cmd, values, types);
			Utility.AddSQLParametersVar(cmd, parameters);

			db.Open();
			cmd.ExecuteNonQuery();
		}


		public virtual void Delete(int id) {
			Delete((object)id);
		}

		public virtual void Delete(object id) {
			// Link rows are removed before the main row. Only int ids do this, and the delete
			// always matches on a column named "id".
			if(id is int) DeleteManyToMany((int)id);

			var sql = "DELETE FROM [" + dataname + "] WHERE id = @id";
			SqlCommand command = db.BuildCommand(sql);
			command.Parameters.AddWithValue("@id", id);
			db.Open();
			command.ExecuteNonQuery();
		}

		/// <summary>
		/// Delete a row
		/// </summary>
		/// <param name="keyWhereClause">Restricts the row(s) to delete</param>
		/// <param name="parameters">parameters for the keyWhereClause</param>
		public virtual void Delete(string keyWhereClause, params object[] parameters) {
			string sql = "DELETE FROM [" + dataname + "] ";
			sql = sql + " WHERE " + keyWhereClause;
			SqlCommand command = db.BuildCommand(sql);

			Utility.AddSQLParametersVar(command, parameters);
			db.Open();
			command.ExecuteNonQuery();
		}

		public virtual void Truncate(string table) {
			SqlCommand command = db.NewCommand();
			string sql = "TRUNCATE TABLE " + table;
			command.CommandText = sql;
			db.Open();
			int rows = db.ExecuteNonQuery(command);
		}
		#endregion

		#region Search

		public interface IFreeTextSearchInput {
			string Field { get; }
			string Query { get; }
		}

		/// <summary>
		/// Exception signalling that the row cannot be deleted
		/// </summary>
		[Serializable]
		public class CannotDeleteException : Exception {
			public CannotDeleteException(string msg) : base(msg) {
			}

			protected CannotDeleteException(SerializationInfo info, StreamingContext context) : base(info, context) {
			}
		}

		protected virtual string SearchBuildSQL(Hashtable restrictions, bool doCount, int rowEnd, object orderBy) {
			string where = Utility.CreateSearchWhereClause(restrictions);

			string sql;
			// rowEnd sets how many rows the server returns; Search then skips to the page start.
			if(doCount) sql = "SELECT COUNT(*)"; else sql = "SELECT TOP " + rowEnd.ToString() + "*";
			sql = sql + " FROM [" + viewname + "]";
			// An empty where string means no restrictions, so every row is counted or returned.
			if(where != "") sql = sql + " WHERE " + where;
			// orderBy is only used when it is a non-empty string; other objects are ignored.
			if(!doCount && (orderBy is string && (string)orderBy != "")) sql = sql + " ORDER BY " + orderBy;

			return sql;
		}

		/// <summary>
		/// Search the view by these restrictions
		/// </summary>
		/// <param name="restrictions">/// Hashtable with key-value pairs. The key is the name of the field;
		/// the value is the value to search on. See Utility.CreateSearchWhereClause 
		/// for explanation of how the Hashtable is parsed</param>
		/// <param name="orderBy">String specifying field(s) and ordering for the query. Same syntax as in the ORDER BY part of SELECT commands</param>
		/// <param name="pageIndex"></param>
		/// <param name="pageSize"></param>
		/// <returns>Paged set of data.</returns>
		public virtual DataTable Search(Hashtable restrictions, object orderBy, int pageIndex, int pageSize) {
			int rowStart = pageIndex * pageSize;
			int rowEnd = pageIndex * pageSize + pageSize;

			var sql = SearchBuildSQL(restrictions, false, rowEnd, orderBy);

			SqlCommand command = db.BuildCommand(sql);
			Utility.AddSearchSQLParameters(command, restrictions);
			// Allows up to 300 seconds, for slow full-text searches.
			command.CommandTimeout = 300;

			var ds = new DataSet();
			SqlDataAdapter sqlDA = new SqlDataAdapter(command);

			try {
				// Unlike GetSubsetPaged, the result table is always named "data".
				sqlDA.Fill(ds, rowStart, pageSize, "data");
				if(ds.Tables.Count == 0)
					throw new CriticalException(FileLocalizer.Default.Localize("Kan ikke læse fra {0} tabellen", viewname));
				return ds.Tables[0];
			} catch(SqlException e) {
				// Full-text errors about ignored words or a bad search condition give null instead
				// of an exception. Callers must handle a null table.
				if(e.Message.IndexOf("ignored words") > 0 || e.Message.IndexOf("search condition") > 0) {
					return null;
				} else {
					throw;
				}
			}
		}

		/// <summary>
		/// Get the number of rows in a search
		/// </summary>
		/// <param name="restrictions">Hashtable with key-value pairs. The key is the name of the field;
		/// the value is the value to search on. See Utility.CreateSearchWhereClause 
		/// for explanation of how the Hashtable is parsed</param>
		/// <returns></returns>
		public virtual int SearchCount(Hashtable restrictions) {
			var sql = SearchBuildSQL(restrictions, true, 0, null);

			SqlCommand command = db.BuildCommand(sql);
			Utility.AddSearchSQLParameters(command, restrictions);
			db.Open();
			return (int)db.ExecuteScalar(command);
		}
		#endregion

		#region SQL command execution
		public DataTable ExecuteCommand(SqlCommand cmd, int rowStart, int pageSize) {
			return ExecuteCommand(cmd, rowStart, pageSize, viewname);
		}

		public DataTable ExecuteCommand(SqlCommand cmd, int rowStart, int pageSize, string viewName) {
			var ds = new DataSet();
			var sqlDA = new SqlDataAdapter(cmd);
			sqlDA.Fill(ds, rowStart, pageSize, viewName);

			return ds.Tables[0];
		}
		#endregion 

		/// <summary>
		/// Leaves out null values and DateTime values with zero ticks (DateTime.MinValue), so those
		/// columns fall back to their database defaults.
		/// </summary>
		protected Hashtable StripNullValues(Hashtable data) {
			var res = new Hashtable();
			foreach(DictionaryEntry de in data) {
				// DBNull.Value is not null, so it is kept and written as NULL.
				if(de.Value != null && (!(de.Value is DateTime) || ((DateTime)de.Value).Ticks != 0)) res.Add(de.Key, de.Value);
			}
			return res;
		}

		#region LineItem Specific Methods
		public virtual void DragRows(int rowIndex1, int rowIndex2, string restriction, params object[] parameters) {
			DragRows(ZeroBasedLinoNo, rowIndex1, rowIndex2, restriction, parameters);
		}


		public virtual void DragRows(bool zeroBased, int rowIndex1, int rowIndex2, string restriction, params object[] parameters) {
			// Moves the row at @lineStart to @lineEnd and shifts the rows in between by one step
			// toward the gap. Both ids start at -1, so nothing changes unless both line numbers
			// exist inside the restriction and name different rows. {0} is the SQL type of the
			// primary key, so @id1 and @id2 can hold int or varchar keys.
			string sql = @" DECLARE @id1 {0}; SET @id1 = -1; 
                     DECLARE @id2 {0}; SET @id2 = -1;

                     -- Fetch ID for lineStart
                     SELECT @id1 = id
                     FROM [{1}]
                     WHERE     {2}
                           AND {3} = @lineStart

                     -- Fetch ID for lineEnd
                     SELECT @id2 = id
                     FROM [{1}]
                     WHERE     {2}
                           AND {3} = @lineEnd

                     IF @id1 != -1 AND @id2 != -1 AND @id1 != @id2
                     BEGIN 

                     -- Move the choosen row upwards
                     IF (@lineStart > @lineEnd)
                     BEGIN
                      -- Move rows down with priority between lineStart end lineEnd
                      UPDATE [{1}]
                      SET {3} = {3}+1
                      WHERE     {2}
                            AND {3} < @lineStart  AND {3} >= @lineEnd

                      -- Move the choosen row the final place (lineEnd)
                      UPDATE [{1}]
                      SET {3} = @lineEnd
                      WHERE     {2}
                            AND id = @id1

                     END
                     ELSE
                      BEGIN
                     -- Move the choosen row downwards (start < end!!!)
                      
                      -- Move rows up with priority between lineStart end lineEnd
                      UPDATE [{1}]
                      SET {3} = {3}-1
                      WHERE     {2}
                      AND @lineEnd >= {3} AND {3} > @lineStart 


                      -- Move the choosen row the final place (lineEnd)
                      UPDATE [{1}]
                      SET {3} = @lineEnd
                      WHERE     {2}
                            AND id = @id1
					  END
                     END";
			if(restriction == null) restriction = "1=1";
			// LineNoFieldName must be set, otherwise the line-number column in the SQL is empty.
			// The restriction is pasted in as raw SQL, and its parameters come from the params
			// array.
			sql = string.Format(sql, DataColumnToSqlType(PrimaryKey), dataname, restriction, LineNoFieldName);

			SqlCommand command = db.BuildCommand(sql);
			Utility.AddSQLParametersVar(command, parameters);
			int i1, i2;
			// The two indexes are crossed on purpose: rowIndex1 becomes @lineStart (the row being
			// moved) and rowIndex2 becomes @lineEnd (its target position).
			i1 = rowIndex2;
			i2 = rowIndex1;
			// Converts a 0-based UI index to the stored line number. When numbering is 1-based,
			// index 0 becomes line 1.
			command.Parameters.AddWithValue("@lineStart", i2 + (zeroBased ? 0 : 1));
			command.Parameters.AddWithValue("@lineEnd", i1 + (zeroBased ? 0 : 1));
			db.Open();
			command.ExecuteNonQuery();
		}

		/// <summary>
		/// Swaps the position of the lines/rows with the two given Id's.
		/// </summary>
		/// <param name="rowId1"></param>
		/// <param name="rowId2"></param>
		public virtual void SwapRows(int rowId1, int rowId2) {
			SwapRows((object)rowId1, (object)rowId2);
		}


		/// <summary>
		/// Swaps the position of the lines/rows with the two given Id's.
		/// </summary>
		/// <param name="rowId1"></param>
		/// <param name="rowId2"></param>
		public virtual void SwapRows(object rowId1, object rowId2) {
			// Reads both line numbers before either update, so each row receives the other's old
			// value. Matches on the PrimaryKey column name and updates dataname, not the view.
			var sql = @"DECLARE @row1pos AS int
                     DECLARE @row2pos AS int
 
                     SET @row1pos = (SELECT {1} FROM [{0}] WHERE {2} = @rowId1)
                     SET @row2pos = (SELECT {1} FROM [{0}] WHERE {2} = @rowId2)

                     UPDATE [{0}]
                        SET {1} = @row2pos
                     WHERE {2} = @rowId1
  
                     UPDATE [{0}]
                        SET {1} = @row1pos
                     WHERE {2} = @rowId2";
			// PrimaryKey is a DataColumn; string.Format uses its ToString(), which for a
			// DataColumn returns the column name (or its Expression if one is set).
			sql = string.Format(sql, dataname, LineNoFieldName, PrimaryKey);

			SqlCommand command = db.BuildCommand(sql);
			command.Parameters.AddWithValue("@rowId1", rowId1);
			command.Parameters.AddWithValue("@rowId2", rowId2);

			db.Open();
			command.ExecuteNonQuery();
		}

		/// <summary>
		/// Inserts a new line at the given position, if available. Else it will be placed sidste.
		/// </summary>
		/// <param name="rowIndex"></param>
		/// <param name="data"></param>
		/// <param name="restriction"></param>
		/// <param name="parameters"></param>
		/// <returns></returns>
		public int InsertAt(int rowIndex, Hashtable data, string restriction, params object[] parameters) {
			// Shifts existing lines first so the new row's line number is free when it is
			// inserted.
			RepositionItemsDown(rowIndex, restriction, parameters);

			// The stored line number is always rowIndex+1, whatever ZeroBasedLinoNo says.
			data[LineNoFieldName] = rowIndex + 1;
			return Insert(data);
		}


		/// <summary>
		/// Moves rows down, if there is a empty row in the middle of the list
		/// </summary>
		/// <param name="newPosition">the row index</param>
		public void RepositionItemsDown(int newPosition, string restriction, object[] parameters) {
			// Every line at or after the insert position moves down one. Example: inserting at
			// index 2 shifts line 3 and later to 4 and later.
			string sql = @"UPDATE [{0}]
                       SET {1} = {1}+1
                     WHERE     {2}
                           AND {1} >= @lineNo";
			if(restriction == null) restriction = "1=1";
			sql = string.Format(sql, dataname, LineNoFieldName, restriction);
			SqlCommand command = db.BuildCommand(sql);
			Utility.AddSQLParametersVar(command, parameters);
			command.Parameters.AddWithValue("@lineNo", newPosition + 1);
			db.Open();
			command.ExecuteNonQuery();
		}

		/// <summary>
		/// Get the next available position 
		/// </summary>
		/// <returns></returns>
		public virtual int GetNextLineNo(string restriction, params object[] parameters) {
			return GetNextLineNo(ZeroBasedLinoNo, restriction, parameters);
		}

		/// <summary>
		/// Get the next available position 
		/// </summary>
		/// <returns></returns>
		public virtual int GetNextLineNo(bool zeroBased, string restriction, params object[] parameters) {
			// Returns MAX+1, or {2}+1 when no rows match. For an empty list that is 0 with
			// zero-based numbering and 1 otherwise.
			string sql = @"SELECT ISNULL(MAX({0}),{2}) +1
                     FROM [{1}]";
			sql = string.Format(sql, LineNoFieldName, dataname, zeroBased ? "-1" : "0");
			if(restriction != null) sql = sql + " WHERE " + restriction;
			SqlCommand command = db.BuildCommand(sql);
			Utility.AddSQLParametersVar(command, parameters);
			db.Open();
			return (int)db.ExecuteScalar(command);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="rowIndex"></param>
		/// <param name="restriction"></param>
		/// <param name="parameters"></param>
		public virtual void DeleteAt(int rowIndex, string restriction, params object[] parameters) {
			// The restriction is inserted unguarded here, so a null restriction leaves an empty
			// condition and the SQL is invalid. The first matching id is taken.
			string sql = @"SELECT id FROM [{0}]
                      WHERE {1} AND {2} = @lineNo";
			sql = string.Format(sql, dataname, restriction, LineNoFieldName);

			// hent id
			SqlCommand command = db.BuildCommand(sql);
			Utility.AddSQLParametersVar(command, parameters);
			if(ZeroBasedLinoNo) command.Parameters.AddWithValue("@lineNo", rowIndex);
			else command.Parameters.AddWithValue("@lineNo", rowIndex + 1);

			db.Open();
			object id = db.ExecuteScalar(command);
			// When no row has that line number, id is null and Delete runs with a null @id, so no
			// row matches. The later lines are renumbered anyway.
			Delete(id);
			RepositionItemsUp(rowIndex, restriction, parameters);
		}

		/// <summary>
		/// Moves items up after removing an item in a list
		/// </summary>
		/// <param name="removedRowIndex">Index of the item at which the gap is</param>
		public virtual void RepositionItemsUp(int removedRowIndex, string restriction, params object[] parameters) {
			// Closes the gap left by a removed line: every line after it moves up one.
			string sql = @"UPDATE [{0}]
                         SET {1} = {1}-1
                       WHERE     {2}
                             AND {1} > @lineNo";
			if(restriction == null) restriction = "1=1";
			sql = string.Format(sql, dataname, LineNoFieldName, restriction);
			SqlCommand command = db.BuildCommand(sql);
			Utility.AddSQLParametersVar(command, parameters);
			if(ZeroBasedLinoNo) command.Parameters.AddWithValue("@lineNo", removedRowIndex);
			else command.Parameters.AddWithValue("@lineNo", removedRowIndex + 1);

			db.Open();
			command.ExecuteNonQuery();
		}
		#endregion

		#region Data Column and type conversion helpers
		/// <summary>
		/// Only int and string keys are supported; a string maps to VARCHAR of its MaxLength.
		/// </summary>
		public string DataColumnToSqlType(DataColumn c) {
			if(c.DataType == typeof(int)) return "INT";
			if(c.DataType == typeof(string)) return "VARCHAR(" + c.MaxLength.ToString() + ")";
			throw new CriticalException(FileLocalizer.Default.Localize("Kan ikke konvertere DataColumn {0} til SQL", c.ColumnName));
		}

		/// <summary>
		/// For each column marked HtmlToImage that holds a string, the string is wrapped in an
		/// html/body shell and stored as UTF-8 bytes in "&lt;column&gt;Image". The table being
		/// written must have that column.
		/// </summary>
		protected void PreProcessValuesForStore(Hashtable values) {
			foreach(DictionaryEntry de in Columns) {
				ColumnSpecification s = (ColumnSpecification)de.Value;
				// Attribute is not a [Flags] enum; with the two values defined, this test amounts
				// to an equality check.
				if((s.Attributes & ColumnSpecification.Attribute.HtmlToImage) != 0) {
					if(values[s.ColumnName] is string) {
						var imageName = s.ColumnName + "Image";
						values[imageName] = Encoding.UTF8.GetBytes("<html><body>" + (string)values[s.ColumnName] + "</body></html>");
					}
				}
			}
		}

		protected void PreProcessValuesForStore(DataRow values) {
			foreach(DictionaryEntry de in Columns) {
				ColumnSpecification s = (ColumnSpecification)de.Value;
				if((s.Attributes & ColumnSpecification.Attribute.HtmlToImage) != 0) {
					if(values[s.ColumnName] is string) {
						var imageName = s.ColumnName + "Image";
						values[imageName] = Encoding.UTF8.GetBytes("<html><body>" + (string)values[s.ColumnName] + "</body></html>");
					}
				}
			}
		}
		#endregion

		#region Transactions
		public void ExecuteInTransaction(DBHandler.TransactionExecuter e) {
			db.ExecuteInTransaction(e, null, null);
		}

		/// <summary>
		/// With rollbackOnSuccess true, the work runs and is then rolled back, which suits dry
		/// runs.
		/// </summary>
		public void ExecuteInTransaction(DBHandler.TransactionExecuter e, bool rollbackOnSuccess) {
			db.ExecuteInTransaction(e, rollbackOnSuccess, null, null);
		}
		#endregion

		#region Attribute stuff

		public virtual DataTable GetColumnNames() {
			var cmd = db.NewCommand();
			var sql = @"SELECT COLUMN_NAME 
                     FROM INFORMATION_SCHEMA.COLUMNS 
                     WHERE TABLE_NAME = @viewName 
                     ORDER BY ORDINAL_POSITION";
			// Uses viewname, so the result lists the view's columns, not those of dataname.
			cmd.Parameters.AddWithValue("@viewName", viewname);
			cmd.CommandText = sql;
			db.Open();
			DataSet tmpDs = db.SqlQuery(cmd);

			return tmpDs.Tables[0];
		}

		#endregion

		#region Many to many relations
		/// <summary>
		/// Call this method to specify many to many reltions. The method assumes that these is a column called id in the viewname table or view.
		/// </summary>
		/// <param name="field"></param>
		/// <param name="otherTable"></param>
		public virtual void AddHasManyToManyRelation(string field, string otherTable) {
			ManyToManyRelations.Add(field, new ManyToManyRelation(dataname, otherTable));
		}

		/// <summary>
		/// Call this method to specify many to many reltions.
		/// </summary>
		/// <param name="field"></param>
		/// <param name="otherTable"></param>
		/// <param name="otherIdField"></param>
		public virtual void AddHasManyToManyRelation(string field, string otherTable, string otherIdField) {
			var r = new ManyToManyRelation(dataname, otherTable);
			r.theirField = otherIdField;
			ManyToManyRelations.Add(field, r);
		}

		protected virtual void AddManyToManyData(DataTable t) {
			if(!t.Columns.Contains("id")) return;
			foreach(var pair in ManyToManyRelations) {
				// Adds a List<int> column per relation. The DataTable holds these in memory only;
				// the database does not store them.
				t.Columns.Add(pair.Key, typeof(List<int>));
				foreach(DataRow row in t.Rows) {
					// Each row costs one extra query per relation. The table must have an int
					// column named "id".
					row[pair.Key] = GetManyToManyIds((int)row["id"], pair.Value);
				}
			}
		}

		protected virtual List<int> GetManyToManyIds(int id, ManyToManyRelation r) {
			var sql = "SELECT " + r.theirField + " FROM " + r.relationTable + " WHERE " + r.myField + " = @id";
			var cmd = db.BuildCommand(sql);
			cmd.Parameters.AddWithValue("@id", id);
			DataSet tab = db.SqlQuery(cmd);
			var newList = new List<int>();
			foreach(DataRow row in tab.Tables[0].Rows) newList.Add((int)row[r.theirField]);
			return newList;
		}

		/// <summary>
		/// Takes List&lt;int&gt; values out of data so the insert SQL never sees relation fields.
		/// Returns null when no relations are defined, and UpdateManyToMany then does nothing.
		/// </summary>
		protected virtual Hashtable ExtractManyToManyData(Hashtable data) {
			if(ManyToManyRelations.Count == 0) return null;
			var res = new Hashtable();
			foreach(var pair in ManyToManyRelations) {
				if(data[pair.Key] is List<int>) {
					res[pair.Key] = data[pair.Key];
					data.Remove(pair.Key);
				}
			}
			return res;
		}

		/// <summary>
		/// Existing links are replaced, not merged. Each relation named in data has all its links
		/// deleted first and then one row inserted per id, with duplicate ids inserted twice.
		/// Relation keys are removed from data afterwards, so the UPDATE that follows leaves them
		/// out.
		/// </summary>
		protected virtual void UpdateManyToMany(int myId, Hashtable data) {
			if(data == null) return;
			DeleteManyToMany(myId, data);
			foreach(var pair in ManyToManyRelations) {
				if(data[pair.Key] is List<int>) {
					var cmd = db.BuildCommand(@"
INSERT INTO " + pair.Value.relationTable + @"
(" + pair.Value.myField + @"," + pair.Value.theirField + @")
VALUES (@myId, @theirId)");
					cmd.Parameters.AddWithValue("@myId", myId);
					// A single prepared command is reused, and only @theirId changes on each pass.
					cmd.Parameters.Add("@theirId", SqlDbType.Int);
					foreach(int theirId in (List<int>)data[pair.Key]) {
						cmd.Parameters["@theirId"].Value = theirId;
						cmd.ExecuteNonQuery();
					}
					data.Remove(pair.Key);
				}
			}
		}

		protected virtual void DeleteManyToMany(int myId) {
			foreach(var pair in ManyToManyRelations) {
				db.ExecuteNonQuery("DELETE FROM " + pair.Value.relationTable + " WHERE " + pair.Value.myField + " = @param1", myId);
			}
		}

		/// <summary>
		/// Deletes only the relations whose key is present in data. Other links are kept.
		/// </summary>
		protected virtual void DeleteManyToMany(int myId, Hashtable data) {
			foreach(var pair in ManyToManyRelations) {
				if(data.ContainsKey(pair.Key))
					db.ExecuteNonQuery("DELETE FROM " + pair.Value.relationTable + " WHERE " + pair.Value.myField + " = @param1", myId);
			}
		}

		protected class ManyToManyRelation {
			public string table1;
			public string table2;
			public string relationTable;
			public string myField;
			public string theirField;

			public ManyToManyRelation(string myTable, string theirTable) {
				// The two tables are sorted by ordinal comparison, so both sides name the same
				// link table. Example: "Product" and "Category" give the table name
				// "CategoryProduct".
				table1 = myTable.CompareTo(theirTable) < 0 ? myTable : theirTable;
				table2 = myTable.CompareTo(theirTable) < 0 ? theirTable : myTable;

				// This name can be 128 chars maximum
				relationTable = table1.ToUpperFirst() + table2.ToUpperFirst();
				myField = myTable.ToLowerFirst() + "Id";
				theirField = theirTable.ToLowerFirst() + "Id";
			}
		}
		#endregion

		#region Get DataName Row

		public DataRow GetDataNameRow(int id) {
			return GetDataNameRow((object)id);
		}

		public DataRow GetDataNameRow(object id) {
			string sql = "SELECT * FROM [" + dataname + "] WHERE id = @id";
			SqlCommand command = db.BuildCommand(sql);
			command.Parameters.AddWithValue("@id", id);
			DataSet ds = db.SqlQuery(command);

			if(ds.Tables[0].Rows.Count == 0)
				throw new MissingResourceException(FileLocalizer.Default.Localize(
					"Kan ikke finde data for id '{0}' i '{1}'", id, dataname));

			return ds.Tables[0].Rows[0];
		}
		#endregion

		#region Diagnostics
		public string GetClearTextSQL(SqlCommand command) {
			string txt = command.CommandText;
			foreach(SqlParameter param in command.Parameters) {
				// A parameter whose Value was never set (null) counts as an error, while DBNull
				// prints as null.
				if(param.Value == null) {
					throw new ApplicationException(string.Format("Parameter {0} has not been set", param.ParameterName));
				} else {
					string value = "";
					switch(param.Value.GetType().ToString()) {
						case "System.DateTime":
							// Uses an ISO-like layout so the printed SQL does not depend on the
							// current culture.
							value = string.Format("'{0:yyyy-MM-dd HH:mm:ss}'", param.Value);
							break;
						case "System.DBNull":
							value = "null";
							break;
						case "System.String":
							value = string.Format("'{0}'", param.Value);
							break;
						case "System.Double":
							value = string.Format(CultureInfo.InvariantCulture, "{0}", param.Value);
							break;
						case "System.Decimal":
							value = string.Format(CultureInfo.InvariantCulture, "{0}", param.Value);
							break;
						default:
							value = param.Value.ToString();
							break;
					}
					txt = txt.Replace(param.ParameterName, value);
				}
			}
			return txt;
		}

		#endregion

		#region Cache

		protected virtual string GetCacheKey(object id) {
			// A null id gives a key ending in "-".
			return "SQLAPI-" + viewname + "-" + (id != null ? id.ToString() : null);
		}

		#endregion

		#region Table exists
		public virtual bool TableExist() {
			return TableExist(dataname);
		}

		public virtual bool TableExist(string dataname) {
			var sql = @"
                 SELECT count(*) 
                 FROM INFORMATION_SCHEMA.TABLES 
                 WHERE TABLE_NAME = @param1";
			// Matches the name in any schema, so one table can be counted more than once.
			return ((int)db.ExecuteScalar(sql, dataname) > 0);
		}
		#endregion

		#region BulkInserter

		/// <summary>
		/// Created lazily on first use. Its buffer table takes the schema of dataname, not the
		/// view, and it writes to dataname.
		/// </summary>
		public virtual BulkInserter BulkInserter {
			get {
				if(_bulkInserter == null) {
					_bulkInserter = new BulkInserter(db);
					_bulkInserter.BufferTable = GetEmptyDataNameTable();
					_bulkInserter.Options.DestinationTableName = dataname;
				}
				return _bulkInserter;
			}
		}


		#endregion

		#region Transaction Helpers
		public string debugSqlParams(SqlCommand cmd) {
			return db.debugSqlParams(cmd);
		}
		#endregion
	}
}
