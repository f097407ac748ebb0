/*
 * Maps a row of the ChatEntry relation to a chat message, with the author name, writer name and
 * picture flag filled by subqueries. It also gives the message value equality and an identifier
 * for collection views. Equality compares Id, ChatId, UserDocId, Text and TimeStamp, while hashing
 * and GetIdentifier use Id alone, so equal entries always share a hash.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Utility;
using System;

namespace PrivaVia.Product.F2.Common
{
    [Relation("ChatEntry")]
    public class F2ChatEntry : ICollectionViewItemIdentifier
    {
        #region Mapped fields

        [NonUIProperty]
        [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
        public int Id { get; set; }

        public long ChatId { get; set; }

        public int UserDocId { get; set; }

        [Mapping(Field.Derived, Sql = "select top 1 doctitle from [user] where [user].userid = ChatEntry.UserDocId")]
        public string UserName { get; set; }

        public int? WrittenByUserStaffId { get; set; }

        [Mapping(Field.Derived, Sql = "select top 1 doctitle from [user] where [user].StaffId = ChatEntry.WrittenByUserStaffId")]
        public string WrittenByUserName { get; set; }

        public string Text { get; set; }

        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// The subquery yields 1 when a party picture exists for the user, and IgnoreForUpdate
        /// keeps this flag out of updates.
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "SELECT TOP 1 1 FROM PartyPicture WHERE PartyDocId = ChatEntry.UserDocId")]
        public bool UserHasPartyPicture { get; set; }

        #endregion

        public F2ChatEntry()
        {
        }

        /// <summary>
        /// Id stays 0 here, since the key auto-increments when the row is saved.
        /// </summary>
        public F2ChatEntry(string text, long chatId, int userDocId, string userName = null)
        {
            Text = text;
            ChatId = chatId;
            UserDocId = userDocId;
            UserName = userName;
            // The timestamp uses local time, not UTC.
            TimeStamp = DateTime.Now;
        }

        public override bool Equals(object obj)
        {
            F2ChatEntry entry = obj as F2ChatEntry;

            if (entry == null) return false;

            // Two unsaved entries, both with Id 0, still differ when their text or timestamp
            // differ.
            return
                Id == entry.Id &&
                ChatId == entry.ChatId &&
                UserDocId == entry.UserDocId &&
                Text == entry.Text &&
                TimeStamp == entry.TimeStamp;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public int GetIdentifier()
        {
            return Id.GetHashCode();
        }

        public bool AreEqual(ICollectionViewItemIdentifier obj)
        {
            // Any identifier that is not an F2ChatEntry compares false.
            return Equals(obj);
        }
    }
}
