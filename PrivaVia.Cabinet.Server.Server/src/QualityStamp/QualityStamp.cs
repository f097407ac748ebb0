/*
 * Persists a description and its creator against a case node, keyed by the node's own id instead
 * of a generated key. Every setter is protected, so after construction only the description can
 * change, through SetDescription.
 */
using PrivaVia.Database.Generic;
using System;

namespace PrivaVia.Cabinet.Server.Server.QualityStamp
{
    [Relation("QualityStamp")]
    public class QualityStamp
    {
        [Mapping(field:Field.PrimaryKey, PrimaryKeyAutoIncrement = false)]
        public long CaseNodeId { get; protected set; }

        public string Description { get; protected set; }
        public string CreatedBy { get; protected set; }

        [Mapping]
        public DateTime? CreatedDate { get; protected set; }


        public QualityStamp()
        {
        }

        /// <summary>
        /// Sets only the key, description and creator; CreatedDate stays null here.
        /// </summary>
        public QualityStamp(long caseNodeId, string description, string createdBy)
        {
            CaseNodeId = caseNodeId;
            Description = description;
            CreatedBy = createdBy;
        }

        public void SetDescription(string description)
        {
            Description = description;
        }
    }
}
