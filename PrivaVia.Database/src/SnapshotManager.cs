using System;
using System.Text;
using System.Data;
using System.Collections.Generic;

using PrivaVia.StringUtility;

namespace PrivaVia.Database {
	/// <summary>
	/// Snapshot tables are named snapshot_&lt;table&gt;_&lt;sessionKey&gt;; every method here uses
	/// that naming to find the copy.
	/// </summary>
	public class SnapshotManager  {
		public DBHandler db = new DBHandler();

		/// batch version of the CreateSnapshot method. Multiple tablenames can be supplied. The session Key is common
		/// for all. 
		public void CreateSnapshots(string[] tableNames, string sessionKey)
		{
			foreach(String tableName in tableNames) CreateSnapshot(tableName, sessionKey);
		}

		/// Creates a snapshot of a given table. If a snapshot with the supplied
		/// session key already exists, it is overwritten.
		public void CreateSnapshot(String tableName, String sessionKey) {
			String ssTableName = GetSnapshotTableName(tableName, sessionKey);

			// {2} is a string literal, so single quotes are doubled; {0} and {1} are bracketed
			// identifiers, so "]" is doubled.
			String cmdText = string.Format(
@"
IF EXISTS (SELECT * FROM sysobjects WHERE type = 'U' AND name = '{2}')
BEGIN
  DROP TABLE [{0}]
END
SELECT * INTO [{0}] FROM [{1}]", EscapeIdentifier(ssTableName), EscapeIdentifier(tableName), ssTableName.Replace("'", "''")
			);

			db.ExecuteNonQuery(cmdText); 
		}

		/// batch method for restoring snapshots
		/// Tables are deleted in the order specified by the tablenames. The snapshots are reinserted in reverse order
		/// with  identity inser on
		public void RestoreSnapshots(string[] tableNames, string sessionKey) {
			// Column names are read before any rows are deleted or restored so the INSERT can list
			// them explicitly, which IDENTITY_INSERT requires.
			Dictionary<string, string[]> columns = new Dictionary<string, string[]>();
			Dictionary<string, string> columnList = new Dictionary<string, string>();
			foreach(string tableName in tableNames)
			{
				columns[tableName] = GetColumnNames(tableName);
				string[] escapedColumns = Array.ConvertAll(columns[tableName], EscapeIdentifier);
				columnList[tableName] = "[" + StringUtility.Utility.Join("],[", escapedColumns) + "]";
			}

			StringBuilder cmdText = new StringBuilder();
			// Deletes run in the given order, so list child tables before parents; inserts then
			// run reversed, parents first.
			foreach(String tableName in tableNames) {
				cmdText.AppendFormat(
					"DELETE FROM [{0}]\n",
					EscapeIdentifier(tableName)
				);
			}

			// Reverses the caller's array in place; callers see it reversed afterwards.
			Array.Reverse(tableNames);

			foreach(String tableName in tableNames) {
				String ssTableName = GetSnapshotTableName(tableName, sessionKey);

				// All statements go in one batch; IDENTITY_INSERT is only switched for tables with an
				// identity column.
				cmdText.AppendFormat(
@"
IF OBJECTPROPERTY(OBJECT_ID('{3}'), 'TableHasIdentity') = 1 SET IDENTITY_INSERT [{0}] ON
INSERT INTO [{0}] 
  ({2})
SELECT {2} FROM [{1}]
IF OBJECTPROPERTY(OBJECT_ID('{3}'), 'TableHasIdentity') = 1 SET IDENTITY_INSERT [{0}] OFF
--DROP TABLE [{1}]", 
					EscapeIdentifier(tableName), EscapeIdentifier(ssTableName), columnList[tableName],
					("[" + EscapeIdentifier(tableName) + "]").Replace("'", "''")
				);
			} 
			db.ExecuteNonQuery(cmdText.ToString());
		} 

		public void UndoNew(string[] tableNames, string sessionKey) {
			StringBuilder cmdText = new StringBuilder();
			foreach(String tableName in tableNames) {
				String ssTableName = GetSnapshotTableName(tableName, sessionKey);
				// Requires an "id" column in both table and snapshot; only rows whose id is
				// missing from the snapshot are deleted, and changed rows stay as they are.
				cmdText.AppendFormat(
					"DELETE FROM [{0}] WHERE id NOT IN (SELECT id FROM [{1}])\n",
					EscapeIdentifier(tableName), EscapeIdentifier(ssTableName)
				);
			}

			db.ExecuteNonQuery(cmdText.ToString());
		}
		
		///
		///Used by methods that manipulate lists of tables that have been snapshots previously.
		/// 
		public string[] GetColumnNames(string tableName) {
			// The table name is passed as a parameter, so it needs no escaping here; an unknown
			// table yields an empty array.
			DataSet columns = db.SqlQuery(@"
SELECT name FROM SYSCOLUMNS
WHERE id = object_id(@param1)", 
				tableName
			);

      string[] result = new string[columns.Tables[0].Rows.Count];
			for (int i = 0; i < columns.Tables[0].Rows.Count; i++)
			{
				DataRow column = columns.Tables[0].Rows[i];
				result[i] = (String) column["name"];
			}
			return result;
		} 

		private String GetSnapshotTableName(String tableName, String sessionKey) {
			return "snapshot_" + tableName + "_" + sessionKey;
		} 

		private static string EscapeIdentifier(string name) {
			// Doubling "]" keeps the name inside its [ ] delimiters; callers add the brackets.
			return name == null ? null : name.Replace("]", "]]");
		}
	} 
} 
