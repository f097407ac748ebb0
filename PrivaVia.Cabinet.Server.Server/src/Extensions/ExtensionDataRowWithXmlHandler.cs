using System;
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server.Extensions.DomainEvents;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.Extensions
{
    /// <summary>
    /// Maintains list rows whose Position is kept as 1, 2, 3… per record and list name.
    /// </summary>
    public class ExtensionDataRowWithXmlHandler
    {
        protected GenericHandler<ExtensionDataRowWithXml> Handler;

        //Ctor
        public ExtensionDataRowWithXmlHandler()
        {
            Handler = new GenericHandler<ExtensionDataRowWithXml>();
        }

        //MEMBERS
        public ExtensionDataRowWithXml Append(long extensionId, string name, Guid id, ExtensionRecordContent data)
        {
            var row = new ExtensionDataRowWithXml(id, extensionId, name, data);
            // The row is inserted first and then given a position, so the new row is always last
            // in its list.
            Handler.Create(row);

            // ISNULL makes the first row of an empty list get position 1; with positions 1..3 the
            // new row gets 4.
            var query = @"
UPDATE ExtensionRow SET 
  Position = (SELECT ISNULL(MAX(Position),0)+1 FROM ExtensionRow WHERE Record_Id = @param2 AND Name = @param3) 
WHERE ID = @param1";
            new DBHandler().ExecuteNonQuery(query, row.Id, extensionId, name);

            return row;
        }

        public IList<ExtensionDataRowWithXml> GetRows(long extensionId, string name, bool useLock = false)
        {
            return Handler.Read("Record_Id = @extensionId AND Name = @name", new { extensionId, name }, -1, orderBy: "Position", useLock: useLock);
        }

        public ExtensionDataRowWithXml GetRow(Guid id, bool useLock)
        {
            return Handler.Get(id, useLock);
        }

        public ExtensionDataRowWithXml GetRowNullable(Guid id, bool useLock)
        {
            return Handler.GetNullable(id, useLock);
        }

        public void Update(Guid id, ExtensionRecordContent data)
        {
            var row = Handler.Get(id, useLock: true);
            Update(row, data);
        }

        public void Update(ExtensionDataRowWithXml row, ExtensionRecordContent data)
        {
            row.UpdateData(data);
            Handler.Update(row);
        }

        /// <summary>
        /// Deletes the specified row (including metadata)
        /// </summary>
        /// <param name="id"></param>
        public void Delete(Guid id)
        {
            // The row is read with a lock before deleting, since its Record_Id, Name and Position
            // are needed afterwards to close the gap.
            IExtensionDataRow row = Handler.Get(id, useLock: true);
            // The event is raised before the delete, while the row still exists.
            PrivaVia.Utility.DomainEvents.Raise(new ExtensionRowDeletedDomainEvent(row));

			// Delete the row.
			Handler.Delete("Id = @param1", id);

            // Shifts later rows down by one to keep positions contiguous; deleting position 2 of
            // 1..4 leaves 1..3.
            var query = @"
UPDATE ExtensionRow SET 
  Position = Position - 1
WHERE Record_Id = @param1 AND Name = @param2 AND Position > @param3";
            new DBHandler().ExecuteNonQuery(query, row.Record_Id, row.Name, row.Position);
        }

        /// <summary>
        /// Deletes all rows associated with the given record.
        /// </summary>
        /// <param name="extensionId">Id of record for which we want to delete all rows.</param>
        public void DeleteRowsForRecord(long extensionId)
        {
            // Raised before the delete so handlers still see the rows. No positions need fixing
            // because every row of the record goes.
            PrivaVia.Utility.DomainEvents.Raise(new ExtensionRowsForRecordDeletedDomainEvent(extensionId));

            Handler.Delete("Record_Id = @param1", extensionId);
        }

        /// <summary>
        /// Deletes rows for a list. That is, delete all rows within the same record having the same name.
        /// </summary>
        /// <param name="extensionId">The record id to delete rows for</param>
        /// <param name="name">The list (name) to delete rows for</param>
        public int DeleteRowsForList(long extensionId, string name)
        {
            PrivaVia.Utility.DomainEvents.Raise(new ExtensionListDeletedDomainEvent(extensionId, name));

            // Returns the number of rows deleted; 0 when the list had none.
            return Handler.Delete("Record_Id = @param1 AND Name = @param2", extensionId, name);
        }
    }
}
