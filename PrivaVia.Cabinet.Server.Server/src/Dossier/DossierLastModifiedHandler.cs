/*
 * Keeps one last-modified timestamp row per dossier node. After each write it raises a domain
 * event unless a cache setting turns that off. Reads go through a view, so the value read back can
 * differ from the one written.
 */
using System;
using PrivaVia.Cabinet.Server.Server.Caching;
using PrivaVia.Cabinet.Server.Server.Dossier.DomainEvents;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Utility;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.Dossier
{
    public class DossierLastModifiedHandler
    {
        public void SetLastModified(EsdhUserInfo esdhUserInfo, long dossierNodeId)
        {
            // Local server time, not UTC. The same value goes into either the update or the insert
            // below.
            var lastModified = DateTime.Now;
            var db = new DBHandler();
            // Existence is checked in up to three steps. First a plain count. If that finds
            // nothing, a NOLOCK count runs, which can also see uncommitted rows. If that sees one,
            // a recount under UPDLOCK and HOLDLOCK decides.
            var hasRecDirty = (int)db.ExecuteScalar("SELECT count(*) FROM DossierLastModified WHERE DossierNodeId = @param1", dossierNodeId) > 0;
            var hasRecNolock = !hasRecDirty && (int)db.ExecuteScalar("SELECT count(*) FROM DossierLastModified WITH (NOLOCK) WHERE DossierNodeId = @param1", dossierNodeId) > 0;
            if (hasRecNolock)
            {
                hasRecDirty = (int)db.ExecuteScalar("SELECT count(*) FROM DossierLastModified WITH (UPDLOCK, HOLDLOCK) WHERE DossierNodeId = @param1", dossierNodeId) > 0;
            }

            // An existing row has its timestamp overwritten. Otherwise a new row is inserted.
            if (hasRecDirty)
            {
                const string command = "UPDATE DossierLastModified WITH (UPDLOCK, HOLDLOCK) SET LastModified = @LastModified WHERE DossierNodeId = @DossierNodeId";
                db.Command(command).Parameter("@LastModified", lastModified).Parameter("@DossierNodeId", dossierNodeId).Execute();
            }
            else
            {
                const string command = "INSERT INTO DossierLastModified (DossierNodeId, LastModified) VALUES (@DossierNodeId, @LastModified)";
                db.Command(command).Parameter("@LastModified", lastModified).Parameter("@DossierNodeId", dossierNodeId).Execute();
            }

            // The event is raised after either branch and carries the caller's user info.
            if (!CacheAppSettings.DisableDesktopPushOfDossierLastModifiedEvents)
            {
                PrivaVia.Utility.DomainEvents.Raise(new DossierLastModifiedUpdatedDomainEvent(esdhUserInfo, dossierNodeId));

            }
        }

        public DateTime GetLastModified(long dossierNodeId)
        {
            // This reads the view, not the table written above, so the value returned can come
            // from other sources in the view. MAX over no rows gives NULL, which is returned as
            // DateTime.MinValue.
            const string command = "SELECT MAX(LastModified) FROM DossierModifiedView WHERE DossierNodeId = @DossierNodeId";
            var db = new DBHandler();
            var cmd = db.BuildCommand(command);
            cmd.Parameters.AddWithValue("@DossierNodeId", dossierNodeId);

            var scalar = db.ExecuteScalar(cmd);
            var result = scalar == null || scalar == DBNull.Value ? DateTime.MinValue : (DateTime) scalar;
            return result;
        }
    }
}
