/*
 * Stored in EsdhDossierBase, with nodeId as the column that links it to its NodeBase row. It holds
 * title, mail, lock, reply and forward, and audit columns; the two user names are computed in SQL
 * from the user table rather than stored.
 */
using System;
using PrivaVia.Database.Generic;
using PrivaVia.Utility;
using ProtoBuf;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// The dossier row shared by every kind of dossier; F2Dossier adds the F2 columns.
    /// </summary>
    [Serializable]
    [ProtoContract]
    [Relation("EsdhDossierBase", BaseTypeRelationColumn = "nodeId")]
    public abstract class DossierBase : NodeBase
    {
        public string Title { get; set; }
        public string Resume { get; set; }
        public string Comments { get; set; }
        public DateTime? DeadLine { get; set; }
        public DateTime? MailReceivedDate { get; set; }
        public DateTime? MailSendDate { get; set; }
        public DossierTypes DossierType { get; set; }
        public bool DocumentsLocked { get; set; }
        public bool DocumentsPermanentlyLocked { get; set; }
        public UnreadStatus Unread { get; set; }
        /// <summary>
        /// A nullable link to another dossier; null means there is none.
        /// </summary>
        public long? ReplyToDossier { get; set; }
        public long? ForwardOfDossier { get; set; }
        public string ExchangeEntryId { get; set; }
        public bool MailIsDigitallySigned { get; set; }
        public string OriginalTitle { get; set; }

        /// <summary>
        /// Maps to the CreatedBy column; only this id is stored, and CreatedByUserName is derived
        /// from it.
        /// </summary>
        [Mapping(ColumnName = "CreatedBy")]
        [NonUIProperty]
        public int CreatedByUserId { get; set; }

        /// <summary>
        /// Derived by SQL as the creating user's docTitle; isnull gives '' rather than NULL when no
        /// user row matches the id.
        /// </summary>
        [Mapping(Field.Derived, Sql = "isnull((select docTitle from [user] where userId=EsdhDossierBase.CreatedBy), '')")]
        [NonUIProperty]
        public string CreatedByUserName { get; set; }

        [NonUIProperty]
        public DateTime CreatedDate { get; set; }

        [NonUIProperty]
        public DateTime LastUpdated { get; set; }

        /// <summary>
        /// Maps to the LastUpdatedBy column; LastUpdatedByUserName is looked up from it.
        /// </summary>
        [Mapping(ColumnName = "LastUpdatedBy")]
        [NonUIProperty]
        public int LastUpdatedByUserId { get; set; }

        /// <summary>
        /// The same lookup as CreatedByUserName, keyed on LastUpdatedBy, with '' when no user
        /// matches.
        /// </summary>
        [Mapping(Field.Derived, Sql = "isnull((select docTitle from [user] where userId=EsdhDossierBase.LastUpdatedBy), '')")]
        [NonUIProperty]
        public string LastUpdatedByUserName { get; set; }

        /// <summary>
        /// Every dossier reports EsdhDossier; there is no setter, so subclasses keep it unless they
        /// override it.
        /// </summary>
        [NonUIProperty]
        public override NodeTypes NodeType { get => NodeTypes.EsdhDossier; }

        // Set to -1 on create, so the database numbers the dossier.
        [NonUIProperty]
        public long DossierNumber { get; set; }
    }
}
