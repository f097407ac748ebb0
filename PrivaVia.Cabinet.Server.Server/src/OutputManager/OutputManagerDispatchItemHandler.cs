/*
 * Wraps a generic database handler for dispatch items, with lookups by Id, by dispatch id and by
 * dossier node, plus an insert-or-update in Save. Save treats DossierNodeId as the item's
 * identity. If no row exists for the dossier it inserts the item; otherwise it copies the new
 * values onto the stored row and writes that row back.
 */
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;

namespace PrivaVia.Cabinet.Server.Server.OutputManager
{
    public class OutputManagerDispatchItemHandler
    {
        protected GenericHandler<OutputManagerDispatchItem> Handler { get; set; }

        public OutputManagerDispatchItemHandler()
        {
            Handler = new GenericHandler<OutputManagerDispatchItem>();
        }

        public OutputManagerDispatchItem Get(long id, bool useLock = false)
        {
            return Handler.Get(id, useLock);
        }

        public OutputManagerDispatchItem GetFromDispatchId(string dispatchId)
        {
            return Handler.ReadSingleNullable("DispatchId = @param1", dispatchId);
        }

        public OutputManagerDispatchItem GetFromDossier(long dossierNodeId)
        {
            return Handler.ReadSingle(false, "DossierNodeId = @param1", dossierNodeId);
        }

        public OutputManagerDispatchItem GetFromDossierNullable(long dossierNodeId)
        {
            return Handler.ReadSingleNullable("DossierNodeId = @param1", dossierNodeId);
        }

        public long GetId(long DossierNodeId)
        {
            const string sql = "SELECT Id FROM OutputManagerDispatchItem WHERE DossierNodeId = @param1";
            var ds = new DBHandler().SqlQuery(sql, DossierNodeId);
            // A missing table collection or an empty first table both raise
            // MissingResourceException. When several rows match, the Id of the first row returned
            // is used.
            if (ds.Tables != null && ds.Tables[0].Rows.Count > 0)
                return (long)ds.Tables[0].Rows[0].ItemArray[0];
            throw new MissingResourceException($"No DispatchItem found for Id '{DossierNodeId}'.");
        }

        private long Create(OutputManagerDispatchItem item)
        {
            return (long)Handler.Create(item);
        }

        private void Update(OutputManagerDispatchItem item)
        {
            Handler.Update(item);
        }

        public long Save(OutputManagerDispatchItem item)
        {
            // The lookup uses DossierNodeId, not Id or DispatchId, so saving through this method
            // keeps at most one row per dossier. When a row exists, the incoming item's Id and
            // DossierDocumentNumber are ignored.
            var receiver = GetFromDossierNullable(item.DossierNodeId);
            if (receiver == null)
                return Create(item);

            // update existing else
            receiver.Update(item.DispatchId, item.DossierVersion, item.PostalType, item.EventLogLatestAcquired, item.ErrorMessage, item.Channel);
            // The stored instance is written, not the incoming one, because only the stored
            // instance carries the database Id that the update needs.
            Update(receiver);
            return receiver.Id;
        }
    }
}
