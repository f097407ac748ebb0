/*
 * Compares a table with its companion table named with a _mirror suffix, matching rows on the
 * given key columns, and keeps each difference as a DataSet together with the SQL that produced
 * it. The constructor opens the connection and runs every query at once: rows in both tables whose
 * value columns differ, mirror rows with no matching table row, and table rows with no matching
 * mirror row. The results reflect the data at construction; SyncronizeTables overwrites the mirror
 * with a full copy of the table but does not refresh the DataSets.
 */
using System.Text;
using System.Data;


namespace PrivaVia.Database
{
    public class Comparator
    {

        private DBHandler db = new DBHandler();

        /// <summary>
        /// Kept for SyncronizeTables; the constructor's queries use its argument directly.
        /// </summary>
        private string _TableName;
        /// <summary>
        /// Result of _NewScript: mirror rows whose keys have no match in the table.
        /// </summary>
        private DataSet _New = null;
        /// <summary>
        /// Result of _DeleteScript: table rows whose keys have no match in the mirror.
        /// </summary>
        private DataSet _Deleted = null;
        /// <summary>
        /// Result of _UpdateScript; stays null when no value fields are given, as does the script.
        /// </summary>
        private DataSet _Updated = null;
        private StringBuilder _NewScript = null;
        private StringBuilder _DeleteScript = null;
        private StringBuilder _UpdateScript = null;

        public StringBuilder UpdateScript
        {
            get
            {
                return _UpdateScript;
            }
        }
        public StringBuilder NewScript
        {
            get
            {
                return _NewScript;
            }
        }
        public StringBuilder DeleteScript
        {
            get
            {
                return _DeleteScript;
            }
        }
        public DataSet Updated
        {
            get
            {
                return _Updated;
            }
        }
        public DataSet New
        {
            get
            {
                return _Deleted;
            }
        }
        public DataSet Deleted
        {
            get
            {
                return _New;
            }
        }

