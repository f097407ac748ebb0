/*
 * Models a chat or note attached to a parent node, with static events that other code raises and
 * observes on create, update, delete and push-service updates. Most properties are derived: their
 * SQL fragments compute the last entry, the participant titles, the read and mute state and the
 * enclosing case for the querying user. They rely on the aliases chat, parentNode and LastEntry
 * and the parameters @myDocIdsAsXml and @userDocId, which any loading query has to supply. A few
 * properties are computed in C# from those values, such as the read state and the parent kind.
 * Equality and identifier methods let collection views detect when a loaded chat has changed.
 */
using System;
using System.Reflection;
using PrivaVia.Database.Generic;
using PrivaVia.Utility;
using Newtonsoft.Json;
using ProtoBuf;

namespace PrivaVia.Product.F2.Common
{
    [Serializable]
    [Relation("Chat")]
    public class F2Chat : GenericBase, ICollectionViewItemIdentifier
    {
        /// <summary>
        /// Shared signature for the three static chat events; subscribers get the chat id, the
        /// dossier node id and whether the change came from a preview.
        /// </summary>
        public delegate void F2ChatEventHandler(object sender, F2ChatEventArgs e);

        /// <summary>
        /// Static, so a handler added here receives events for every chat in the process until it
        /// is removed.
        /// </summary>
        public static event F2ChatEventHandler ChatCreated;
        public static event F2ChatEventHandler ChatUpdated;
        public static event F2ChatEventHandler ChatDeleted;

        /// <summary>
        /// Payload for ChatCreated, ChatUpdated and ChatDeleted; the setters are protected, so
        /// values are fixed by the constructor or a subclass.
        /// </summary>
        public class F2ChatEventArgs
        {
            public long ChatId { get; protected set; }
            public long DossierNodeId { get; protected set; }
            public bool IsFromPreview { get; protected set; }

            public F2ChatEventArgs(long chatId, long dossierNodeId, bool isFromPreview)
            {
                ChatId = chatId;
                DossierNodeId = dossierNodeId;
                IsFromPreview = isFromPreview;
            }
        }

        /// <summary>
        /// Raises ChatCreated only when at least one handler is attached; with none it does
        /// nothing.
        /// </summary>
        public static void DoChatCreated(object sender, F2ChatEventArgs e)
        {
            ChatCreated?.Invoke(sender, e);
        }

        public static void DoChatUpdated(object sender, F2ChatEventArgs e)
        {
            ChatUpdated?.Invoke(sender, e);
        }

        public static void DoChatDeleted(object sender, F2ChatEventArgs e)
        {
            ChatDeleted?.Invoke(sender, e);
        }

        /// <summary>
        /// Plain constructor-filled holder for a summary of a chat's latest entry, its parent and
        /// the current user's read state.
        /// </summary>
        public class ChatDetails
        {
            public bool ParentIsCase { get; set; }
            public long ParentNodeId { get; set; }
            public DateTime LastEntryTimeStamp { get; set; }
            public bool IsNote { get; set; }
            public string LastEntryCreator { get; set; }
            public string LastEntryText { get; set; }
            public bool SeenByCurrentUser { get; set; }
            public string ChatTitle { get; set; }

            public ChatDetails(bool parentIsCase, long parentNodeId, DateTime lastEntryTimeStamp, bool isNote, string lastEntryCreator, string lastEntryText, bool seenByCurrentUser, string chatTitle)
            {
                ParentIsCase = parentIsCase;
                ParentNodeId = parentNodeId;
                LastEntryTimeStamp = lastEntryTimeStamp;
                IsNote = isNote;
                LastEntryCreator = lastEntryCreator;
                LastEntryText = lastEntryText;
                SeenByCurrentUser = seenByCurrentUser;
                ChatTitle = chatTitle;
            }
        }

        /// <summary>
        /// Carries only the parent node and whether it is a case, with no chat id, so handlers of
        /// ChatUpdatedFromPushService can react per parent rather than per chat.
        /// </summary>
        public class F2ChatUpdatedFromPushServiceArgs
        {
            public bool ParentIsCase { get; set; }
            public long ParentNodeId { get; set; }

            public F2ChatUpdatedFromPushServiceArgs(bool parentIsCase, long parentNodeId)
            {
                ParentIsCase = parentIsCase;
                ParentNodeId = parentNodeId;
            }
        }

        public delegate void F2ChatEventFromPushServiceHandler(object sender, F2ChatUpdatedFromPushServiceArgs e);

        public static event F2ChatEventFromPushServiceHandler ChatUpdatedFromPushService;

