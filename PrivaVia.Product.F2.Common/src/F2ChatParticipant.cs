/*
 * Maps one row of ChatParticipants, linking a chat to a party by doc id, with per-party seen,
 * last-seen entry and mute data. Name, activity and presence come from the attached ChatParty.
 * Every constructor runs the parameterless one, which turns on dossier write access.
 */
using System;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Utility;
using ProtoBuf;

namespace PrivaVia.Product.F2.Common
{
    [Relation("ChatParticipants")]
    public class F2ChatParticipant : ICollectionViewItemIdentifier
    {
        [NonUIProperty]
        [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
        [Protobuf]
        [Version(1, 0)]
        public long Id { get; set; }

        [Protobuf]
        [Version(1, 0)]
        public long ChatId { get; set; }

        [Protobuf]
        [Version(1, 0)]
        public int UserDocId { get; set; }

        [Protobuf]
        [Version(1, 0)]
        public bool Seen { get; set; }

        [Protobuf]
        [Version(1, 0)]
        public DateTime? ChatSeenDate { get; set; }

        [Protobuf]
        [Version(1, 0)]
        public long? LatestSeenChatEntryId { get; set; }

        [Protobuf]
        [Version(1, 0)]
        public DateTime? MuteEndDate { get; set; }

        /// <summary>
        /// True only when MuteEndDate matches DateTime.MaxValue to the second; a value that differs
        /// from it only below one second still counts, and null gives false.
        /// </summary>
        [Mapping(Field.Derived)]
        [Protobuf]
        [Version(1, 0)]
        public bool MutedIndefinitely => DateTimeMaxEqualsDate(MuteEndDate);

        [Mapping(Field.Derived)]
        [Protobuf]
        [Version(1, 0)]
        public string UserName => this.Party.DisplayTitle;

        [Mapping(Field.Derived)]
        [Protobuf(AsReference = true)]
        [Version(1, 0)]
        public ChatParty Party { get; set; }

        [Mapping(Field.Derived)]
        [Protobuf]
        [Version(1, 0)]
        public bool IsActive => this.Party.Active;

        [Mapping(Field.Derived)]
        [Protobuf]
        [Version(2, 2)]
        public bool GiveParticipantDossierWriteAccess { get; set; }

        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "SELECT TOP 1 1 FROM PartyPicture WHERE PartyDocId = UserDocId")]
        [Protobuf]
        [Version(2, 21)]
        public bool HasPartyPicture { get; set; }

        /// <summary>
        /// Every other constructor chains here, so new participants get dossier write access unless
        /// a caller clears it.
        /// </summary>
        public F2ChatParticipant() : base() => GiveParticipantDossierWriteAccess = true;

        public F2ChatParticipant(long chatId, int userDocId) : this()
        {
            ChatId = chatId;
            UserDocId = userDocId;
        }

        public F2ChatParticipant(ChatParty party) : this()
        {
            // A party without a DocId leaves UserDocId at 0 while Party is still set.
            if (party != null && party.DocId.HasValue) UserDocId = party.DocId.Value;
            Party = party;
        }

        public F2ChatParticipant(EsdhParty party) : this(new ChatParty(party))
        {
        }
        
        /// <summary>
        /// Besides the ids and seen state it compares the parties' online and out-of-office flags,
        /// so a presence change alone makes two loads unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var otherNode = obj as F2ChatParticipant;
            if (otherNode == null) { return false; }

            return ChatId == otherNode.ChatId
                && UserDocId == otherNode.UserDocId 
                && Seen == otherNode.Seen
                && UserName == otherNode.UserName 
                && this.Party.Online == otherNode.Party.Online
                && this.Party.OutOfOfficeEnabled == otherNode.Party.OutOfOfficeEnabled;
        }

        /// <summary>
        /// Hashes ChatId and UserDocId joined as text, for example '5_42'; participants equal under
        /// Equals share both values, so they hash alike.
        /// </summary>
        public override int GetHashCode() => $"{ChatId.GetHashCode()}_{UserDocId.GetHashCode()}".GetHashCode();

        private bool DateTimeMaxEqualsDate(DateTime? val)
        {
            if (!val.HasValue) return false;

            var date = val.Value;
            var maxDate = DateTime.MaxValue;

            return maxDate.Date == date.Date && maxDate.Hour == date.Hour && maxDate.Minute == date.Minute && maxDate.Second == date.Second;
        }

        /// <summary>
        /// Identity uses UserDocId and the row Id, unlike GetHashCode, which uses ChatId.
        /// </summary>
        public int GetIdentifier() => $"{this.UserDocId.GetHashCode()}_{this.Id.GetHashCode()}".GetHashCode();

        public bool AreEqual(ICollectionViewItemIdentifier obj) => this.Equals(obj);
    }
}
