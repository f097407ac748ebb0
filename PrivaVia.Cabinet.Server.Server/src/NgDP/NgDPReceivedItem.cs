/*
 * Stores one received digital-mail message per dossier: its message UUID, the memo XML and whether
 * a reply is allowed. The handler creates items, looks them up by dossier and checks whether a
 * UUID already exists, all through a generic database handler.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server.NgDP.Interfaces;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.NgDP
{
    public class NgDPReceivedItem
    {
        /// <summary>
        /// The database assigns Id on insert; the four-argument constructor leaves it at 0.
        /// </summary>
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }
        public long DossierNodeId { get; protected set; }
        public Guid MessageUuid { get; protected set; }
        public string MemoXml { get; protected set; }
        public bool CanReply { get; protected set; }

        /// <summary>
        /// The persistence layer uses this to build objects from rows; new items use the
        /// four-argument constructor.
        /// </summary>
        [Obsolete("For persistence only.")]
        public NgDPReceivedItem() { }
        public NgDPReceivedItem(long dossierNodeId, Guid messageUuid, string memoXml, bool canReply)
        {
            DossierNodeId = dossierNodeId;
            MessageUuid = messageUuid;
            MemoXml = memoXml;
            CanReply = canReply;
        }
    }

    public class NgDPReceivedItemHandler: INgDPReceivedItemHandler
    {
        protected GenericHandler<NgDPReceivedItem> Handler { get; } = new GenericHandler<NgDPReceivedItem>();

        public long Create(NgDPReceivedItem receivedItem) => (long)Handler.Create(receivedItem);

        /// <summary>
        /// Returns null when no row matches the dossier.
        /// </summary>
        public NgDPReceivedItem Get(long dossierNodeId) => Handler.ReadSingleNullable("DossierNodeId = @param1", dossierNodeId);

        public bool Exists(Guid messageUuid)
        {
            var arguments = new Dictionary<string, object>
            {
                {"@messageUuid", messageUuid}
            };
            // Any match count above zero means the message is already recorded.
            var count = Handler.ExistsWhere("MessageUuid = @messageUuid", arguments);
            return count > 0;
        }
    }
}
