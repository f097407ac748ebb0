using System;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.NgDP;

namespace PrivaVia.Cabinet.Server.Server.NgDP
{
    /// <summary>
    /// One dispatch of a dossier to digital post: the MessageUuid sent in the command, and the
    /// TransmissionId and status that the receipts report back.
    /// </summary>
    [Relation("NgDPDispatchItem")]
    public class NgDPDispatchItem
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }

        public long DossierNodeId { get; set; }

        public Guid MessageUuid { get; set; }

        public Guid? TransmissionId { get; set; }

        public NgDPDispatchStatus Status { get; set; }

        public DateTime TimeStamp { get; set; }

        public DateTime? StatusLatestAcquired { get; set; }

        public DateTime? AcceptedByDigitalMailDate { get; set; }

        public string ErrorMessage { get; set; }

        public NgDPDispatchInfoDTO ToDTO(DateTime now) =>
            new NgDPDispatchInfoDTO(AcceptedByDigitalMailDate, ErrorMessage, (Product.F2.Common.NgDP.NgDPDispatchStatus)Status, StatusLatestAcquired ?? now, TimeStamp);
    }
}
