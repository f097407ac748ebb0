/*
 * Maps objects of T onto their tables through the GenericTypeMap of the type. The Generate*Sql
 * methods build statement text and a parameter dictionary from that map. Command turns the pair
 * into a SqlCommand on a DBHandler that is made on first use, and Query, ExecuteScalar or
 * ExecuteNonQuery runs it. AddValuesToObject turns rows back into objects by walking the same map,
 * so the column aliases that SelectList writes must match the names it looks up. Single-object
 * writes call the optional receiver before the statement, then the optional log provider, then the
 * receiver again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Reflection;
using PrivaVia.Database.Generic.LoggingProvider;
using PrivaVia.ErrorHandling;
using PrivaVia.Log;

namespace PrivaVia.Database.Generic
{
	/// <summary>
	/// Loads, searches, inserts, updates and deletes the objects of a class that carries
	/// [Relation("table")], one column per mapped property ([Mapping], Simple when absent). Values
	/// always go in as parameters. The Generate*Sql methods only build the text and its parameters;
	/// the other members run it through the DBHandler.
	/// </summary>
	public class GenericHandler<T> : IGenericHandler<T> where T : new()
	{
		private static readonly ILog logger = LogManager.GetLogger(typeof(GenericHandler<T>));

		/// <summary>
		/// Optional. When null, every hook and the custom read SQL that GenerateReadSql asks it for
		/// are skipped.
		/// </summary>
		private readonly INotificationReceiver receiver;
		private readonly LoggingProviderBase logProvider;
		/// <summary>
		/// Comes from the constructor or is created on first access through DB. One handler then
		/// reuses it for all of its statements.
		/// </summary>
		private DBHandler db;

		/// <summary>
		/// When true, Update first reads the stored object by key without a lock and passes it as
		/// the original to the receiver and the log. Otherwise the original is null.
		/// </summary>
		public bool ReadOriginalWhenUpdating { get; set; }

		/// <summary>
		/// The parameter names match IGenericHandlerFactory.Create, which hands them on by name.
		/// </summary>
		public GenericHandler(INotificationReceiver receiver = null, LoggingProviderBase logProvider = null, DBHandler dbHandler = null)
		{
			this.receiver = receiver;
			this.logProvider = logProvider;
			this.db = dbHandler;
		}

		/// <summary>
		/// Lazy, so a handler that only generates SQL never creates a DBHandler.
		/// </summary>
		private DBHandler DB { get { return db ?? (db = new DBHandler()); } }

		/// <summary>
		/// Each access asks GenericTypeMap.Get for T. The methods that take a Type argument use
		/// that type's map instead.
		/// </summary>
		private static GenericTypeMap Map { get { return GenericTypeMap.Get(typeof(T)); } }

		#region -- static helpers --

		/// <summary>The table of the class itself (the most derived named Relation).</summary>
		public static string GetRelationName(Type type)
		{
			return GenericTypeMap.Get(type).MainTable.Table;
		}

		/// <summary>The table of T itself.</summary>
		public static string GetRelationName() => GetRelationName(typeof(T));

		/// <summary>
		/// Adds the parameters to the command; a name without a leading @ gets one. Null goes in as
		/// DBNull, an enum as its number and an AnsiString as varchar.
		/// </summary>
		public static void AddParamsToCommand(SqlCommand cmd, Dictionary<string, object> parameters)
		{
			// A null dictionary adds nothing.
			if (parameters == null)
				return;
			foreach (var p in parameters)
			{
				// For example, the key "id" becomes "@id", while "@id" stays as it is.
				var name = p.Key.StartsWith("@") ? p.Key : "@" + p.Key;
				// AnsiString is bound with an explicit VarChar of size -1 (varchar(max)) instead
				// of the nvarchar that AddWithValue infers from a string. A null inner value
				// becomes DBNull.
				if (p.Value is AnsiString)
					cmd.Parameters.Add(name, SqlDbType.VarChar, -1).Value = (object)((AnsiString)p.Value).Value ?? DBNull.Value;
				else
					cmd.Parameters.AddWithValue(name, ToDbValue(p.Value));
			}
		}

		/// <summary>
		/// Sets the mapped properties of T on obj from the columns of the row named prefix plus the
		/// property name (or its column name); columns the row lacks leave the property as it is.
		/// </summary>
		public static void AddValuesToObject(object obj, DataRow row, string prefix = "")
		{
			// A null prefix is treated as empty.
			AddValuesToObject(Map, obj, row, prefix ?? "");
		}

		private static void AddValuesToObject(GenericTypeMap map, object obj, DataRow row, string prefix)
		{
			var columns = row.Table.Columns;
			foreach (var p in map.Properties)
			{
				if (p.Field == Field.ObjectRelation)
				{
					// Same skip rule as SelectList, so only relations that were actually joined
					// are looked for. Leaving out properties of the mapped type, or of a type
					// derived from it, keeps the recursion from following an object that refers to
					// its own kind.
					if (p.Mapping.Alias == null || map.Type.IsAssignableFrom(p.Property.PropertyType))
						continue;
					var related = GenericTypeMap.Get(p.Property.PropertyType);
					var relatedPrefix = prefix + p.Mapping.Alias + "_";
					var key = related.PrimaryKey == null ? null : relatedPrefix + related.PrimaryKey.Name;
					// The related object is made only when its key column is present and not
					// DBNull. For example, with alias Owner and key Id the column is Owner_Id. A
					// LEFT JOIN without a match yields DBNull there, which leaves the property as
					// it was.
					if (key == null || !columns.Contains(key) || row[key] is DBNull)
						continue;
					var value = Activator.CreateInstance(p.Property.PropertyType);
					// Fills the new object from the same row, reading only the columns that start
					// with relatedPrefix.
					AddValuesToObject(related, value, row, relatedPrefix);
					p.Property.SetValue(obj, value, null);
					continue;
				}
				if (!p.IsScalar || !p.Property.CanWrite)
					continue;
				// The property name is tried first because SelectList aliases a renamed column to
				// it. For example, the Column "Nm" of property Name is selected as [Nm] AS [Name].
				// The bare column name covers rows from raw SQL.
				var name = prefix + p.Name;
				if (!columns.Contains(name))
					name = prefix + p.Column;
				if (!columns.Contains(name))
					continue;
				p.Property.SetValue(obj, FromDbValue(row[name], p.Property.PropertyType), null);
			}
		}

		private static object ToDbValue(object value)
		{
			if (value == null)
				return DBNull.Value;
			if (value is Enum)
				return Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()), CultureInfo.InvariantCulture);
			if (value is AnsiString)
				return (object)((AnsiString)value).Value ?? DBNull.Value;
			return value;
		}

		private static object FromDbValue(object value, Type type)
		{
			var t = Nullable.GetUnderlyingType(type) ?? type;
			if (value == null || value is DBNull)
				return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
			// A value whose runtime type already fits is returned as it is. The cases below
			// convert the rest.
			if (t.IsInstanceOfType(value))
				return value;
			if (t.IsEnum)
				return value is string ? Enum.Parse(t, (string)value, true) : Enum.ToObject(t, Convert.ChangeType(value, Enum.GetUnderlyingType(t), CultureInfo.InvariantCulture));
			if (t == typeof(AnsiString))
				return new AnsiString(value.ToString());
			if (t == typeof(Guid))
				return value is byte[] ? new Guid((byte[])value) : Guid.Parse(value.ToString());
			if (t == typeof(TimeSpan))
				return value is DateTime ? ((DateTime)value).TimeOfDay : TimeSpan.Parse(value.ToString(), CultureInfo.InvariantCulture);
			if (t == typeof(DateTimeOffset))
				return new DateTimeOffset((DateTime)value);
			// The rest go through Convert.ChangeType with the invariant culture, for example
			// decimal 5 into an int property. A value it cannot convert throws.
			return Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Named parameters from a dictionary or from the properties of an object (new { Id = 1 });
		/// a list of values is numbered @param1, @param2 ... as DBHandler numbers them.
		/// </summary>
		private static Dictionary<string, object> ToParameters(object parameters)
		{
			var result = new Dictionary<string, object>();
			if (parameters == null)
				return result;
			if (parameters is Dictionary<string, object>)
				return new Dictionary<string, object>((Dictionary<string, object>)parameters);
			var list = parameters as object[];
			if (list != null)
			{
				// A params array holding one non-scalar object, as in Read(where, new { Id = 1 }),
				// is unwrapped and read by its properties. Otherwise the values are numbered in
				// order: Read("x = @param1 AND y = @param2", 5, "a") binds @param1 = 5 and @param2
				// = "a".
				if (list.Length == 1 && list[0] != null && !(list[0] is DBNull) && !GenericTypeMap.IsScalar(list[0].GetType()))
					return ToParameters(list[0]);
				for (int i = 0; i < list.Length; i++)
					result["@param" + (i + 1)] = list[i];
				return result;
			}
			// A lone scalar given without an array becomes @param1.
			if (GenericTypeMap.IsScalar(parameters.GetType()))
			{
				result["@param1"] = parameters;
				return result;
			}
			// Otherwise each public instance property becomes @Name with its value, so new { Id =
			// 1 } binds @Id = 1.
			foreach (var pi in parameters.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
				result["@" + pi.Name] = pi.GetValue(parameters, null);
			return result;
		}

		#endregion

		#region -- SQL building --

		/// <summary>
		/// The select list: the columns of the tables, the Sql of the derived values as subselects,
		/// and the columns of the related objects that are joined under their alias.
		/// </summary>
		private static string SelectList(GenericTypeMap map, bool includeDerivedValues, List<string> joins)
		{
			var items = new List<string>();
			foreach (var p in map.Properties)
			{
				switch (p.Field)
				{
					case Field.Derived:
						// Derived values that have Sql are embedded as subselects named after the
						// property. Derived values without Sql, or all of them when
						// includeDerivedValues is false, are not selected.
						if (includeDerivedValues && p.Mapping.Sql != null)
							items.Add("(" + p.Mapping.Sql + ") AS [" + p.Name + "]");
						break;
					case Field.ObjectRelation:
						string[] on = p.Mapping.JoinAttributes;
						// A relation is joined only when it has an alias, two non-null
						// JoinAttributes (the related table's column first, then this table's
						// column) and a type that is not the mapped type or derived from it.
						if (p.Mapping.Alias == null || on == null || on.Length < 2 || on[0] == null || on[1] == null || map.Type.IsAssignableFrom(p.Property.PropertyType))
							break;
						var related = GenericTypeMap.Get(p.Property.PropertyType);
						// For example, alias Owner with JoinAttributes {"Id", "OwnerId"} on table
						// Item gives LEFT JOIN [relatedTable] [Owner] ON [Owner].[Id] =
						// [Item].[OwnerId]. The LEFT join keeps items that have no related row.
						joins.Add("LEFT JOIN [" + related.MainTable.Table + "] [" + p.Mapping.Alias + "] ON [" + p.Mapping.Alias + "].[" + on[0] + "] = [" + p.Table.Table + "].[" + on[1] + "]");
						foreach (var r in related.Properties.Where(r => r.IsScalar && (r.Field == Field.Simple || r.Field == Field.PrimaryKey || r.Field == Field.NullableWithDBDefault)))
							items.Add("[" + p.Mapping.Alias + "].[" + r.Column + "] AS [" + p.Mapping.Alias + "_" + r.Name + "]");
						break;
					default:
						if (p.IsScalar)
							items.Add(GenericTypeMap.ColumnSql(p) + (p.Column == p.Name ? "" : " AS [" + p.Name + "]"));
						break;
				}
			}
			return string.Join(",\n", items);
		}

		private static string And(string a, string b)
		{
			// If either side is empty the other is returned unchanged. Both sides are wrapped in
			// parentheses, so an OR inside one side cannot bind across the AND: And("a OR b", "c")
			// gives (a OR b) AND (c).
			if (string.IsNullOrWhiteSpace(a)) return b;
			if (string.IsNullOrWhiteSpace(b)) return a;
			return "(" + a + ") AND (" + b + ")";
		}

		public string GenerateWhereSql(object id, Type type, string whereClause, out Dictionary<string, object> cmdParams)
		{
			cmdParams = new Dictionary<string, object>();
			string where = whereClause;
			// The key condition comes first and is ANDed with the caller's clause. cmdParams holds
			// only @id, and the clause's own parameters stay with the caller. With neither an id
			// nor a clause the result is empty, so no WHERE is appended.
			if (id != null)
			{
				where = And(GenericTypeMap.Get(type).KeySql + " = @id", where);
				cmdParams["@id"] = id;
			}
			return string.IsNullOrWhiteSpace(where) ? "" : "\nWHERE " + where;
		}

		public string GenerateFromListSql(object id, Type type, bool useLock, string join, out Dictionary<string, object> cmdParams)
		{
			cmdParams = new Dictionary<string, object>();
			var joins = new List<string>();
			// Called only to collect the joins of related objects. The select list it returns is
			// discarded here.
			SelectList(GenericTypeMap.Get(type), false, joins);
			var sql = "\n" + GenericTypeMap.Get(type).FromSql(useLock);
			foreach (var j in joins)
				sql += "\n" + j;
			if (!string.IsNullOrWhiteSpace(join))
				sql += "\n" + join;
			// @id is put in the parameters even though this text adds no condition on it.
			if (id != null)
				cmdParams["@id"] = id;
			return sql;
		}

		public string GenerateReadSql(object id, Type type, string whereClause, int maxResults, string orderBy, out Dictionary<string, object> cmdParams, bool useLock, string join, bool doNotIncludeStandardSelectList = false, bool includeDerivedValues = true)
		{
			string preSelectForOuterSelect;
			// Passes no extra select list, no preselect, and false for isInnerSelect, so any
			// preselect the receiver adds ends up at the front of the returned text.
			return GenerateReadSql(id, type, null, whereClause, maxResults, orderBy, out cmdParams, useLock, join, out preSelectForOuterSelect, null, false, doNotIncludeStandardSelectList, null, null, includeDerivedValues);
		}

		/// <summary>
		/// SELECT [TOP (maxResults)] list FROM tables joins WHERE id and whereClause ORDER BY orderBy.
		/// The notification receiver may add to the join, where clause, parameters and preselect. An
		/// inner select hands its preselect back instead of starting with it.
		/// </summary>
		public string GenerateReadSql(object id, Type type, string extraSelectList, string whereClause, int maxResults, string orderBy, out Dictionary<string, object> cmdParams, bool useLock, string join, out string preSelectForOuterSelect, string preSelect = null, bool isInnerSelect = false, bool doNotIncludeStandardSelectList = false, string extraJoin = null, string queryHint = null, bool includeDerivedValues = true)
		{
			var map = GenericTypeMap.Get(type);
			cmdParams = new Dictionary<string, object>();
			if (receiver != null)
				receiver.GetCustomReadSql(ref join, ref whereClause, ref cmdParams, ref preSelect);

			var joins = new List<string>();
			var list = SelectList(map, includeDerivedValues, joins);
			// This replaces the mapped list with extraSelectList, but the relation joins that
			// SelectList collected are still added below.
			if (doNotIncludeStandardSelectList)
				list = extraSelectList;
			else if (!string.IsNullOrWhiteSpace(extraSelectList))
				list += ",\n" + extraSelectList;

			// A maxResults of 0 or less means no TOP. For example, 2 gives SELECT TOP (2).
			var sql = "SELECT " + (maxResults > 0 ? "TOP (" + maxResults + ") " : "") + list + "\n" + map.FromSql(useLock);
			// The joins follow in this order: relation joins, then the caller's join, then
			// extraJoin.
			foreach (var j in joins)
				sql += "\n" + j;
			if (!string.IsNullOrWhiteSpace(join))
				sql += "\n" + join;
			if (!string.IsNullOrWhiteSpace(extraJoin))
				sql += "\n" + extraJoin;

			Dictionary<string, object> whereParams;
			sql += GenerateWhereSql(id, type, whereClause, out whereParams);
			foreach (var p in whereParams)
				cmdParams[p.Key] = p.Value;
			if (!string.IsNullOrWhiteSpace(orderBy))
				sql += "\nORDER BY " + orderBy;
			if (!string.IsNullOrWhiteSpace(queryHint))
				sql += "\nOPTION (" + queryHint + ")";

			preSelectForOuterSelect = null;
			// An inner select hands its preselect back separately so the outer statement can put
			// it ahead of everything. Otherwise it is prepended here.
			if (isInnerSelect)
				preSelectForOuterSelect = preSelect;
			else if (!string.IsNullOrWhiteSpace(preSelect))
				sql = preSelect + "\n" + sql;
			return sql;
		}

		/// <summary>
		/// queryTableSQL fills the search list; it may hold {0} for the TOP clause and {1} for the
		/// WHERE clause. The objects are then read through resultJoin, which joins that list.
		/// </summary>
		public string GenerateSearchSql(object id, Type type, string extraSelectList, string whereClause, int maxResults, string orderBy, out Dictionary<string, object> cmdParams, string queryTableSQL, string resultJoin, bool isInnerSelect, out string preSelectForOuterSelect, string preSelect = null, bool generateSearchListOnly = false, bool doNotIncludeStandardSelectList = false)
		{
			Dictionary<string, object> whereParams;
			var where = GenerateWhereSql(id, type, whereClause, out whereParams);
			// queryTableSQL is a format string. {0} receives "TOP (n)" or an empty string, and {1}
			// receives the WHERE clause with its leading newline. Literal braces in it must be
			// doubled, and a null template gives an empty search list.
			var searchList = string.Format(queryTableSQL ?? "", maxResults > 0 ? "TOP (" + maxResults + ")" : "", where);

			if (generateSearchListOnly)
			{
				cmdParams = whereParams;
				preSelectForOuterSelect = isInnerSelect ? preSelect : null;
				return isInnerSelect || string.IsNullOrWhiteSpace(preSelect) ? searchList : preSelect + "\n" + searchList;
			}

			// The outer read gets no id, no where clause and no TOP, because the filter and the
			// limit live in the search list that resultJoin joins.
			var sql = GenerateReadSql(null, type, extraSelectList, null, 0, orderBy, out cmdParams, false, resultJoin, out preSelectForOuterSelect, preSelect, isInnerSelect, doNotIncludeStandardSelectList);
			foreach (var p in whereParams)
				cmdParams[p.Key] = p.Value;
			// The search list goes ahead of the select, after a preselect that stays first.
			if (!isInnerSelect && !string.IsNullOrWhiteSpace(preSelect))
				return preSelect + "\n" + searchList + "\n" + sql.Substring(preSelect.Length + 1);
			return searchList + "\n" + sql;
		}

		private static IEnumerable<GenericTypeMap.PropertyMap> Stored(GenericTypeMap.TableMap table)
		{
			// These are the properties with a stored column in that table. Derived values and
			// relations are never written.
			return table.Properties.Where(p => p.IsScalar && (p.Field == Field.Simple || p.Field == Field.NullableWithDBDefault || p.Field == Field.PrimaryKey));
		}

		/// <summary>
		/// One INSERT a table, base first; a derived table gets the base row's key in its
		/// BaseTypeRelationColumn. The batch ends by selecting the key. An auto-increment key is
		/// left out and taken from SCOPE_IDENTITY(); a null NullableWithDBDefault value is left out
		/// so the column's default applies.
		/// </summary>
		public string GenerateInsertSql(T obj, out Dictionary<string, object> cmdParams)
		{
			var map = Map;
			cmdParams = new Dictionary<string, object>();
			var key = map.PrimaryKey;
			bool autoIncrement = key != null && key.Mapping.PrimaryKeyAutoIncrement;
			// keyValue links the tables and is selected at the end. It is @identity for an
			// auto-increment key, or else the key's own parameter, such as @Id.
			string keyValue = key == null ? null : autoIncrement ? "@identity" : "@" + key.Name;
			var sql = "";
			// For example, base table Base (auto Id, Name) and derived table Sub (KeyColumn
			// ConfigurationId, Value) give: INSERT INTO [Base] ([Name]) VALUES (@Name); DECLARE
			// @identity ...; INSERT INTO [Sub] ([ConfigurationId], [Value]) VALUES (@identity,
			// @Value); SELECT @identity;.
			for (int i = 0; i < map.Tables.Count; i++)
			{
				var table = map.Tables[i];
				var columns = new List<string>();
				var values = new List<string>();
				if (i > 0)
				{
					columns.Add("[" + table.KeyColumn + "]");
					values.Add(keyValue);
				}
				foreach (var p in Stored(table))
				{
					// The auto-increment key is left out so the database assigns it.
					if (p == key && autoIncrement)
						continue;
					var value = p.Property.GetValue(obj, null);
					// Only a null NullableWithDBDefault value is skipped. A null of any other
					// field goes in and is bound as DBNull by AddParamsToCommand.
					if (value == null && p.Field == Field.NullableWithDBDefault)
						continue;
					columns.Add("[" + p.Column + "]");
					values.Add("@" + p.Name);
					cmdParams["@" + p.Name] = value;
				}
				// A table with no columns to write is inserted with DEFAULT VALUES.
				sql += "INSERT INTO [" + table.Table + "] " + (columns.Count == 0 ? "DEFAULT VALUES" : "(" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", values) + ")") + ";\n";
				if (i == 0 && autoIncrement)
					sql += "DECLARE @identity NUMERIC(38, 0) = SCOPE_IDENTITY();\n";
			}
			if (keyValue != null)
				sql += "SELECT " + keyValue + ";";
			return sql;
		}

		/// <summary>
		/// One UPDATE a table that has columns to set, each by the object's key. The key itself, the
		/// IgnoreForUpdate properties and a get-only one (written on insert only) are not set.
		/// </summary>
		public string GenerateUpdateSql(T obj, out Dictionary<string, object> cmdParams)
		{
			var map = Map;
			cmdParams = new Dictionary<string, object>();
			// @id is the key's current value, or null when the type has no key mapping. Every
			// UPDATE in the batch filters on it.
			cmdParams["@id"] = map.PrimaryKey == null ? null : map.PrimaryKey.Property.GetValue(obj, null);
			var sql = "";
			foreach (var table in map.Tables)
			{
				var sets = new List<string>();
				foreach (var p in Stored(table).Where(p => p.Field != Field.PrimaryKey && !p.Mapping.IgnoreForUpdate && p.Property.CanWrite))
				{
					sets.Add("[" + p.Column + "] = @" + p.Name);
					cmdParams["@" + p.Name] = p.Property.GetValue(obj, null);
				}
				// A table with nothing to set gets no statement. If no table has anything, the
				// result is empty, and Update then returns false without running anything.
				if (sets.Count > 0)
					sql += "UPDATE [" + table.Table + "] SET " + string.Join(", ", sets) + " WHERE [" + table.KeyColumn + "] = @id;\n";
			}
			return sql;
		}

		/// <summary>Deletes the rows of one object, the derived tables first; with a version only the base row of that version.</summary>
		public string GenerateDeleteSql(object id, out Dictionary<string, object> cmdParams, int? version = null)
		{
			var map = Map;
			cmdParams = new Dictionary<string, object> { { "@id", id } };
			if (version != null)
				cmdParams["@version"] = version;
			var sql = "";
			// Derived tables are deleted first, the reverse of the insert order. When a version is
			// given, only the base table's DELETE also checks [Version].
			for (int i = map.Tables.Count - 1; i >= 0; i--)
				sql += "DELETE FROM [" + map.Tables[i].Table + "] WHERE [" + map.Tables[i].KeyColumn + "] = @id" + (i == 0 && version != null ? " AND [Version] = @version" : "") + ";\n";
			return sql;
		}

		#endregion

		#region -- execution --

		private SqlCommand Command(string sql, Dictionary<string, object> parameters)
		{
			var cmd = DB.BuildCommand(sql);
			AddParamsToCommand(cmd, parameters);
			return cmd;
		}

		private DataTable Query(string sql, Dictionary<string, object> parameters, bool useLock, bool isListSearch, int timeout = 0)
		{
			var cmd = Command(sql, parameters);
			// A timeout of 0 or less keeps the command's default.
			if (timeout > 0)
				cmd.CommandTimeout = timeout;
			try
			{
				return DB.SqlQuery(cmd).Tables[0];
			}
			catch (SqlException ex)
			{
				// A SqlException is reported to the timeout handlers with the table, the SQL text
				// and the lock and list flags, and is then rethrown unchanged.
				GenericHandlerEventHandlers.DoHandleTimeoutEvent(ex, Map.MainTable.Table, sql, useLock, isListSearch);
				throw;
			}
		}

		private object KeyOf(T obj)
		{
			// Throws for a type without a key, before any statement is built.
			if (Map.PrimaryKey == null)
				throw new InvalidOperationException("The type " + typeof(T).FullName + " has no primary key mapping.");
			return Map.PrimaryKey.Property.GetValue(obj, null);
		}

		public object Create(T obj)
		{
			if (receiver != null)
				receiver.BeforeCreate(obj);
			Dictionary<string, object> cmdParams;
			var sql = GenerateInsertSql(obj, out cmdParams);
			var id = DB.ExecuteScalar(Command(sql, cmdParams));
			var key = Map.PrimaryKey;
			// Only an auto-increment key is written back. It is converted from the scalar, so the
			// NUMERIC(38, 0) @identity, which arrives as decimal, becomes an int for an int key. A
			// supplied key is returned as selected.
			if (key != null && key.Mapping.PrimaryKeyAutoIncrement && id != null && !(id is DBNull))
			{
				id = FromDbValue(id, key.Property.PropertyType);
				key.Property.SetValue(obj, id, null);
			}
			// AfterIdentityAssigned runs before logging and AfterCreate, so both see the new key.
			if (receiver != null)
				receiver.AfterIdentityAssigned(obj);
			if (logProvider != null)
				logProvider.LogCreate(obj);
			if (receiver != null)
				receiver.AfterCreate(obj);
			return id;
		}

		public bool Update(T obj)
		{
			object original = null;
			if (ReadOriginalWhenUpdating)
				original = GetNullable(KeyOf(obj), false);
			if (receiver != null)
				receiver.BeforeUpdate(obj, original);
			Dictionary<string, object> cmdParams;
			var sql = GenerateUpdateSql(obj, out cmdParams);
			// When there is nothing to set, the result is false and the database is not called,
			// but the log and the AfterUpdate hook still run.
			bool updated = sql.Length > 0 && DB.ExecuteNonQuery(Command(sql, cmdParams)) > 0;
			if (logProvider != null)
				logProvider.LogUpdate(obj, original);
			if (receiver != null)
				receiver.AfterUpdate(obj, original);
			return updated;
		}

		public void Delete(T obj) => Delete(obj, null);

		private void Delete(T obj, int? version)
		{
			if (receiver != null)
				receiver.BeforeDelete(obj);
			Dictionary<string, object> cmdParams;
			var sql = GenerateDeleteSql(KeyOf(obj), out cmdParams, version);
			DB.ExecuteNonQuery(Command(sql, cmdParams));
			if (logProvider != null)
				logProvider.LogDelete(obj);
			if (receiver != null)
				receiver.AfterDelete(obj);
		}

		public int Delete(string whereClause, Dictionary<string, object> parameters)
		{
			// The matches are read first so that each one gets its hooks and a delete by key. The
			// log then receives the whole list in one call, and only when something matched.
			var objs = Read(whereClause, parameters);
			foreach (var obj in objs)
			{
				if (receiver != null)
					receiver.BeforeDelete(obj);
				Dictionary<string, object> cmdParams;
				// No version is passed here, so every row with the key is deleted.
				DB.ExecuteNonQuery(Command(GenerateDeleteSql(KeyOf(obj), out cmdParams), cmdParams));
				if (receiver != null)
					receiver.AfterDelete(obj);
			}
			if (logProvider != null && objs.Count > 0)
				logProvider.LogDelete(objs.Cast<object>().ToList());
			return objs.Count;
		}

		public int Delete(string whereClause, params object[] parameters)
		{
			// Positional values become @param1, @param2 and so on, as ToParameters numbers them.
			return Delete(whereClause, ToParameters(parameters));
		}

		/// <summary>
		/// With a version, only the row of that version is deleted (the class implements
		/// IHaveVersionNumber).
		/// </summary>
		public void DeleteById<U>(U id, int? version = null, bool doThrowMissingResource = true)
		{
			// The object is read with useLock, and by version when one is given, so a row of
			// another version counts as missing.
			var obj = ReadById(id, true, version);
			if (obj == null)
			{
				// With doThrowMissingResource false, a missing row is simply ignored.
				if (doThrowMissingResource)
					throw new MissingResourceException("No " + typeof(T).Name + " with id " + id + (version == null ? "" : " and version " + version) + ".", typeof(T));
				return;
			}
			Delete(obj, version);
		}

		public int ExistsWhere(string whereClause, Dictionary<string, object> parameters = null, bool useLock = false, string preSelect = null)
		{
			Dictionary<string, object> whereParams;
			// Returns the number of matching rows. whereParams stays empty because no id is
			// passed, so only the caller's parameters are bound.
			var sql = "SELECT COUNT(*)\n" + Map.FromSql(useLock) + GenerateWhereSql(null, typeof(T), whereClause, out whereParams);
			if (!string.IsNullOrWhiteSpace(preSelect))
				sql = preSelect + "\n" + sql;
			// parameters goes through ToParameters, so a dictionary is copied and null binds
			// nothing.
			return Convert.ToInt32(DB.ExecuteScalar(Command(sql, ToParameters(parameters))));
		}

		private T ReadById(object id, bool useLock, int? version, T obj = default(T), bool includeDerivedValues = true)
		{
			string where = null;
			var parameters = new Dictionary<string, object>();
			if (version != null)
			{
				where = "[" + Map.BaseTable.Table + "].[Version] = @version";
				parameters["@version"] = version;
			}
			Dictionary<string, object> cmdParams;
			var sql = GenerateReadSql(id, typeof(T), where, 0, null, out cmdParams, useLock, null, false, includeDerivedValues);
			foreach (var p in parameters)
				cmdParams[p.Key] = p.Value;
			var table = Query(sql, cmdParams, useLock, false);
			if (table.Rows.Count == 0)
				return default(T);
			// A given obj is filled in place, as Read(T obj) does. Otherwise a new T is made. When
			// no row is found the method returns default and a given obj is left untouched.
			if (obj == null)
				obj = new T();
			// Only the first row is used.
			AddValuesToObject(obj, table.Rows[0]);
			if (receiver != null)
				receiver.AfterRead(obj);
			if (logProvider != null)
				logProvider.LogRead(obj);
			return obj;
		}

		public T Get<U>(U id, bool useLock = false, int? version = null)
		{
			var obj = ReadById(id, useLock, version);
			// Like GetNullable, except that a missing row throws MissingResourceException naming
			// the type, the id and any version.
			if (obj == null)
				throw new MissingResourceException("No " + typeof(T).Name + " with id " + id + (version == null ? "" : " and version " + version) + ".", typeof(T));
			return obj;
		}

		public T GetNullable<U>(U id, bool useLock = false, int? version = null)
		{
			return ReadById(id, useLock, version);
		}

		public List<T> Read(DataRowCollection rows)
		{
			var result = new List<T>();
			foreach (DataRow row in rows)
			{
				var obj = new T();
				AddValuesToObject(obj, row);
				// AfterRead runs for each object as it is filled. AfterReadList runs once, even
				// for an empty list, and the log receives the whole list.
				if (receiver != null)
					receiver.AfterRead(obj);
				result.Add(obj);
			}
			if (receiver != null)
				receiver.AfterReadList(result);
			if (logProvider != null)
				logProvider.LogRead(result.Cast<object>().ToList());
			return result;
		}

		public List<T> Read(string whereClause, Dictionary<string, object> parameters)
		{
			return Read(whereClause, parameters, 0, null);
		}

		public List<T> Read(string whereClause, Dictionary<string, object> parameters, int maxResults)
		{
			return Read(whereClause, parameters, maxResults, null);
		}

		public List<T> Read(string whereClause, Dictionary<string, object> parameters, int maxResults, string orderBy, string extraSelectList = null, string preSelect = null, bool useLock = false)
		{
			return Read(ReadDataRows(whereClause, parameters, maxResults, orderBy, extraSelectList, preSelect, useLock));
		}

		public List<T> Read(string whereClause, object parameters, int maxResults, string orderBy, string extraSelectList = null, string preSelect = null, bool useLock = false)
		{
			return Read(whereClause, ToParameters(parameters), maxResults, orderBy, extraSelectList, preSelect, useLock);
		}

		public List<T> Read(string whereClause, params object[] parameters)
		{
			return Read(whereClause, ToParameters(parameters));
		}

		/// <summary>Reads the object with obj's key into obj; null when there is none.</summary>
		public T Read(T obj, bool useLock = false, bool includeDerivedValues = true)
		{
			return ReadById(KeyOf(obj), useLock, null, obj, includeDerivedValues);
		}

		public T Read<U>(T obj, U id, bool useLock, bool includeDerivedValues = true)
		{
			return ReadById(id, useLock, null, obj, includeDerivedValues);
		}

		public List<T> ReadAll(string orderBy = null)
		{
			// The cast selects the dictionary overload. A null where clause and null parameters
			// read every row in orderBy order.
			return Read(null, (Dictionary<string, object>)null, 0, orderBy);
		}

		public DataRowCollection ReadDataRows(string whereClause, Dictionary<string, object> parameters, int maxResults, string orderBy, string extraSelectList = null, string preSelect = null, bool useLock = false, bool doNotIncludeStandardSelectList = false)
		{
			return ReadTable(whereClause, parameters, maxResults, orderBy, extraSelectList, preSelect, useLock, doNotIncludeStandardSelectList).Rows;
		}

		public DataTable ReadTable(string whereClause, Dictionary<string, object> parameters, int maxResults, string orderBy, string extraSelectList = null, string preSelect = null, bool useLock = false, bool doNotIncludeStandardSelectList = false, string extraJoin = null, string queryHint = null)
		{
			Dictionary<string, object> cmdParams;
			string preSelectForOuterSelect;
			var sql = GenerateReadSql(null, typeof(T), extraSelectList, whereClause, maxResults, orderBy, out cmdParams, useLock, null, out preSelectForOuterSelect, preSelect, false, doNotIncludeStandardSelectList, extraJoin, queryHint);
			// The caller's parameters are added last and win over a same-named one from the
			// receiver.
			if (parameters != null)
				foreach (var p in parameters)
					cmdParams[p.Key] = p.Value;
			// isListSearch is true, marking the read as a list read for the timeout handlers.
			return Query(sql, cmdParams, useLock, true);
		}

		/// <summary>
		/// The ids go in as one XML parameter that the preselect opens; idColumnName is matched
		/// against them.
		/// </summary>
		public List<T> ReadFromIds(List<long> idList, string idColumnName, int defaultTopValue = 0, string orderBy = null, string extraWhere = null)
		{
			// A null or empty list returns an empty list without querying.
			if (idList == null || idList.Count == 0)
				return new List<T>();
			string preSelect, select, xml;
			// Utility supplies the preselect, the inner select of ids and the XML. Only the XML is
			// bound, as @idListXml.
			Utility.GenerateIdListAsXML(idList, "IdList", "@idListHandle", "@idListXml", defaultTopValue, out preSelect, out select, out xml);
			// idColumnName goes into the text as given, for example "[Item].[Id]", and extraWhere
			// is ANDed after it.
			var where = And(idColumnName + " IN (" + select + ")", extraWhere);
			return Read(where, new Dictionary<string, object> { { "@idListXml", xml } }, 0, orderBy, null, preSelect);
		}

		public List<T> ReadFromRawSql(string sql, Dictionary<string, object> parameterDictionary)
		{
			// Rows are mapped by column name, so the raw SQL must name its columns after the
			// properties or their mapped columns.
			return Read(Query(sql, parameterDictionary, false, true).Rows);
		}

		public List<T> ReadFromRawSql(string sql, object parameters, int timeout = 0)
		{
			return Read(Query(sql, ToParameters(parameters), false, true, timeout).Rows);
		}

		public T ReadSingle(bool useLock, string whereClause, params object[] parameters)
		{
			var obj = ReadSingleNullable(useLock, whereClause, parameters);
			if (obj == null)
				throw new MissingResourceException("No " + typeof(T).Name + " where " + whereClause + ".", typeof(T));
			return obj;
		}

		/// <summary>Null when no row matches; more than one is an error.</summary>
		public T ReadSingleNullable(bool useLock, string whereClause, params object[] parameters)
		{
			// Reading at most two rows is enough to tell one match from several without reading
			// them all.
			var list = Read(whereClause, ToParameters(parameters), 2, null, null, null, useLock);
			if (list.Count > 1)
				throw new InvalidOperationException("More than one " + typeof(T).Name + " where " + whereClause + ".");
			return list.FirstOrDefault();
		}

		public T ReadSingleNullable(string whereClause, params object[] parameters)
		{
			return ReadSingleNullable(false, whereClause, parameters);
		}

		/// <summary>
		/// Locks and reads the object with the id; updates it with updater, or makes it with creator
		/// and creates it when there is none.
		/// </summary>
		public T Upsert(object id, Func<T> creator, Action<T> updater, int? version = null)
		{
			// The object is read with useLock and the optional version. The creator's object is
			// inserted as it is, so for an auto-increment key Create sets the new key on the
			// returned object.
			var obj = ReadById(id, true, version);
			if (obj == null)
			{
				obj = creator();
				Create(obj);
			}
			else
			{
				updater(obj);
				Update(obj);
			}
			return obj;
		}

		#endregion
	}
}
