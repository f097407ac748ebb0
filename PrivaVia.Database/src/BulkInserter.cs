/*
 * Buffers rows in a caller-supplied DataTable and writes them to a SQL Server table with
 * SqlBulkCopy in batches. The caller assigns BufferTable, builds rows with GetEmptyRow and passes
 * them to InsertRow. InsertRow writes and clears the buffer each time its count reaches the
 * options' BufferSize, and Flush writes whatever is left.
 */
using System.Data;
using System.Data.SqlClient;

namespace PrivaVia.Database
{
    public class BulkInserter
    {
        BulkInserterOptions _bulkInserterOptions = null;

        public BulkInserterOptions Options
        {
            // Creates default options on first read: buffer of 1000, default copy flags, no
            // destination table.
            get => _bulkInserterOptions ?? (_bulkInserterOptions = new BulkInserterOptions());
            set => _bulkInserterOptions = value;
        }
        public DBHandler db;

        /// <summary>
        /// Must be assigned, with columns matching the destination, before GetEmptyRow or InsertRow
        /// are called.
        /// </summary>
        public DataTable BufferTable;

        private int _bufferRowCount = 0;

        public BulkInserter(DBHandler dbHandler)
        {
            db = dbHandler;
        }

        public virtual DataRow GetEmptyRow()
        {
            return this.BufferTable.NewRow();
        }
        public virtual void InsertRow(DataRow row)
        {
            this.BufferTable.Rows.Add(row);
            _bufferRowCount++;
            // With BufferSize 1000 the 1000th row triggers a write and the counter restarts at
            // zero, so 2500 rows give two writes here and leave 500 for Flush.
            if (_bufferRowCount == _bulkInserterOptions.BufferSize)
                BulkInsert();
        }
        public virtual void BulkInsert()  // inserts the bufferTable and then clears it.
        {
            BulkInsert(this.BufferTable, _bulkInserterOptions.DestinationTableName);
            _bufferRowCount = 0;
            BufferTable.Clear();
        }

        /// <summary>
        /// Writes any table in one SqlBulkCopy pass using the options' copy flags; the buffer path
        /// passes BufferTable and the options' destination.
        /// </summary>
        public virtual void BulkInsert(DataTable table, string destinationTableName)
        {
            db.Open();
            SqlBulkCopy _bulk = db.NewBulkCopy(_bulkInserterOptions.BulkCopyOptions);

            _bulk.DestinationTableName = destinationTableName;
            _bulk.NotifyAfter = _bulkInserterOptions.BufferSize;
            _bulk.WriteToServer(table);

            _bulk.Close();
        }

        public virtual void Flush()
        {
            // Skipped when the buffer is empty, so no bulk copy runs with zero rows.
            if (_bufferRowCount > 0) BulkInsert();
        }

        public class BulkInserterOptions
        {
            public string DestinationTableName;
            public int BufferSize = 1000;
            public SqlBulkCopyOptions BulkCopyOptions = SqlBulkCopyOptions.Default;

            public BulkInserterOptions() { }

            public BulkInserterOptions(string destinationTableName) => DestinationTableName = destinationTableName;

            public BulkInserterOptions(string destinationTableName, SqlBulkCopyOptions bulkCopyOptions)
            {
                DestinationTableName = destinationTableName;
                BulkCopyOptions = bulkCopyOptions;
            }

            public BulkInserterOptions(string destinationTableName, SqlBulkCopyOptions bulkCopyOptions, int bufferSize)
            {
                DestinationTableName = destinationTableName;
                BulkCopyOptions = bulkCopyOptions;
                BufferSize = bufferSize;
            }
        }
    }
}
