using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.SharedServices;
using static PrivaVia.Product.F2.Common.DossierLocation;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    /// <summary>
    /// The DossierLocation rows: where a dossier lies for a user or unit (docId): inbox, desktop,
    /// archive, bin, outbox, sent. SortDate orders the lists; Modified tells when the dossier last
    /// changed in that location.
    /// </summary>
    public class DossierLocationHandler
    {
        /// <summary> The locations a move takes the dossier out of; the archive and the bin are kept. </summary>
        private static readonly Locations[] WorkLocations = { Locations.Inbox, Locations.Desktop, Locations.Outbox, Locations.SentOrDone };

        private readonly DBHandler db = new DBHandler();

        private int Execute(string sql, params (string name, object value)[] parameters)
        {
            var cmd = db.BuildCommand(sql);
            foreach (var p in parameters)
                cmd.Parameters.AddWithValue(p.name, p.value ?? DBNull.Value);
            return db.ExecuteNonQuery(cmd);
        }

        private object Scalar(string sql, params (string name, object value)[] parameters)
        {
            var cmd = db.BuildCommand(sql);
            foreach (var p in parameters)
                cmd.Parameters.AddWithValue(p.name, p.value ?? DBNull.Value);
            return db.ExecuteScalar(cmd);
        }

        /// <summary> Puts the dossier in the location; MoveToTop gives an existing row a new sort date. </summary>
        public void CreateDossierLocation(long nodeId, int docId, Locations location, SortDateOperation sortDateOperation)
        {
            Execute(@"if exists (select 1 from DossierLocation WITH (UPDLOCK, HOLDLOCK) where nodeId = @nodeId and docId = @docId and location = @location)
  update DossierLocation set sortDate = case when @moveToTop = 1 then getdate() else sortDate end
  where nodeId = @nodeId and docId = @docId and location = @location
else
  insert into DossierLocation (nodeId, docId, location, sortDate, modified) values (@nodeId, @docId, @location, getdate(), getdate())",
                ("@nodeId", nodeId), ("@docId", docId), ("@location", (int)location), ("@moveToTop", sortDateOperation == SortDateOperation.MoveToTop));
        }

        public void DeleteDossierLocations(long nodeId, int docId, Locations location) =>
            Execute("delete from DossierLocation where nodeId = @nodeId and docId = @docId and location = @location",
                ("@nodeId", nodeId), ("@docId", docId), ("@location", (int)location));

        /// <summary> Takes the dossier out of the location for every user and unit. </summary>
        public void DeleteLocationForDossier(long dossierNodeId, Locations location) =>
            Execute("delete from DossierLocation where nodeId = @nodeId and location = @location", ("@nodeId", dossierNodeId), ("@location", (int)location));

        public void DeleteAllLocationsForDossier(long nodeId) =>
            Execute("delete from DossierLocation where nodeId = @nodeId", ("@nodeId", nodeId));

        public bool LocationExists(long dossierNodeId, int docId, Locations location) =>
            Scalar("select count(*) from DossierLocation where nodeId = @nodeId and docId = @docId and location = @location",
                ("@nodeId", dossierNodeId), ("@docId", docId), ("@location", (int)location)) is int count && count > 0;

        /// <summary> Whether a user or unit other than the accepted ones has the dossier in the location. </summary>
        public bool ExistsLocationForOtherDocId(long dossierNodeId, Locations location, IEnumerable<int> acceptedDocIds)
        {
            var cmd = db.BuildCommand("select docId from DossierLocation where nodeId = @nodeId and location = @location");
            cmd.Parameters.AddWithValue("@nodeId", dossierNodeId);
            cmd.Parameters.AddWithValue("@location", (int)location);
            var accepted = new HashSet<int>(acceptedDocIds);
            return db.SqlQuery(cmd).Tables[0].Rows.Cast<DataRow>().Any(row => !accepted.Contains(Convert.ToInt32(row["docId"])));
        }

        public void MarkLocationsAsModified(long nodeId, int docId, IEnumerable<Locations> locations)
        {
            foreach (var location in locations.Distinct())
                Execute("update DossierLocation set modified = getdate() where nodeId = @nodeId and docId = @docId and location = @location",
                    ("@nodeId", nodeId), ("@docId", docId), ("@location", (int)location));
        }

        /// <summary>
        /// Moves the dossier to the location: it leaves the other work locations (inbox, desktop,
        /// outbox, sent) and comes to the top of the new one and of the archive. Gives the
        /// locations that changed.
        /// </summary>
        public HashSet<Locations> MoveDossierLocation(long nodeId, int docId, Locations location)
        {
            var modified = new HashSet<Locations> { location };
            foreach (var other in WorkLocations.Where(l => l != location))
                if (LocationExists(nodeId, docId, other))
                {
                    DeleteDossierLocations(nodeId, docId, other);
                    modified.Add(other);
                }
            CreateDossierLocation(nodeId, docId, location, SortDateOperation.MoveToTop);
            if (location != Locations.Bin && location != Locations.Archive)
            {
                CreateDossierLocation(nodeId, docId, Locations.Archive, SortDateOperation.MoveToTop);
                modified.Add(Locations.Archive);
            }
            return modified;
        }

        /// <summary> When the list of the location last changed for the user or unit. </summary>
        public DateTime? GetDossierLocationsUpdated(int docId, Locations location) =>
            Scalar("select max(modified) from DossierLocation where docId = @docId and location = @location", ("@docId", docId), ("@location", (int)location)) as DateTime?;

        /// <summary> The user's locations that hold the dossier, each with its unread dossiers counted one past the limit. </summary>
        public DossierLocationStatusDTO GetDossiersLocationStatus(DossierLocationStatusArgs args, int docId)
        {
            var limit = F2GeneralServerAppSettings.DossierLocationStatusUnreadLimit.Value;
            var cmd = db.BuildCommand(@"select l.location, (select count(*) from (select top (@limit) o.nodeId from DossierLocation o
  where o.docId = @docId and o.location = l.location
  and exists (select 1 from F2DossierUnread u where u.dossierId = o.nodeId and u.docId = @docId and u.unread = 1)) x) as unread
from DossierLocation l where l.nodeId = @nodeId and l.docId = @docId");
            cmd.Parameters.AddWithValue("@limit", limit + 1);
            cmd.Parameters.AddWithValue("@docId", docId);
            cmd.Parameters.AddWithValue("@nodeId", args.DossierNodeId);
            return new DossierLocationStatusDTO
            {
                DossierNodeId = args.DossierNodeId,
                Locations = db.SqlQuery(cmd).Tables[0].Rows.Cast<DataRow>().Select(row => new DossierLocationStatusDTO.LocationStatus
                {
                    Location = (Locations)Convert.ToInt32(row["location"]),
                    NumberOfUnread = Math.Min(Convert.ToInt32(row["unread"]), limit),
                    NumberOfUnreadLimitExceded = Convert.ToInt32(row["unread"]) > limit
                }).ToList()
            };
        }
    }
}
