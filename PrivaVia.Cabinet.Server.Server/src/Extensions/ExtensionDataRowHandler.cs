/*
 * Reads extension data rows from the database through a generic handler created in the
 * constructor, filtering by record id and optionally by name, with results ordered by Position.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.Extensions
{
    public class ExtensionDataRowHandler
    {
        protected GenericHandler<ExtensionDataRow> Handler;

        //Ctor
        public ExtensionDataRowHandler()
        {
            Handler = new GenericHandler<ExtensionDataRow>();
        }

        //MEMBERS
        public IList<ExtensionDataRow> GetRowsInternal(long extensionId, string name, bool useLock)
        {
            return Handler.Read("Record_Id = @extensionId AND Name = @name", new { extensionId, name }, -1, orderBy: "Position", useLock: useLock);
        }

        public IList<ExtensionDataRow> GetRows(long extensionId, string name, bool useLock = false)
        {
            // Without a lock the rows are read once. With a lock, existence is checked first, and
            // the locked read runs only when a row is found. If both checks find nothing, a new
            // empty list is returned without the locked read.
            if (!useLock) return GetRowsInternal(extensionId, name, false);
            if (CountRows(false) == 0 && CountRows(true) == 0) return new List<ExtensionDataRow>();
            // Otherwise: rows exist, so read them once more using lock, as updates may be happening while reading.
            return GetRowsInternal(extensionId, name, true);
            // Returns 0 if selected 0 rows.
            int CountRows(bool useNoLock)
                => Handler.ExistsWhere("Record_Id = @extensionId AND Name = @name", new Dictionary<string, object> { ["@extensionId"] = extensionId, ["@name"] = name });
        }

        /// <summary>
        /// Like GetRows but covers every name under the record, still ordered by Position.
        /// </summary>
        public IList<ExtensionDataRow> GetRowsByRecordId(long extensionId, bool useLock = false)
        {
            return Handler.Read("Record_Id = @extensionId", new { extensionId }, -1, orderBy: "Position", useLock: useLock);
        }

        public ExtensionDataRow GetRow(Guid id, bool useLock)
        {
            return Handler.Get(id, useLock);
        }

        public ExtensionDataRow GetRowNullable(Guid id, bool useLock)
        {
            return Handler.GetNullable(id, useLock);
        }
    }
}