        public static void DoChatUpdatedFromPushService(object sender, F2ChatUpdatedFromPushServiceArgs e)
        {
            ChatUpdatedFromPushService?.Invoke(sender, e);
        }

        [NonUIProperty]
        [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
        [Protobuf]
        [Version(1, 0)]
        public long Id { get; set; }

        /// <summary>
        /// Held in C# as ParentNodeId but stored in the DossierId column, which the SQL of
        /// ParentNodeType and NodeIsLocked reads directly.
        /// </summary>
        [Mapping(ColumnName = "DossierId")]
        [Version(1, 0)]
        public long ParentNodeId { get; set; }

        /// <summary>
        /// When the parent node's type is 14 the title comes from the EsdhDossierBase row of that
        /// node; for any other type it is null.
        /// </summary>
        [Mapping(Field.Derived, Sql = @"
case when parentNode.nodeType = 14 then 
  (select EsdhDossierBase.title from EsdhDossierBase where EsdhDossierBase.nodeId = parentNode.id)
else
  null 
end")]
        [Version(1, 0)]
        public string DossierTitle { get; set; }

        [Version(1, 0)]
        public string Title { get; set; }

        /// <summary>
        /// First 1000 characters of the last entry's text; under an _SC collation SUBSTRING counts
        /// a surrogate pair as one character, so the cut does not split one.
        /// </summary>
        [Mapping(Field.Derived, Sql = "SUBSTRING(LastEntry.Text COLLATE Latin1_General_100_CI_AI_SC,1,1000)")]
        [Protobuf]
        [Version(1, 0)]
        public string Description { get; set; }

        [Mapping(Field.Derived, Sql = "LastEntry.Id")]
        [Version(1, 0)]
        public long LatestEntryId { get; set; }

        [Version(1, 0)]
        public enum F2ChatTypes
        {
            Chat,
            Note,
            NotApproved,
            Anonymous
        }

        [Protobuf]
        [Version(1, 0)]
        public bool Expires { get; set; }

        /// <summary>
        /// Reads the seen flag of the participant rows matching any of the current user's doc ids
        /// in the XML list; ORDER BY seen puts 0 first, so if rows with seen 1 and 0 both exist the
        /// result is false and the chat counts as unseen.
        /// </summary>
        [Mapping(Field.Derived, Sql = "select top 1 seen from chatParticipants where chatId = chat.Id and (userDocId in (SELECT T.C.value('@id', 'Int') id FROM @myDocIdsAsXml.nodes('/List/Value') T(C))) ORDER BY seen")]
        [Protobuf]
        [Version(1, 0)]
        public bool SeenByCurrentUser { get; set; }

        /// <summary>
        /// Yields 1 when at least one participant row matches one of the current user's doc ids,
        /// and no row otherwise.
        /// </summary>
        [Mapping(Field.Derived, Sql = "select top 1 1 from chatParticipants where chatId = chat.Id and (userDocId in (SELECT T.C.value('@id', 'Int') id FROM @myDocIdsAsXml.nodes('/List/Value') T(C)))")]
        [Protobuf]
        [Version(1, 0)]
        public bool IsChatParticipant { get; set; }

        [Mapping(Field.Derived, Sql = @"SELECT CASE WHEN MuteEndDate > GETDATE() THEN 1 ELSE 0 END
                                    FROM (select top 1 MuteEndDate from chatParticipants where chatId = chat.Id and userDocId = @userDocId) as t")]
        [Protobuf]
        [Version(1, 0)]
        public bool Muted { get; set; }

        [Mapping(Field.Derived, Sql = "LastEntry.TimeStamp")]
        [Protobuf]
        [Version(1, 0)]
        public DateTime LastEntriesDateTime { get; set; }

        [Mapping(Field.Derived, Sql = "LastEntry.ChatEntryCreator")]
        [Protobuf]
        [Version(1, 0)]
        public string LastEntriesChatParticipant { get; set; }

        [Mapping(Field.Derived, Sql = "LastEntry.UserDocId")]
        public int LastEntriesChatParticipantDocId { get; set; }

        [Mapping(Field.Derived, Sql = @"SELECT stuff((
	                                    select TOP 7 ', ' + 
	                                      CASE
	                                        WHEN [user].DocTitle is not null
	                                          THEN
		                                          CASE WHEN [user].initials is null OR RTRIM([user].initials) = '' THEN dbo.GetInitialsFromName([user].DocTitle)
			                                             ELSE [user].initials
		                                          END
	                                        ELSE
	                                          CASE WHEN [Organization].initials is null OR RTRIM([Organization].initials) = '' THEN dbo.GetInitialsFromName([Organization].DocTitle)
			                                           ELSE [Organization].initials
		                                      END
	                                      END
	                                    from
		                                    ((select TOP 7 UserDocId, Max(TimeStamp) as TimeStamp from ChatEntry where ChatEntry.ChatId = Chat.Id group by UserDocId
		                                        union
		                                      select TOP 7 UserDocId, null as TimeStamp from ChatParticipants where ChatParticipants.ChatId=Chat.Id AND UserDocId not in (select UserDocId from ChatEntry where ChatId = Chat.Id)) t
		                                      left join [User] on t.UserDocId = userId
                                          left join [Organization] on t.UserDocId = organizationId)
                                        where UserDocId <> @userDocId
                                        order by TimeStamp desc
                                    FOR XML PATH('')), 1, 2, '') as ParticipantsAsTitle")]
        [Protobuf]
        [Version(1, 0)]
        public string ParticipantsAsTitleBackingField { get; set; }

        /// <summary>
        /// Shows full names when there is just one other party and initials otherwise: a backing
        /// value 'AB' returns ChatParticipantDocTitles, while 'ab, cd' becomes 'AB, CD'. A null
        /// backing value yields null and an empty one yields an empty string.
        /// </summary>
        [Mapping(Field.Derived)]
        [Version(2, 0)]
        public string ParticipantsAsTitle => !string.IsNullOrEmpty(ParticipantsAsTitleBackingField) && ParticipantsAsTitleBackingField.Split(',').Length == 1 ? ChatParticipantDocTitles : ParticipantsAsTitleBackingField?.ToUpper();

        [Mapping(Field.Derived, Sql = "SELECT COUNT(*) FROM ChatParticipants WHERE ChatId = chat.Id")]
        [Protobuf]
        [Version(1, 0)]
        public int NumberOfChatParticipants { get; set; }

        /// <summary>
        /// Same selection and order as ParticipantsAsTitleBackingField, but each piece is the
        /// user's title or else the organization's title.
        /// </summary>
        [Mapping(Field.Derived, Sql = @"SELECT stuff((
	                                    select TOP 7 ', ' + 
                                        CASE
	                                        WHEN [User].docTitle is not null THEN [User].docTitle
	                                        ELSE Organization.docTitle
	                                      END
	                                    from
		                                    ((select TOP 7 UserDocId, Max(TimeStamp) as TimeStamp from ChatEntry where ChatEntry.ChatId = Chat.Id group by UserDocId
		                                        union
		                                      select TOP 7 UserDocId, null as TimeStamp from ChatParticipants where ChatParticipants.ChatId=Chat.Id AND UserDocId not in (select UserDocId from ChatEntry where ChatId = Chat.Id)) t
		                                      left join [User] on t.UserDocId = userId
                                          left join Organization on t.UserDocId = organizationId)
                                        where UserDocId <> @userDocId
                                        order by TimeStamp desc
                                    FOR XML PATH('')), 1, 2, '') as ChatParticipantDocTitles")]
        [Protobuf]
        [Version(1, 0)]
        public string ChatParticipantDocTitles { get; set; }

        [Protobuf]
        [Version(1, 0)]
        public int CreatedByDocId { get; set; }

        [Mapping(Field.Derived)]
        [Protobuf]
        [Version(1, 0)]
        public bool IsNote => Type == F2ChatTypes.Note;

        [Protobuf]
        [Version(1, 0)]
        public F2ChatTypes Type { get; set; }

        /// <summary>
        /// Loaded from the node table through the DossierId column; the default constructor sets it
        /// to EsdhDossier, so ParentIsDossier holds for a new chat before any load.
        /// </summary>
        [Mapping(Field.Derived, Sql = "select nodeType from node where id = DossierId")]
        [Protobuf]
        [Version(1, 0)]
        public NodeTypes ParentNodeType { get; set; }

        [Mapping(Field.Derived)]
        [Protobuf]
        [Version(1, 0)]
        public bool ParentIsDossier
        {
            get
            {
                return this.ParentNodeType == NodeTypes.EsdhDossier;
            }
        }

        [Mapping(Field.Derived)]
        [Protobuf]
        [Version(1, 0)]
        public bool ParentIsCase
        {
            get
            {
                return this.ParentNodeType == NodeTypes.EsdhCase;
            }
        }

        /// <summary>
        /// Only Read or Unread come from here; WaitingForResponse is never produced by this
        /// property.
        /// </summary>
        [Mapping(Field.Derived)]
        [Protobuf]
        [Version(1, 0)]
        public F2ChatReadState CurrentReadState
        {
            get
            {
                return SeenByCurrentUser ? F2ChatReadState.Read : F2ChatReadState.Unread;
            }
        }

        /// <summary>
        /// When the parent node's type is 14 the case is the EsdhCaseBase row keyed by the parent's
        /// own parent; for any other type the parent node id itself is returned, without checking
        /// that it is a case.
        /// </summary>
        [Mapping(Field.Derived, Sql = @"
(case when parentNode.nodetype = 14 then
  (select ecb.nodeId from EsdhCaseBase ecb where ecb.nodeid = parentNode.Parentid)
else
  (select parentNode.id) END )
    ")]
        [Protobuf]
        [Version(1, 0)]
        public long? CaseNodeId { get; set; }

        /// <summary>
        /// Same parent-or-grandparent choice as CaseNodeId, reading the number from F2Case; it is
        /// null when no F2Case row matches.
        /// </summary>
        [Mapping(Field.Derived, Sql = @"
(case when parentNode.nodetype = 14 then
  (select F2Case.F2CaseNumber from F2Case where F2Case.nodeId = parentNode.Parentid)
else
  (select F2Case.F2CaseNumber from F2Case where F2Case.nodeId = parentNode.id) END )
    ")]
        [Protobuf]
        [Version(1, 0)]
        public string CaseNumber { get; set; }

        /// <summary>
        /// Same choice again, reading the title from EsdhCaseBase, so it is null when the chosen
        /// node has no such row.
        /// </summary>
        [Mapping(Field.Derived, Sql = @"
(case when parentNode.nodetype = 14 then
  (select ecb.title from EsdhCaseBase ecb where ecb.nodeId = parentNode.Parentid)
else
  (select ecb.title from EsdhCaseBase ecb where ecb.nodeId = parentNode.id) END )
    ")]
        [Protobuf]
        [Version(1, 0)]
        public string CaseTitle { get; set; }

        /// <summary>
        /// 1 when a NodeLock row exists for the chat's DossierId, and no row otherwise.
        /// </summary>
        [NonUIProperty]
        [Mapping(Field.Derived, Sql = "select 1 from NodeLock where NodeId = Chat.DossierId")]
        [Protobuf(AsReference = true)]
        [Version(1, 0)]
        public bool NodeIsLocked { get; set; }

        public F2Chat()
            : base()
        {
            ParentNodeType = NodeTypes.EsdhDossier;
        }

        /// <summary>
        /// Expires is set only for the Chat type, so notes and the other types start without
        /// expiry; the new chat starts as seen, so CurrentReadState reports Read until it is
        /// reloaded.
        /// </summary>
        public F2Chat(long dossierId, int createdByDocId, F2ChatTypes type)
            : this()
        {
            ParentNodeId = dossierId;
            Expires = type == F2ChatTypes.Chat;
            CreatedByDocId = createdByDocId;
            Type = type;
            SeenByCurrentUser = true;
        }

        /// <summary>
        /// Property list gathered once per type, so CopyAllFrom does not repeat the reflection
        /// lookup on every copy.
        /// </summary>
        private static readonly PropertyInfo[] PropertyInfo = typeof(F2Chat).GetProperties();

        public void CopyAllFrom(F2Chat copyFrom)
        {
            ReflectionHelper.MapProperties(copyFrom, this, typeof(F2Chat),
                                           PropertyInfo);
        }

        /// <summary>
        /// Two loads of the same chat differ once a new entry moves LastEntriesDateTime, or once
        /// the title, the seen flag or the expiry flag changes; other fields are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            var otherNode = obj as F2Chat;
            if (otherNode == null) { return false; }

            return Id == otherNode.Id &&
                   LastEntriesDateTime == otherNode.LastEntriesDateTime &&
                   Title == otherNode.Title &&
                   SeenByCurrentUser == otherNode.SeenByCurrentUser &&
                   Expires == otherNode.Expires;
        }

        /// <summary>
        /// Uses Id alone, which stays consistent with Equals because equal chats always share an
        /// Id.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Identity for collection views is the Id hash, while AreEqual decides whether the item
        /// with that identity has changed.
        /// </summary>
        public int GetIdentifier()
        {
            return Id.GetHashCode();
        }

        public bool AreEqual(ICollectionViewItemIdentifier obj)
        {
            return Equals(obj);
        }

        [Version(1, 0)]
        public enum F2ChatReadState
        {
            Read,
            Unread,
            WaitingForResponse
        }
    }
}
