/*
 * Maps one F2ManagerDossier row, which ties a dossier node to a case node and a meeting with a
 * deviation value; F2ManagerDossierHandler reads, saves and deletes these rows.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.F2Manager;
using System;

namespace PrivaVia.Cabinet.Server.Server.F2Manager
{
    [Relation("F2ManagerDossier")]
    public class F2ManagerDossier
    {
        [Mapping(field: Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }
        public long CaseNodeId { get; set; }
        public long DossierNodeId { get; set; }
        public long MeetingId { get; set; }
        public DeviationEnum Deviation { get; set; }
        public DateTime LastUpdated { get; set; }
        public int LastUpdatedBy { get; set; }
        public bool Deleted { get; set; }
        public DateTime? DeletionDate { get; set; }
    }
}