        public Comparator(string Table, string[] KeyFields, string[] ValueFields)
        {
            db.Open();

            _TableName = Table;

            // Changed rows are searched only when there are value columns to compare.
            if (ValueFields.Length > 0)
            {
                _UpdateScript = new StringBuilder();

                _UpdateScript.Append("select ");
                for (int i = 0; i < KeyFields.Length; i++)
                {
                    if (i > 0) _UpdateScript.Append(",");
                    _UpdateScript.AppendFormat("mirror.{0}", KeyFields[i]);
                }

                for (int i = 0; i < ValueFields.Length; i++)
                    _UpdateScript.AppendFormat(", original.{0}", ValueFields[i]);

                _UpdateScript.AppendFormat(" from {0}_mirror as mirror join {0} as original on ", Table);

                for (int i = 0; i < KeyFields.Length; i++)
                {
                    if (i > 0) _UpdateScript.Append(" and ");
                    _UpdateScript.AppendFormat("mirror.{0}=original.{0}", KeyFields[i]);
                }

                if (ValueFields.Length > 0)
                {
                    _UpdateScript.Append(" and (");
                    for (int i = 0; i < ValueFields.Length; i++)
                    {
                        if (i > 0) _UpdateScript.Append(" or ");
                        _UpdateScript.AppendFormat("mirror.{0} <> original.{0}", ValueFields[i]);
                    }
                    _UpdateScript.Append(")");
                }

                // For Table Orders, keys {Id} and values {Qty, Price}, the executed text is:
                // select mirror.Id, original.Qty, original.Price from Orders_mirror as mirror join
                // Orders as original on mirror.Id=original.Id and (mirror.Qty <> original.Qty or
                // mirror.Price <> original.Price). Keys come from the mirror, values from the
                // table.
                _Updated = db.SqlQuery(db.BuildCommand(_UpdateScript.ToString()));
            }

            _NewScript = new StringBuilder();

            _NewScript.Append("Select ");
            for (int i = 0; i < KeyFields.Length; i++)
            {
                if (i > 0) _NewScript.Append(",");
                _NewScript.AppendFormat("Mirror_{0} as {0} ", KeyFields[i]);
            }

            for (int i = 0; i < ValueFields.Length; i++)
                _NewScript.AppendFormat(", mirror_{0} as {0} ", ValueFields[i]);

            // The inner query prefixes the table's keys with Original_ and the mirror's columns
            // with Mirror_, so the outer query can test the former and rename the latter back to
            // plain names.
            _NewScript.Append(" from (select ");
            for (int i = 0; i < KeyFields.Length; i++)
            {
                if (i > 0) _NewScript.Append(",");
                _NewScript.AppendFormat("original.{0} as Original_{0}, mirror.{0} as Mirror_{0} ", KeyFields[i]);
            }

            for (int i = 0; i < ValueFields.Length; i++)
                _NewScript.AppendFormat(", mirror.{0} as Mirror_{0} ", ValueFields[i]);

            // The left outer join keeps every mirror row; where no table row matches, the
            // Original_ key columns come back null.
            _NewScript.AppendFormat("from {0}_mirror as Mirror left outer join {0} original on ", Table);

            for (int i = 0; i < KeyFields.Length; i++)
            {
                if (i > 0) _NewScript.Append(" and ");
                _NewScript.AppendFormat("mirror.{0}=original.{0}", KeyFields[i]);
            }
            _NewScript.Append(") as subquery where ");

            // Every key must be null, which marks an unmatched row for single and composite keys
            // alike.
            for (int i = 0; i < KeyFields.Length; i++)
            {
                if (i > 0) _NewScript.Append(" and ");
                _NewScript.AppendFormat("original_{0} is null", KeyFields[i]);
            }

            _New = db.SqlQuery(db.BuildCommand(_NewScript.ToString()));

            _DeleteScript = new StringBuilder();

            _DeleteScript.Append("Select ");
            for (int i = 0; i < KeyFields.Length; i++)
            {
                if (i > 0) _DeleteScript.Append(",");
                _DeleteScript.AppendFormat("Original_{0} as {0}", KeyFields[i]);
            }

            for (int i = 0; i < ValueFields.Length; i++)
                _DeleteScript.AppendFormat(", Original_{0} as {0} ", ValueFields[i]);

            _DeleteScript.Append(" from (select ");
            for (int i = 0; i < KeyFields.Length; i++)
            {
                if (i > 0) _DeleteScript.Append(",");
                _DeleteScript.AppendFormat("Mirror.{0} as Mirror_{0}, Original.{0} as Original_{0} ", KeyFields[i]);
            }

            for (int i = 0; i < ValueFields.Length; i++)
                _DeleteScript.AppendFormat(", Original.{0} as Original_{0} ", ValueFields[i]);

            // Reverse of the new-row query: joins from the table to the mirror, keeps table rows
            // whose mirror keys are all null, and returns the table's keys and values.
            _DeleteScript.AppendFormat("from {0} as Original left outer join {0}_Mirror Mirror on ", Table);

            for (int i = 0; i < KeyFields.Length; i++)
            {
                if (i > 0) _DeleteScript.Append(" and ");
                _DeleteScript.AppendFormat("Original.{0}=Mirror.{0}", KeyFields[i]);
            }
            _DeleteScript.Append(") as subquery where ");

            for (int i = 0; i < KeyFields.Length; i++)
            {
                if (i > 0) _DeleteScript.Append(" and ");
                _DeleteScript.AppendFormat("Mirror_{0} is null", KeyFields[i]);
            }

            _Deleted = db.SqlQuery(db.BuildCommand(_DeleteScript.ToString()));
        }

        public void SyncronizeTables()
        {
            // Truncates first so the mirror afterwards holds exactly the table's rows; insert with
            // select * and no column list needs both tables to have the same columns in the same
            // order.
            db.SqlQuery(
                string.Format("Truncate table {0}_mirror; insert into {0}_mirror select * from {0}",this._TableName )
            );
        }

    }
}
