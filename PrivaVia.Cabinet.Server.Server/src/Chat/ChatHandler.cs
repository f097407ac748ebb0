/*
 * Reads and writes chats and notes through two generic handlers, one for chats and one for
 * entries. Every chat read goes through GetCustomReadSql, which puts the parent-node join and an
 * OUTER APPLY for the newest entry in front of any caller join. It also binds the current user's
 * id and the ids of the user's active job units as an XML list. Sorting by LastEntry.TimeStamp and
 * the MyDocIds filter depend on these joins and parameters. Writes raise a created, updated or
 * deleted domain event after the database change. Deletion removes participants and entries before
 * the chat row.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.LoggingProvider;
using PrivaVia.Cabinet.Server.Server.Chat.DomainEvents;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common3_5;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.Chat
{
  /// <summary>
  /// Reads and writes chats and notes. Every read joins the parent node and the latest entry, and
  /// carries the current user's doc ids, which the derived columns of F2Chat use.
  /// </summary>
  public class ChatHandler : NotificationReceiver
  {
    /// <summary>
    /// Whether the notes of a dossier come along with its chats.
    /// </summary>
    public enum DossierNoteMode
    {
      excludeDossierNotes,
      includeAllDossierNotes
    }

    /// <summary>
    /// The OUTER APPLY takes at most one entry, the newest by TimeStamp with the higher Id breaking
    /// ties, so a chat with no entries still appears with null LastEntry columns; the INNER JOIN
    /// drops any chat whose DossierId has no Node row.
    /// </summary>
    private const string Joins = @"INNER JOIN [Node] parentNode ON parentNode.id = [Chat].DossierId
OUTER APPLY (SELECT TOP 1 ce.Id, ce.Text, ce.TimeStamp, ce.UserDocId, u.DocTitle AS ChatEntryCreator
  FROM ChatEntry ce LEFT JOIN [User] u ON u.userId = ce.UserDocId
  WHERE ce.ChatId = [Chat].Id ORDER BY ce.TimeStamp DESC, ce.Id DESC) LastEntry";

    private const string MyDocIds = "(SELECT T.C.value('@id', 'Int') id FROM @myDocIdsAsXml.nodes('/List/Value') T(C))";

    /// <summary>
    /// Resolved from the container on each access, so the two properties below follow whatever
    /// context is current at the time.
    /// </summary>
    public ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
    private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
    private EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;

    private readonly GenericHandler<F2Chat> Handler;
    private readonly GenericHandler<F2ChatEntry> EntryHandler;

    public ChatHandler()
    {
      // This instance is passed as the chat handler's receiver, and its logging provider is bound
      // to the user current at construction; EntryHandler gets neither.
      Handler = new GenericHandler<F2Chat>(this, LoggingProviderFactory.Construct(GenericHandler<F2Chat>.GetRelationName(typeof(F2Chat)), CurrentUserInfo));
      EntryHandler = new GenericHandler<F2ChatEntry>();
    }

    public override void GetCustomReadSql(ref string joinSql, ref string whereClause, ref Dictionary<string, object> cmdParams, ref string preSelect)
    {
      // These joins come first and a caller's join text follows after a newline, so caller SQL can
      // refer to parentNode and LastEntry.
      joinSql = string.IsNullOrWhiteSpace(joinSql) ? Joins : Joins + "\n" + joinSql;
      var userDocId = CurrentUserInformation.CurrentUserId;
      cmdParams["@userDocId"] = userDocId;
      // Example: user 42 with active job memberships in units 7 and 9 gives the list 7, 9, 42;
      // inactive or non-job memberships are left out.
      cmdParams["@myDocIdsAsXml"] = Database.Utility.BuildIdListXmlParameter(
        CurrentUserInfo.Memberships.Where(m => m.IsJob && m.IsActive).Select(m => m.OrgId).Append(userDocId));
    }

    /// <summary>
    /// With checkExpire a new chat expires only when the setting says so; notes never expire.
    /// </summary>
    public void CreateChat(F2Chat chat, bool checkExpire)
    {
      // When checkExpire is false, the Expires value the caller set is kept unchanged.
      if (checkExpire)
        chat.Expires = chat.Type == F2Chat.F2ChatTypes.Chat && ChatService.SetNewChatsToExpireAutomatically;
      Handler.Create(chat);
      // Raised after Create, so event handlers see the chat with its new id.
      PrivaVia.Utility.DomainEvents.Raise(new ChatCreatedDomainEvent(CurrentUserInfo, chat));
    }

    /// <summary>
    /// Creates a chat written by the current user with one entry and the given participants.
    /// </summary>
    public F2Chat CreateChatWithSingleEntry(long parentNodeId, F2Chat.F2ChatTypes type, string text, HashSet<int> participantDocIds, bool addToInboxes)
    {
      var userDocId = CurrentUserInformation.CurrentUserId;
      var chat = new F2Chat(parentNodeId, userDocId, type);
      CreateChat(chat, checkExpire: true);
      // Participants are built after CreateChat because they need chat.Id; an empty set skips the
      // participant handler entirely.
      var participants = participantDocIds.Select(docId => new F2ChatParticipant(chat.Id, docId)).ToList();
      if (participants.Any())
        new ChatParticipantHandler().AddChatParticipantsToNewChat(chat, participants, checkPartyAccess: false, skipCreationOfDossierLocation: !addToInboxes);
      new ChatEntryHandler().Create(new F2ChatEntry(text, chat.Id, userDocId));
      // Read again so the result carries the derived columns and LastEntry that only the custom
      // read provides.
      return GetChat(chat.Id);
    }

    public F2Chat GetChat(long chatId, bool useLock = false)
    {
      // Reads at most one row; useLock is passed through to the read, and Delete sets it.
      return Handler.Read("[Chat].Id = @chatId", new Dictionary<string, object> { { "@chatId", chatId } }, 1, null, useLock: useLock).FirstOrDefault();
    }

    public List<F2ChatEntry> GetChatEntries(long chatId)
    {
      // Oldest entry first, with Id breaking ties, so FirstOrDefault in Delete is the earliest
      // entry.
      return EntryHandler.Read("ChatId = @chatId", new Dictionary<string, object> { { "@chatId", chatId } }, 0, "TimeStamp, Id");
    }

    public void UpdateChat(F2Chat chat)
    {
      Handler.Update(chat);
      PrivaVia.Utility.DomainEvents.Raise(new ChatUpdatedDomainEvent(CurrentUserInfo, chat));
    }

    /// <summary>
    /// Deletes the chat with its participants and entries; a deleted note is written to the log
    /// with its first entry.
    /// </summary>
    public void DeleteChat(F2Chat chat, F2ChatEntry firstEntry)
    {
      // Dependent rows go first: participants, then entries, then the chat row itself.
      new ChatParticipantHandler().Delete(chat.Id, chat.ParentNodeId, chat.ParentIsDossier);
      EntryHandler.Delete("ChatId = @chatId", new Dictionary<string, object> { { "@chatId", chat.Id } });
      Handler.Delete(chat);
      // Only notes are logged, and the passed first entry may be null when the note had none.
      if (chat.Type == F2Chat.F2ChatTypes.Note)
        LogDB.WriteNoteDeleted(CurrentUserInfo, chat, firstEntry);
      PrivaVia.Utility.DomainEvents.Raise(new ChatDeletedDomainEvent(CurrentUserInfo, chat));
    }

    public void Delete(long chatId)
    {
      // Read with useLock before anything is removed; a chat that does not exist throws
      // ChatNotFoundException instead of returning.
      var chat = GetChat(chatId, true);
      if (chat == null)
        throw new ChatNotFoundException();
      DeleteChat(chat, GetChatEntries(chatId).FirstOrDefault());
    }

    /// <summary>
    /// The chats on the dossier that the user or one of the given units takes part in, and with
    /// includeAllDossierNotes the dossier's notes too; the newest first.
    /// </summary>
    public List<F2Chat> GetChatsForDossierForUser(long dossierNodeId, int userDocId, List<int> orgIds, DossierNoteMode mode)
    {
      // A chat qualifies only if one of its participants is in orgIds or is userDocId; the
      // parenthesis opened here is closed below, so an added note clause is ORed inside the
      // dossier filter: DossierId = @d AND (chat with participant OR Type = note).
      var where = "[Chat].DossierId = @dossierNodeId AND ([Chat].Type = @chatType AND EXISTS (SELECT 1 FROM ChatParticipants cp WHERE cp.ChatId = [Chat].Id AND cp.UserDocId IN (SELECT T.C.value('@id', 'Int') id FROM @participantIdsAsXml.nodes('/List/Value') T(C)))";
      if (mode == DossierNoteMode.includeAllDossierNotes)
        where += " OR [Chat].Type = @noteType";
      where += ")";
      // @noteType is bound even when the note clause is absent; chats without entries have a null
      // LastEntry timestamp, which SQL Server sorts last in descending order.
      return Handler.Read(where, new Dictionary<string, object>
      {
        { "@dossierNodeId", dossierNodeId },
        { "@chatType", (int)F2Chat.F2ChatTypes.Chat },
        { "@noteType", (int)F2Chat.F2ChatTypes.Note },
        { "@participantIdsAsXml", Database.Utility.BuildIdListXmlParameter(orgIds.Append(userDocId)) }
      }, 0, "LastEntry.TimeStamp DESC");
    }

    public List<F2Chat> GetNotes(long nodeId)
    {
      // Notes are not filtered by participants; any note on the node is returned, newest activity
      // first.
      return Handler.Read("[Chat].DossierId = @nodeId AND [Chat].Type = @noteType", new Dictionary<string, object>
      {
        { "@nodeId", nodeId },
        { "@noteType", (int)F2Chat.F2ChatTypes.Note }
      }, 0, "LastEntry.TimeStamp DESC");
    }

    /// <summary>
    /// A case's notes are read the same way as a dossier's, by the case node id.
    /// </summary>
    public List<F2Chat> GetNotesForCase(long caseNodeId)
    {
      return GetNotes(caseNodeId);
    }

    public List<F2Chat> GetAllChatsForCurrentUser()
    {
      // Matches chats where the user or one of the user's active job units takes part; the
      // dictionary starts empty because GetCustomReadSql adds @myDocIdsAsXml.
      return Handler.Read("EXISTS (SELECT 1 FROM ChatParticipants cp WHERE cp.ChatId = [Chat].Id AND cp.UserDocId IN " + MyDocIds + ")",
        new Dictionary<string, object>(), 0, "LastEntry.TimeStamp DESC");
    }

    public bool IsParticipantInChatForDossier(long dossierNodeId, int userDocId)
    {
      var dbHandler = new DBHandler();
      // A plain query outside the generic handler, so none of the custom joins or parameters
      // apply; TOP 1 stops at the first match.
      var cmd = dbHandler.BuildCommand("SELECT TOP 1 1 FROM [ChatParticipants] cp INNER JOIN [Chat] c ON c.Id = cp.ChatId WHERE c.DossierId = @dossierNodeId AND cp.UserDocId = @userDocId");
      cmd.Parameters.AddWithValue("@dossierNodeId", dossierNodeId);
      cmd.Parameters.AddWithValue("@userDocId", userDocId);
      return dbHandler.SqlQuery(cmd).Tables[0].Rows.Count > 0;
    }
  }
}
