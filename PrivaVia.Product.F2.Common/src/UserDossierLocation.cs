/*
 * Maps a row of the UserDossierLocation table that ties a user document to a dossier node, with
 * location flags and a title filled in by SQL subqueries.
 */
using System;
using PrivaVia.Database.Generic;

namespace PrivaVia.Product.F2.Common
{
    [Relation("UserDossierLocation")]
    [Serializable]
    public class UserDossierLocation
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public int Id { get; set; }
        public int DocId { get; set; }
        public long NodeId { get; set; }

        /// <summary>
        /// The subquery yields 1 when a DossierLocation row with the same node and doc has location
        /// 1; the next two flags use locations 2 and 3 the same way.
        /// </summary>
        [Mapping(Field.Derived, Sql = "SELECT 1 DossierInInbox FROM DossierLocation WHERE nodeId = UserDossierLocation.NodeID and docId = UserDossierLocation.docId and location=1")]
        public bool DossierInInbox { get; set; }

        [Mapping(Field.Derived, Sql = "SELECT 1 DossierOnDesktop FROM DossierLocation WHERE nodeId = UserDossierLocation.NodeID and docId = UserDossierLocation.docId and location=2")]
        public bool DossierOnDesktop { get; set; }

        [Mapping(Field.Derived, Sql = "SELECT 1 DossierInArchive FROM DossierLocation WHERE nodeId = UserDossierLocation.NodeID and docId = UserDossierLocation.docId and location=3")]
        public bool DossierInArchive { get; set; }

        public DateTime? Deadline { get; set; }

        /// <summary>
        /// Taken from the title of the Doc row whose id equals DocId.
        /// </summary>
        [Mapping(Field.Derived, Sql = "SELECT TOP 1 docTitle FROM Doc WHERE Doc.id = UserDossierLocation.docId")]
        public string Name { get; set; }

        public int? Flag { get; set; }
        public DateTime LastUpdated { get; set; }
        public int LastUpdatedByUserId { get; set; }
    }
}
