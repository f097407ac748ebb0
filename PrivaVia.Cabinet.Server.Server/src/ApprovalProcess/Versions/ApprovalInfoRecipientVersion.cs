/*
 * Maps a row of ApprovalInfoRecipientVersion that records one info recipient within a step
 * version. The constructor copies only RecipientNodePartyId and leaves ApprovalStepVersion_Id at
 * 0. SetForeignKey must therefore be called with the owning step version's id before the row is
 * stored.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Castle;
using log4net;
using System.Data.SqlClient;
using CPort.Domain;

namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess.Versions
{
    [Relation("ApprovalInfoRecipientVersion")]
    public class ApprovalInfoRecipientVersion
    {
        [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement=true)]
        public long Id { get; protected set; }

        public long ApprovalStepVersion_Id { get; protected set; }

        public long RecipientNodePartyId { get; protected set; }

        public ApprovalInfoRecipientVersion()
        {
        }

        public ApprovalInfoRecipientVersion(ApprovalInfoRecipient recipient)
        {
            RecipientNodePartyId = recipient.RecipientNodePartyId;
        }

        /// <summary>
        /// Attaches this recipient to its step version. Nothing else sets ApprovalStepVersion_Id.
        /// </summary>
        public void SetForeignKey(long approvalStepVersion_Id)
        {
            ApprovalStepVersion_Id = approvalStepVersion_Id;
        }

        /// <summary>
        /// The DTO carries only the recipient party. The row Id and the step version key are not
        /// exposed.
        /// </summary>
        public ApprovalInfoRecipientDTO ToDto()
        {
            var dto = new ApprovalInfoRecipientDTO
                {
                    RecipientNodePartyId = RecipientNodePartyId,
                };
            
            return dto;
        }
    }
}
