/*
 * Manages the participants of chats and notes: it reads them from the ChatParticipants table,
 * fills each one with party data from the owning dossier or case, adds and removes them under
 * access checks, and tracks seen markers. Writes go through a GenericHandler built with this
 * instance as its NotificationReceiver, so its create and delete calls lead into the BeforeCreate,
 * AfterCreate and AfterDelete overrides here. Those overrides grant or revoke dossier party
 * access, put the chat in inboxes, and raise domain events. AddChatParticipants sets
 * CurrentF2Dossier only around its create loop, because BeforeCreate reads it.
 * AddChatParticipantsToNewChat sets the two Disable flags, and AfterCreate reads them.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CuttingEdge.Conditions;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Chat;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common3_5;
using PrivaVia.Cabinet.Server.LoggingProvider;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.NodeLock;
using PrivaVia.Cabinet.Server.Server.PushNotifications;
using PrivaVia.Cabinet.Server.Server.SecurityGroups.Utility;

namespace PrivaVia.Cabinet.Server.Server.Chat
{
  /// <summary>
  /// Its fields hold per-operation state (CurrentF2Dossier and the Disable flags), so calls made on
  /// one instance are not independent of each other.
  /// </summary>
  public class ChatParticipantHandler : NotificationReceiver
  {
    #region Utility
    /// <summary>
    /// Used only by SetSeenMark, for debug output when a participant's seen state changes.
    /// </summary>
    private static readonly ILog Logger = LogManager.GetLogger(typeof(ChatParticipantHandler));

    /// <summary>
    /// Resolved from the container on every access rather than cached, so the current user context
    /// is read fresh each time.
    /// </summary>
    public ICurrentUserService CurrentUserService { get { return ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>(); } }

    private ICurrentUserInformation CurrentUserInformation { get { return CurrentUserService.Context; } }

    /// <summary>
    /// Every use re-resolves the service through the two properties above; the staff id,
    /// memberships and organization id used in access checks all come from here.
    /// </summary>
    private EsdhUserInfo CurrentUserInfo { get { return CurrentUserInformation.CurrentUserInfo; } }

    /// <summary>
    /// Delegate used as _(...) to localize user-facing messages; the plain strings in
    /// ValidationException messages that bypass it stay unlocalized.
    /// </summary>
    private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

    /// <summary>
    /// Data access for the F2ChatParticipant relation; Read, Create, Update, Delete, DeleteById,
    /// ReadFromIds and ExistsWhere calls all go through it.
    /// </summary>
    private GenericHandler<F2ChatParticipant> Handler;
    private PushNotificationsHandler PushNotificationsHandler;
    /// <summary>
    /// Only consulted for notes, through AssertNodeNotLocked.
    /// </summary>
    private NodeLockService LockService;
    /// <summary>
    /// Non-null only inside the try block of AddChatParticipants, which clears it in finally;
    /// BeforeCreate passes it to EsdhPartyHandler.AddChatParticipant, so a create outside that
    /// window passes null.
    /// </summary>
    private F2Dossier CurrentF2Dossier;

    /// <summary>
    /// Flag used to sypport creation of chat participants when user confirms the addition.
    /// </summary>
    private bool DisableCreationOfDossierLocation = false;
    /// <summary>
    /// When true, AfterCreate passes an empty participant set plus this flag to the created event,
    /// and passes the flag to AddDossierToInbox.
    /// </summary>
    private bool DisableCreationOfDomainEvents = false;
    #endregion

    /// <summary>
    /// Standard gandler for constructor.
    /// </summary>
    public ChatParticipantHandler() : base()
    {
      // The relation name derived from the entity type becomes the name of the logging provider.
      var relationName = GenericHandler<F2ChatParticipant>.GetRelationName(typeof(F2ChatParticipant));

      // Reads CurrentUserInfo during construction, so a current user context must be resolvable
      // whenever a handler is created.
      Handler = new GenericHandler<F2ChatParticipant>(this, LoggingProviderFactory.Construct(relationName, CurrentUserInfo));

      PushNotificationsHandler = new PushNotificationsHandler();
      LockService = new NodeLockService();
    }

    #region NotificationReceiver Methods
    /// <summary>
    /// Do processing before create action occurs.
    /// </summary>
    public override void BeforeCreate(object obj)
    {
      // Runs before the row is written, so the participant gets party access on the dossier first;
      // the write-access flag comes from the participant itself.
      base.BeforeCreate(obj);

      var participant = (F2ChatParticipant)obj;
      EsdhPartyHandler.AddChatParticipant(participant.ChatId, participant.UserDocId, CurrentF2Dossier, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, participant.GiveParticipantDossierWriteAccess);
    }

    /// <summary>
    /// Do process after delete action occurs. 
    /// </summary>
    public override void AfterDelete(object obj)
    {
      base.AfterDelete(obj);

      // Get participant and chat
      var chatHandler = new ChatHandler();
      var participant = (F2ChatParticipant)obj;
      // The chat is reloaded after the row is gone; a missing chat throws ValidationException, so
      // no domain event or access change happens.
      var chat = chatHandler.GetChat(participant.ChatId, true);
      if (chat == null)
        throw new ValidationException("Something is wrong, removing chatparticipants from non existing chat");

      // Read after the delete, so the set passed to the deleted event holds the remaining
      // participants' doc ids.
      var chatParticipants = GetChatParticipantDocIds(chat.Id);

      PrivaVia.Utility.DomainEvents.Raise(new DomainEvents.ChatParticipantDeletedDomainEvent(CurrentUserInfo, (F2ChatParticipant)obj, chat, chatParticipants));

      if (!chatHandler.IsParticipantInChatForDossier(chat.ParentNodeId, participant.UserDocId))
      {
        // Only remove chat participant rights if not part of other chats for the same dossier.
        EsdhPartyHandler.RemoveChatParticipant(chat.ParentNodeId, participant.UserDocId, CurrentUserInfo, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe);
      }

      var dossierLocationHandler = new DossierLocationHandler();
      // Passes every value of the Locations enum, not a subset, so all of the removed user's
      // locations for this dossier are marked modified.
      dossierLocationHandler.MarkLocationsAsModified(chat.ParentNodeId, participant.UserDocId, (DossierLocation.Locations[])Enum.GetValues(typeof(DossierLocation.Locations)));
    }

    /// <summary>
    /// Do process after adding a chat participant on a chat.
    /// </summary>
    public override void AfterCreate(object obj)
    {
      base.AfterCreate(obj);

      var dossierLocationService = new F2.Services.DossierLocationService();

      var chatParticipant = (F2ChatParticipant)obj;
      var chatHandler = new ChatHandler();
      var chat = chatHandler.GetChat(chatParticipant.ChatId, true);

      if (chat == null)
        throw new ValidationException("Something is wrong, adding chatparticipants to a non existing chat");

      var currentUserDocId = CurrentUserInformation.CurrentUserId;

      // Skipped for the current user and when AddChatParticipantsToNewChat asked to skip location
      // creation.
      if (!DisableCreationOfDossierLocation
       && chatParticipant.UserDocId != currentUserDocId) // No need to add it to my own inbox.
      {
        // Add chat to the selected inbox.
        var methodNamespace = this.GetType().FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
        var chatPushMessage = PushNotificationsHandler.CreateChatPushMessage(chat, chatParticipant.UserDocId, chat.Description, methodNamespace);
        dossierLocationService.AddDossierToInbox(chat.ParentNodeId, chatParticipant.UserDocId, chatPushMessage, DisableCreationOfDomainEvents);
      }

      // With domain events disabled, the database query is skipped and an empty set is sent along
      // with the flag.
      var chatParticipants = DisableCreationOfDomainEvents ? new HashSet<int>() : GetChatParticipantDocIds(chat.Id);
      PrivaVia.Utility.DomainEvents.Raise(new DomainEvents.ChatParticipantCreatedDomainEvent(CurrentUserInfo, (F2ChatParticipant)obj, chat, chatParticipants, DisableCreationOfDomainEvents));
    }
    #endregion

    /// <summary>
    /// Returns a list of all chat participants on a chat.
    /// </summary>
    public List<F2ChatParticipant> GetChatParticipants(long chatId, bool useLock = false)
    {
      // A chat id of 0 returns an empty list without a query, unlike GetChatParticipantIds, which
      // rejects 0.
      if (chatId == 0) return new List<F2ChatParticipant>();
      // Selects every row for the chat; useLock is forwarded to the read, and
      // RemoveChatParticipants and MoveToInboxes request it.
      var chatParticipants = Handler.Read(" ChatId = @chatId", new Dictionary<string, object> { { "@chatId", chatId } }, -1, null, useLock: useLock);
      // An empty result avoids the chat lookup inside PopulateChatParticipants.
      if (chatParticipants.Count == 0) return chatParticipants;
      return PopulateChatParticipants(chatId, chatParticipants);
    }

    /// <summary>
    /// Populates all participants with info from the Owner dossier
    /// </summary>
    /// <param name="skipOnError">If true chatparticipant will be skipped - otherwise an exception will be thrown if unit cannot be found</param>
    public List<F2ChatParticipant> PopulateChatParticipants(long chatId, List<F2ChatParticipant> chatParticipants, bool skipOnError = false)
    {
      // An empty input is returned as the same instance, while a missing chat yields a new empty
      // list and drops the input.
      if (chatParticipants.Count == 0)
        return chatParticipants;

      var chat = new ChatHandler().GetChat(chatId, false);
      if (chat == null)
        return new List<F2ChatParticipant>();

      return PopulateChatParticipants(chat, chatParticipants, skipOnError);
    }

    /// <summary>
    /// Populates all participants with info from the Owner dossier (Ignoring members when taking units)
    /// </summary>
    public List<F2ChatParticipant> PopulateChatParticipants(F2Chat chat, List<F2ChatParticipant> chatParticipants, bool skipOnError = false)
    {
      if (chatParticipants.Count == 0)
        return chatParticipants;

      // Parties come from the dossier when the chat hangs on one, otherwise from CaseNodeId; if
      // CaseNodeId is null there, .Value throws InvalidOperationException.
      var chatParty = EsdhPartyHandler.GetChatParticipants(chat.ParentIsDossier ? chat.ParentNodeId : chat.CaseNodeId.Value, CurrentUserInfo);
      var esdhParties = chatParty.ToList();

      // Iterates over a copy because the skip branch removes items from chatParticipants itself,
      // which would break enumeration of the original list.
      foreach (var cp in chatParticipants.ToList())
      {
        // Matches the party's DocId to the participant's UserDocId. Example: participants 5 and 9
        // with parties returned only for 5 give [5] when skipOnError is true; otherwise the method
        // throws on 9.
        var esdhParty = esdhParties.FirstOrDefault(sp => sp.DocId == cp.UserDocId);
        if (esdhParty == null)
        {
          if (!skipOnError)
            throw new UIApplicationException(_("An unexpected concurrency error occured when fetching chat- or note-participants."));
          else
            chatParticipants.Remove(cp);
        }
        else
          cp.Party = esdhParty.ToChatParty();
      }

      // Returns the caller's list, changed in place, with Party set on each remaining entry.
      return chatParticipants;
    }

    /// <summary>
    /// Rettuns a list of all chat participant ids on a chat
    /// </summary>
    /// <param name="chatId">Id of chat to get chat participants from</param>
    public List<long> GetChatParticipantIds(long chatId)
    {
      // Condition.Requires throws for 0 or a negative id, before any database access.
      Condition.Requires(chatId, "chatId").IsGreaterThan((long)0);

      var dbHandler = new DBHandler();
      var cmd = dbHandler.BuildCommand("SELECT [Id] FROM [ChatParticipants] WHERE [ChatId] = @chatId");
      cmd.Parameters.AddWithValue("@chatId", chatId);
      // Reads the first result table; the unboxing cast needs the Id column to come back as a
      // 64-bit integer, or it throws InvalidCastException.
      var rows = dbHandler.SqlQuery(cmd).Tables[0].Rows;

      var result = new List<long>(rows.Count);
      foreach (DataRow row in rows)
        result.Add((long)row["Id"]);

      return result;
    }

    /// <summary>
    /// Returns user doc ids as a set, so a doc id present on several rows appears once; used for
    /// the payload of domain events.
    /// </summary>
    public HashSet<int> GetChatParticipantDocIds(long chatId)
    {
      Condition.Requires(chatId, "chatId").IsGreaterThan((long)0);

      var dbHandler = new DBHandler();
      var cmd = dbHandler.BuildCommand("SELECT [UserDocId] FROM [ChatParticipants] WHERE [ChatId] = @chatId");
      cmd.Parameters.AddWithValue("@chatId", chatId);
      var rows = dbHandler.SqlQuery(cmd).Tables[0].Rows;

      var result = new HashSet<int>(rows.Count);
      foreach (DataRow row in rows)
        result.Add((int)row["UserDocId"]);

      return result;
    }

    /// <summary>
    /// Reads a list of chat participants from the specified ids.
    /// The result includes details on participations as well as the participant.
    /// </summary>
    /// <param name="ids">The ids for all chat participants that should be read.</param>
    /// <returns>Returns a list of chat participants.</returns>
    public List<F2ChatParticipant> ReadFromIds(List<long> ids)
    {
      // Matches the given ids against the Id column.
      return this.Handler.ReadFromIds(ids, "Id", int.MaxValue);
    }

    /// <summary>
    /// Delete a chat participant
    /// </summary>
    public void Delete(F2ChatParticipant participant)
    {
      // Wraps the single participant so it goes through the lock check and access update of the
      // batch overload.
      Delete(new[] { participant });
    }

    /// <summary>
    /// Deletes a set of chat participants.
    /// </summary>
    public void Delete(IEnumerable<F2ChatParticipant> participants)
    {
      // An empty sequence does nothing, with no chat lookup and no access update.
      if (participants.Any())
      {
        // Only the first participant's chat is loaded, lock-checked and used for the access
        // update, so every participant passed must belong to that chat.
        var chatId = participants.First().ChatId;
        var chat = new ChatHandler().GetChat(chatId, false);
        if (chat == null)
          throw new ChatNotFoundException();

        // Runs before any row is deleted, so a locked note throws with nothing removed.
        AssertNodeNotLocked(chat);

        foreach (var participant in participants)
          Handler.Delete(participant);

        // Dossier access is recomputed once after all deletes, not per participant.
        if (chat.ParentIsDossier) // Should only be removed if belonging to a dossier.
          AccessHandler.UpdateDossierNodeAccess(chat.ParentNodeId);
      }
    }

    /// <summary>
    /// Deletes a set of chat participants based on the chat id, chat parent id and isDossier = true|false.
    /// </summary>
    public void Delete(long chatId, long chatParentId, bool chatParentIsDossier)
    {
      // Ids come from a direct SQL query and are deleted by id; this path does no chat lookup and
      // no lock check.
      var participants = GetChatParticipantIds(chatId);
      Delete(participants, chatParentId, chatParentIsDossier);
    }

    /// <summary>
    /// Deletes a set of chat participants based on the chat id, chat parent id and isDossier = true|false.
    /// </summary>
    public void Delete(IEnumerable<long> participantIds, long chatParentNodeId, bool chatParentIsDossier)
    {
      // The access update below runs after all ids are deleted, and only for dossier parents.
      Delete(participantIds);

      if (chatParentIsDossier) // Should only be removed if belonging to a dossier.
        AccessHandler.UpdateDossierNodeAccess(chatParentNodeId);
    }

    /// <summary>
    /// Deletes a set of chat participants.
    /// </summary>
    public void Delete(IEnumerable<long> participantIds)
    {
      // A null sequence throws; an empty one deletes nothing.
      Condition.Requires(participantIds, "participantIds").IsNotNull();
      foreach (var id in participantIds)
        Handler.DeleteById((int)id);
    }

    /// <summary>
    /// Add chat participant implementation.
    /// </summary>
    public UpdateChatParticipantsResult AddChatParticipantsToNewChat(F2Chat chat, List<F2ChatParticipant> participants, PartiesWithoutAccessArgs partiesWithoutAccessArgs = null, bool checkPartyAccess = true, bool skipCreationOfDossierLocation = false, bool skipCreationOfDomainEvents = false)
    {
      var currentUserDocId = CurrentUserInformation.CurrentUserId;

      var dbHandler = new DBHandler();
      foreach (var participant in participants)
      {
        participant.ChatId = chat.Id;
        // The current user's own row starts as seen. Example: a chat whose LatestEntryId is 0
        // stores null as the latest seen entry, while 17 stores 17.
        if (participant.UserDocId == currentUserDocId)
        {
          participant.Seen = true;
          participant.ChatSeenDate = dbHandler.Now;
          participant.LatestSeenChatEntryId = chat.LatestEntryId == 0 ? null : (long?)chat.LatestEntryId;
        }
      }

      // Both flags must be set before AddChatParticipants, because AfterCreate reads them during
      // each Handler.Create.
      DisableCreationOfDossierLocation = skipCreationOfDossierLocation; // May not be necessary, but if it is called while calling creating a chat it will not be necessary to enforce dossierlocation creation
      DisableCreationOfDomainEvents = skipCreationOfDomainEvents;

      // Goes through the chatId overload, which reloads the chat from storage instead of using the
      // passed object.
      var result = AddChatParticipants(participants, chat.Id, partiesWithoutAccessArgs, checkPartyAccess);

      return result;
    }

    /// <summary>
    /// Update chat participant
    /// </summary>
    public bool UpdateChatParticipant(F2ChatParticipant chatParticipant)
    {
      return Handler.Update(chatParticipant);
    }

    /// <summary>
    /// Callers append the returned text to their running failure message; docId is used in the
    /// message format's {0} slot.
    /// </summary>
    private string CheckAccessForUserOrUnit(int docId, long dossierId, ICollection<NodeAccess> accessRestriction)
    {
      return NodeAccessHandler.CheckAccessRestrictionAccessForUserOrUnit(docId, dossierId, CurrentUserInfo, "Chat participant {0} is not included in the access restriction.", accessRestriction);
    }

    public UpdateChatParticipantsResult AddChatParticipant(F2ChatParticipant chatParticipant, long chatId, PartiesWithoutAccessArgs accessArgs = null, bool checkPartyAccess = true)
    {
      return AddChatParticipants(new List<F2ChatParticipant> { chatParticipant }, chatId, accessArgs, checkPartyAccess);
    }

    public UpdateChatParticipantsResult AddChatParticipant(F2ChatParticipant chatParticipant, F2Chat chat, PartiesWithoutAccessArgs accessArgs = null, bool checkPartyAccess = true)
    {
      return AddChatParticipants(new List<F2ChatParticipant> { chatParticipant }, chat, accessArgs, checkPartyAccess);
    }

    /// <summary>
    /// Adds chat participants using an UpdateChatParticipantsArgs object
    /// </summary>
    public UpdateChatParticipantsResult AddChatParticipants(UpdateChatParticipantsArgs args)
    {
      Condition.Requires(args, "args").IsNotNull();
      // checkPartyAccess is left at its default of true on this path.
      return AddChatParticipants(args.ChatParticipants, args.ChatId, args.PartiesWithoutAccessArgs);
    }

    /// <summary>
    /// Adds chat participants using chatId
    /// </summary>
    public UpdateChatParticipantsResult AddChatParticipants(IEnumerable<F2ChatParticipant> chatParticipants, long chatId, PartiesWithoutAccessArgs partiesWithoutAccessArgs = null, bool checkPartyAccess = true)
    {
      Condition.Requires(chatParticipants, "chatParticipants").IsNotNull();
      // A missing chat throws ChatNotFoundException before any access check.
      var chat = new ChatHandler().GetChat(chatId, false);
      if (chat == null)
        throw new ChatNotFoundException();

      return AddChatParticipants(chatParticipants, chat, partiesWithoutAccessArgs, checkPartyAccess);
    }

    /// <summary>
    /// Adds chat participants using a chat object
    /// </summary>
    public UpdateChatParticipantsResult AddChatParticipants(IEnumerable<F2ChatParticipant> chatParticipants, F2Chat chat, PartiesWithoutAccessArgs partiesWithoutAccessArgs = null, bool checkPartyAccess = true)
    {
      Condition.Requires(chatParticipants, "chatParticipants").IsNotNull();
      Condition.Requires(chat, "chat").IsNotNull();

      // Throws before any change if the user lacks read access to the parent, the note is locked,
      // or, for a Chat-type chat, the user is neither creator nor participant.
      CheckAccessToChat(chat);

      // Chats on a case are rejected outright, after the access check.
      if (chat.ParentIsCase)
        throw new ValidationException(_("Participants on case notes cannot be altered"));

      // Do not add distibution lists as chat participants - only the contained persons
      var dListHandler = new DistributionList.DistributionListHandler(CurrentUserInfo);

      var accessErrors = new List<ServerAccessRestrictionError>();
      PartiesWithoutAccessResult accessResult = null;

      // Lazy query, evaluated by the foreach below; each distribution list is replaced by the
      // parties it contains.
      var distributionLists = chatParticipants.Where(p => p.Party.IsDistributionList);
      var chatParticipantsWithoutDistributionLists = new List<F2ChatParticipant>(chatParticipants.Where(p => !p.Party.IsDistributionList));

      foreach (var chatParticipantWithDistribution in distributionLists)
      {
        var participantsInDList = new ChatService().GetChatPartiesFromDistributionList(chatParticipantWithDistribution.UserDocId);
        foreach (var chatParticipant in participantsInDList)
        {
          // Parties without a doc id cannot become participants and are skipped.
          if (chatParticipant.DocId == null)
            continue;
          chatParticipantsWithoutDistributionLists.Add(new F2ChatParticipant(chatParticipant) { ChatId = chat.Id });
        }
      }

      // Keeps the first entry per doc id. Example: explicit 7 plus a list holding 7 and 8 yields 7
      // (the explicit entry, since explicit entries come first) and 8.
      chatParticipantsWithoutDistributionLists = chatParticipantsWithoutDistributionLists.GroupBy(p => p.UserDocId).Select(g => g.First()).ToList(); // Ensure list contains no duplicates (may happen if same party is explicitly added several times or belongs to both a selected org unit and distribution list)

      var failedAccessCheck = "";
      var chatChanged = false;

      // Read once before the loop; duplicates are already removed, so the loop cannot create the
      // same doc id twice.
      var currentParticipants = GetChatParticipants(chat.Id);
      // Security groups load only when the first access check needs them, and then at most once
      // for the whole loop.
      var lazyAccessList = new Lazy<HashSet<NodeAccess>>(() => NodeAccessHandler.GetSecurityGroups<HashSet<NodeAccess>>(chat.ParentNodeId, CurrentUserInfo));

      try
      {
        // Loaded for BeforeCreate to grant party access; the finally block clears it even when a
        // create throws something other than ValidationException.
        CurrentF2Dossier = new F2DossierHandler().Read(chat.ParentNodeId, false);

        foreach (var chatParticipant in chatParticipantsWithoutDistributionLists)
        {
          if (chatParticipant.ChatId == 0)
            chatParticipant.ChatId = chat.Id;

          try
          {
            var alreadyCurrentlyParticipant = currentParticipants.FirstOrDefault(p => p.UserDocId == chatParticipant.UserDocId);

            // Existing participants are skipped with no access check and no create.
            if (alreadyCurrentlyParticipant != null)
            {
              continue;
            }
            else if (partiesWithoutAccessArgs == null || partiesWithoutAccessArgs.Mode != PartiesWithoutAccessArgs.AccessHandlingModeType.SkipGeneralAccessCheck)
            {
              var restrictionText = CheckAccessForUserOrUnit(chatParticipant.UserDocId, chat.ParentNodeId, lazyAccessList.Value);
              failedAccessCheck += restrictionText;

              if (!String.IsNullOrEmpty(restrictionText))
              {
                var esdhParty = GetEsdhParty(chatParticipant.UserDocId);
                var partyType = chat.IsNote ? PartyType.NoteParticipant : PartyType.ChatParticipant;
                accessErrors.Add(new ServerAccessRestrictionError(esdhParty, restrictionText, partyType));
              }
            }
            // Creating the row triggers BeforeCreate and AfterCreate for this participant.
            Handler.Create(chatParticipant);
            chatChanged = true;
          }
          catch (ValidationException)
          {
            // Only non-organization parties add their user name to the failure text.
            if (!chatParticipant.Party.IsOrganization)
              failedAccessCheck += chatParticipant.UserName + "\n";
          }
        }
      }
      finally
      {
        CurrentF2Dossier = null;
      }

      // Dossier access is recomputed once, and only if at least one participant was created.
      if (chat.ParentIsDossier & chatChanged)
        AccessHandler.UpdateDossierNodeAccess(chat.ParentNodeId);

      // Parties without access are reported only when some failure text exists and the caller did
      // not turn off checkPartyAccess.
      if (!String.IsNullOrEmpty(failedAccessCheck) && checkPartyAccess)
      {
        accessResult = AccessRestrictionHelper.HandlePartiesWithoutAccess(partiesWithoutAccessArgs,
                                                                                                   failedAccessCheck,
                                                                                                   chat.ParentNodeId,
                                                                                                   accessErrors,
                                                                                                   CurrentUserInfo);
      }

      // The participants are read again so the result includes the ones just created.
      return new UpdateChatParticipantsResult
      {
        ChatParticipants = GetChatParticipants(chat.Id),
        PartiesWithoutAccessResult = accessResult
      };
    }

    /// <summary>
    /// Remove chat participants etc, based on an UpdateChatParticipantsArgs object
    /// </summary>
    public UpdateChatParticipantsResult RemoveChatParticipants(UpdateChatParticipantsArgs args)
    {
      Condition.Requires(args, "args").IsNotNull();
      return RemoveChatParticipants(args.ChatParticipants, args.ChatId);
    }

    /// <summary>
    /// Remove chat participant etc, based on an chatId
    /// </summary>
    public UpdateChatParticipantsResult RemoveChatParticipant(F2ChatParticipant participant, long chatId)
    {
      return RemoveChatParticipants(new List<F2ChatParticipant>() { participant }, chatId);
    }

    /// <summary>
    /// Remove chat participant etc, based on an UpdateChatParticipantsArgs object
    /// </summary>
    public UpdateChatParticipantsResult RemoveChatParticipants(IEnumerable<F2ChatParticipant> chatParticipants, long chatId)
    {
      Condition.Requires(chatParticipants, "chatParticipants").IsNotNull();
      var chat = new ChatHandler().GetChat(chatId, false);
      if (chat == null)
        throw new ChatNotFoundException();

      CheckAccessToChat(chat);

      // Read with the lock flag, since the rows found here are then deleted.
      var currentParticipants = GetChatParticipants(chatId, true);

      var chatStarter = chat.CreatedByDocId == CurrentUserInformation.CurrentUserId;

      foreach (var chatParticipant in chatParticipants)
      {
        var existingParticipant = currentParticipants.FirstOrDefault(p => p.UserDocId == chatParticipant.UserDocId);
        if (existingParticipant == null)
          continue;

        // In a Chat-type chat, only the creator may remove the creator; the throw happens
        // mid-loop, after participants earlier in the input were already passed to Handler.Delete.
        if (!chatStarter && chatParticipant.UserDocId == chat.CreatedByDocId && chat.Type == F2Chat.F2ChatTypes.Chat)
          throw new ValidationException(_("The chat creater can only be removed by himself"));

        Handler.Delete(existingParticipant);
      }

      // Runs for every dossier chat, even when no participant was found to delete.
      if (chat.ParentIsDossier)
        AccessHandler.UpdateDossierNodeAccess(chat.ParentNodeId);

      return new UpdateChatParticipantsResult
      {
        ChatParticipants = GetChatParticipants(chatId)
      };
    }

    /// <summary>
    /// Checks if current user has right to alter chat participants on the chat
    /// </summary>
    public void CheckAccessToChat(F2Chat chat)
    {
      var userId = CurrentUserInformation.CurrentUserId;
      // The read right on the chat's parent node is checked with the user's staff id.
      if (!AccessHandler.AccessRightRead(chat.ParentNodeId, CurrentUserInfo.StaffId))
      {
        throw new AccessDeniedException(_("Either the chat does not exist or you do not have access to it"));
      }
      AssertNodeNotLocked(chat);
      var chatStarter = chat.CreatedByDocId == userId;

      var currentParticipants = GetChatParticipants(chat.Id);
      // Ids of the user's active job memberships; a participant row holding one of these org ids
      // counts as the user participating.
      var userOrganizations = CurrentUserInfo.Memberships.Where(m => m.IsJob && m.IsActive).Select(m => m.OrgId).ToList();
      // Example: user 42 with an active job in org 300, in a Chat-type chat where only 300
      // participates and 42 is not the creator, is let through; notes skip this membership rule.
      if (!chatStarter && !currentParticipants.Any(p => p.UserDocId == userId || userOrganizations.Any(d => d == p.UserDocId))
          && chat.Type == F2Chat.F2ChatTypes.Chat)
      {
        throw new UIApplicationException(_("You can not add or remove chat participants on chats where you do not participate or is the creator of."));
      }
    }

    public void RemoveSeenMarkingForAllParticipants(long chatId)
    {
      var dbHandler = new DBHandler();
      // Clears the seen flag on every row of the chat, whoever owns it.
      var sql = "UPDATE ChatParticipants WITH (UPDLOCK, HOLDLOCK) SET Seen = 0 WHERE ChatId = @chatId";
      var cmd = dbHandler.BuildCommand(sql);
      cmd.Parameters.AddWithValue("@chatId", chatId);
      dbHandler.ExecuteNonQuery(cmd);
    }

    public void SetSeenMarkingForParticipant(long chatId, int userDocId, int? userOrgDocId, int latestSeenChatEntryId)
    {
      var dbHandler = new DBHandler();
      // Without an organization doc id, the OR branch becomes 1 = 0, so only the user's own row
      // matches; the parentheses close in both forms.
      var sql =
@"UPDATE ChatParticipants WITH (UPDLOCK, HOLDLOCK)
SET Seen = 1, ChatSeenDate = GETDATE(), LatestSeenChatEntryId = @latestSeenChatEntryId
WHERE ChatId = @chatId
  AND (UserDocId = @myUserDocId OR " + (userOrgDocId.HasValue ? "UserDocId = @myUserOrgDocId)" : "1 = 0)");

      var cmd = dbHandler.BuildCommand(sql);
      cmd.Parameters.AddWithValue("@chatId", chatId);
      cmd.Parameters.AddWithValue("@latestSeenChatEntryId", latestSeenChatEntryId);
      cmd.Parameters.AddWithValue("@myUserDocId", userDocId);
      // The org parameter is added only when the SQL references it.
      if (userOrgDocId.HasValue)
      {
        cmd.Parameters.AddWithValue("@myUserOrgDocId", userOrgDocId.Value);
      }
      dbHandler.ExecuteNonQuery(cmd);
    }

    /// <summary>
    /// Validates that a chat entry can be added to a chat based on participants and partywithoutaccess settings.
    /// </summary>
    /// <param name="chat">The chat to be added to.</param>
    /// <param name="senderDocId">The doc id of the sender of the chat entry.</param>
    /// <param name="type">The type of chat entry.</param>
    /// <param name="partiesWithoutAccessArgs">Settings arguments when handling parties without access.</param>
    /// <returns>A PartiesWithoutAccessResult result if parties without access are identified.</returns>
    /// <exception cref="ChatNotFoundException">if the current user is not part of the chat.</exception>
    /// <exception cref="ConfirmationNeededForctionException">if parties without access is identified and confirmation is not provided.</exception>
    public PartiesWithoutAccessResult CanAddChatEntry(F2Chat chat, int senderDocId, F2Chat.F2ChatTypes type, PartiesWithoutAccessArgs partiesWithoutAccessArgs, bool useConfirmationException = false, bool userConfirmed = false)
    {
      var accessErrors = new List<ServerAccessRestrictionError>();
      var failedAccessCheck = "";

      var currentParticipants = GetChatParticipants(chat.Id);
      var userIsCurrentlyParticipant = false;

      var lazyAccessList = new Lazy<HashSet<NodeAccess>>(() => NodeAccessHandler.GetSecurityGroups<HashSet<NodeAccess>>(chat.ParentNodeId, CurrentUserInfo));

      // Collects access errors for every recipient and decides at the same time whether the
      // current user takes part.
      foreach (var participant in currentParticipants)
      {
        // Check access for recipient (skip check for sender)
        if (participant.UserDocId != senderDocId)
        {
          // The sender is never checked, so a sender outside the access restriction still gets
          // through.
          var restrictionText = CheckAccessForUserOrUnit(participant.UserDocId, chat.ParentNodeId, lazyAccessList.Value);
          if (restrictionText != null)
          {
            failedAccessCheck += restrictionText;

            var esdhParty = GetEsdhParty(participant.UserDocId);
            var partyType = chat.IsNote ? PartyType.NoteParticipant : PartyType.ChatParticipant;
            accessErrors.Add(new ServerAccessRestrictionError(esdhParty, restrictionText, partyType));
          }
        }

        // The user counts as a participant through their own organization's row as well as their
        // personal row.
        if (participant.Party.IsOrganization && CurrentUserInfo.OrganizationId.HasValue && participant.UserDocId == CurrentUserInfo.OrganizationId.Value)
          userIsCurrentlyParticipant = true;

        if (participant.UserDocId == CurrentUserInformation.CurrentUserId)
          userIsCurrentlyParticipant = true;

        // Runs inside the loop, so it only happens when the chat has at least one participant; for
        // notes it throws if the parent node is locked.
        AssertNodeNotLocked(chat);
      }

      // Only Chat-type chats require the current user to participate; notes pass regardless.
      if (type == F2Chat.F2ChatTypes.Chat && !userIsCurrentlyParticipant)
        throw new ChatNotFoundException("The current user is not a participant on this chat");
      // With no access errors, the helper is not called and null is returned.
      PartiesWithoutAccessResult accessResult = accessErrors.Count > 0
        ? AccessRestrictionHelper.HandlePartiesWithoutAccess(
           partiesWithoutAccessArgs: partiesWithoutAccessArgs,
           errorMessage: failedAccessCheck,
           dossierNodeId: chat.ParentNodeId,
           errors: accessErrors,
           uinf: CurrentUserInfo,
           useConfirmationException: useConfirmationException,
           userConfirmed: userConfirmed)
        : null;
      return accessResult;
    }

    /// <summary>
    /// Move a chat to the inboxes of the participants of the chat.
    /// </summary>
    public void MoveToInboxes(F2Chat chat, int senderDocId)
    {
      var dossierLocationService = new F2.Services.DossierLocationService();
      // Read with the lock flag forwarded.
      var chatParticipants = GetChatParticipants(chat.Id, true);

      // The identifier is built from the namespace plus a literal class name rather than the
      // runtime type name.
      var methodNamespace = GetType().Namespace + ".ChatParticipantHandler." + System.Reflection.MethodBase.GetCurrentMethod().Name;

      var dbh = new DBHandler();
      foreach (var participant in chatParticipants)
      {
        // Muting compares against the database clock. Example: a MuteEndDate one hour ahead skips
        // this participant, while a past or null date puts the chat in their inbox.
        var muteIsInEffect = participant.MuteEndDate != null && participant.MuteEndDate > dbh.Now;
        if (participant.UserDocId == senderDocId || muteIsInEffect)
        {
          continue;
        }
        else
        {
          var chatPushMessage = PushNotificationsHandler.CreateChatPushMessage(chat, participant.UserDocId, chat.Description, methodNamespace);
          dossierLocationService.AddDossierToInbox(chat.ParentNodeId, participant.UserDocId, chatPushMessage);
        }
      }
    }

    public bool IsSeenMarkedByUser(int userDocId, Int64 chatId)
    {
      var chatParticipant = GetUserChatParticipant(chatId, userDocId);

      // False when the user has no row in the chat.
      return chatParticipant != null && chatParticipant.Seen;
    }

    public F2ChatParticipant GetUserChatParticipant(Int64 chatId, Int32 userDocId, Boolean useLock = false)
    {
      // No organization id is passed, so only the user's personal row can be returned.
      var chatParticipants = GetUserAndUnitChatParticipants(chatId, userDocId, useLock: useLock);

      return chatParticipants.FirstOrDefault();
    }

    public List<F2ChatParticipant> GetUserAndUnitChatParticipants(Int64 chatId, Int32 userDocId, Int32? userOrgDocId = null, Boolean useLock = false)
    {
      var arguments = new Dictionary<String, Object>();

      // Values go in as parameters; only the fixed column and parameter names are put into the SQL
      // text.
      var sqlWhere = "ChatId = @chatId AND ";
      arguments.Add("@chatId", chatId);
      arguments.Add("@userDocId", userDocId);
      if (userOrgDocId.HasValue)
      {
        sqlWhere += "(UserDocId = @userDocId OR UserDocId = @userOrgDocId)";
        arguments.Add("@userOrgDocId", userOrgDocId.Value);
      }
      else
        sqlWhere += "UserDocId = @userDocId";

      return Handler.Read(sqlWhere, arguments, -1, null, useLock: useLock);
    }

    public void SetSeenMark(SetSeenMarkArgs args)
    {
      var chat = new ChatHandler().GetChat(args.ChatId, false);
      if (chat == null)
        throw new ChatNotFoundException();

      if (!AccessHandler.AccessRightRead(chat.ParentNodeId, CurrentUserInfo.StaffId))
      {
        throw new AccessDeniedException(_("Either the chat does not exist or you do not have access to it"));
      }
      var anySeenChanged = false;
      var userDocId = CurrentUserInformation.CurrentUserId;
      var dbHandler = new DBHandler();

      // Uses the organization from the arguments, or else the user's own organization, so both the
      // personal row and the unit row can be updated.
      var chatParticipants = GetUserAndUnitChatParticipants(args.ChatId, userDocId, args.OrganizationDocId ?? CurrentUserInfo.OrganizationId, true);

      foreach (var chatParticipant in chatParticipants)
      {
        // Rows already in the requested state are left untouched and raise no event.
        if (chatParticipant == null || args.Seen == chatParticipant.Seen) // Chat participant was not found or was already marked as seen/unseen.
          continue;

        Logger.DebugFormat("Marking F2ChatParticipant with ID = {0} as {1}", chatParticipant.Id, args.Seen ? "seen" : "unseen");
        chatParticipant.Seen = args.Seen;
        // The latest seen entry is overwritten for both marking and unmarking; the seen date
        // changes only when marking seen.
        chatParticipant.LatestSeenChatEntryId = args.LatestSeenChatEntryId;
        if (args.Seen)
          chatParticipant.ChatSeenDate = dbHandler.Now;

        Handler.Update(chatParticipant);
        anySeenChanged = true;

        // The chat and the doc id set are reloaded for each changed row, so every event carries
        // the current state.
        chat = new ChatHandler().GetChat(args.ChatId, false);
        var chatParticipantDocIds = GetChatParticipantDocIds(args.ChatId);
        PrivaVia.Utility.DomainEvents.Raise(new DomainEvents.ChatParticipantUpdatedDomainEvent(CurrentUserInfo, chatParticipant, chat, chatParticipantDocIds));

        if (args.Seen)
        {
          var methodNamespace = GetType().FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
          // A seen push message goes out only when marking seen, with the chat's last entries
          // time.
          PushNotificationsHandler.SendMessage(PushNotificationsHandler.CreateChatSeenPushMessage(args.ChatId, chat.LastEntriesDateTime, userDocId, methodNamespace));
        }
      }

      // The dossier's last-modified stamp is set once after the loop, and only if at least one row
      // changed and the chat belongs to a dossier.
      if (anySeenChanged && chat.ParentIsDossier)
      {
        var dossierLastModifiedHandler = new Dossier.DossierLastModifiedHandler();
        dossierLastModifiedHandler.SetLastModified(CurrentUserInfo, chat.ParentNodeId);
      }
    }

    public bool IsUserParticipantOnChat(Int32 userDocId, Int64 chatId)
    {
      // The user's doc id plus the org ids of their active job memberships; a row holding any of
      // them counts as participation.
      var allIds = CurrentUserInfo.Memberships.Where(m => m.IsJob && m.IsActive).Select(m => m.OrgId).Append(userDocId);

      var arguments = new Dictionary<String, Object>
      {
        {"@idsAsXml", Database.Utility.BuildIdListXmlParameter(allIds)},
        {"@chatId", chatId}
      };

      // The id list travels as one XML parameter, and the nodes() call turns it back into rows of
      // ints for the IN clause.
      var sqlMatch = @"chatid = @chatId and (UserDocId in
        (SELECT T.C.value('@id', 'Int') id FROM @idsAsXml.nodes('/List/Value') T(C)))";

      var result = Handler.ExistsWhere(sqlMatch, arguments);

      return result > 0;
    }

    #region Helpers
    /// <summary>
    /// Get the EsdhParty
    /// </summary>
    private EsdhParty GetEsdhParty(int partyDocId)
    {
      // Returns null when the party lookup finds nothing for the doc id.
      return GetEsdhParty(new List<int>() { partyDocId }).FirstOrDefault();
    }

    /// <summary>
    /// Get the EsdhParty
    /// </summary>
    private List<EsdhParty> GetEsdhParty(List<int> partyDocIds)
    {
      // The lookup covers all result object types and all active states, so an access error can
      // still name a party that is no longer active.
      return EsdhPartyHandler.GetParties(partyDocIds,
                                               CurrentUserInfo,
                                               EsdhPartySearchArguments.ResultObjectType.All,
                                               EsdhPartySearchArguments.ActiveFilterType.All);
    }

    private void AssertNodeNotLocked(F2Chat chat)
    {
      // Only notes are checked against node locks; a null chat or any other chat type passes.
      if (chat != null && chat.Type == F2Chat.F2ChatTypes.Note)
        LockService.AssertNotLocked(chat.ParentNodeId);
    }
    #endregion


  }
}
