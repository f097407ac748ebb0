/*
 * Manages chats and notes on dossiers and cases for the current user. Most public methods read the
 * chat through ChatHandler, check read access to the parent node (and, for chats, that the user is
 * a participant), and then hand the write to ChatHandler, ChatEntryHandler or
 * ChatParticipantHandler. Creating a chat runs in a fixed order: validate, store the chat, add
 * participants, add the first entry, then read everything back into a ChatDTO and raise a domain
 * event. Adding an entry also raises an event and resets seen markings and inboxes. Node locks are
 * enforced only for notes.
 */
using PrivaVia.APM;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess;
using PrivaVia.Cabinet.Server.Server.Chat.DomainEvents;
using PrivaVia.Cabinet.Server.Server.DistributionList;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.Impersonation;
using PrivaVia.Cabinet.Server.Server.NodeLock;
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.Chat;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Dossiers;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.Impersonation;
using static PrivaVia.Product.F2.Common.NodeAccess;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Product.F2.Common3_5;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using NotImplementedException = System.NotImplementedException;

namespace PrivaVia.Cabinet.Server.Server.Chat;

/// <summary>
/// Each instance keeps one set of handlers for its lifetime, but it resolves the current user anew
/// on every access. Results therefore always reflect whatever user context the container holds at
/// call time.
/// </summary>
public class ChatService
{
	/// <summary>
	/// These handler fields are created once in the constructor and shared by every method.
	/// AddChatParticipants is the one exception and builds its own ChatHandler for its lookup.
	/// </summary>
	private ChatHandler ChatHandler;
	private ChatEntryHandler ChatEntryHandler;
	private ChatParticipantHandler ChatParticipantHandler;
	private F2DossierHandler F2DossierHandler;
	private NodeLockService LockService;

	/// <summary>
	/// Localizes messages; the first argument is a format string whose {0} placeholders are filled
	/// from the remaining arguments.
	/// </summary>
	private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

	/// <summary>
	/// Resolved from the container on each get rather than cached, so the two properties below also
	/// re-resolve every time they are read.
	/// </summary>
	public ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
	private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
	private EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;

	/// <summary>
	/// Each read of these two properties builds a fresh handler or service instance.
	/// </summary>
	private ImpersonationHandler ImpersonationHandler => new ImpersonationHandler();
	private ApprovalProcessService ApprovalProcessService => new ApprovalProcessService();

	public static bool AutoDeleteChatsEnabled => ChatAppSettings.AutoDeleteChatsEnabled;

	/// <summary>
	/// The per-new-chat expiry setting only counts while auto-deletion is enabled. For example,
	/// with AutoDeleteChatsEnabled false and SetNewChatsToExpireAutomatically true, this returns
	/// false.
	/// </summary>
	public static bool SetNewChatsToExpireAutomatically
	{
		get
		{
			if (AutoDeleteChatsEnabled)
			{
				return ChatAppSettings.SetNewChatsToExpireAutomatically;
			}

			return false;
		}
	}

	public static int InactiveChatsRetentionDays => ChatAppSettings.InactiveChatsRetentionDays;

	public ChatService()
	{
		ChatHandler = new ChatHandler();
		ChatEntryHandler = new ChatEntryHandler();
		ChatParticipantHandler = new ChatParticipantHandler();
		F2DossierHandler = new F2DossierHandler();
		LockService = new NodeLockService();
	}

	/// <summary>
	/// The checks run before anything is written, so a failed check leaves no chat behind.
	/// Participants are added only under a dossier parent. The first entry is added with
	/// checkPartyAccess false, which skips the read-access and CanAddChatEntry checks, and with
	/// firstEntryOfNewlyCreatedChat true, which suppresses seen-mark and inbox updates. The
	/// returned DTO is read back afterwards, so it reflects what was actually stored.
	/// </summary>
	public CreateNewChatResult CreateNewChat(CreateNewChatArgs args)
	{
		Condition.Requires(args, nameof(args)).IsNotNull();
		Condition.Requires(args.Chat, "Chat").IsNotNull();

		// Only the Chat type is tied to a dossier parent. A note passes this check under any
		// parent node type.
		var parentIsDossier = NodeHandler.ReadNodeType(args.Chat.ParentNodeId) == NodeTypes.EsdhDossier;
		if (args.Chat.Type == F2Chat.F2ChatTypes.Chat && !parentIsDossier)
			throw new ValidationException
			(
				_("Chats can only be created on Dossiers, Id '{0}' is not from a Dossier",
					args.Chat.ParentNodeId)
			);

		// This read check uses no access dimension, unlike GetChat, which passes the current
		// user's dimension.
		if (!AccessHandler.AccessRightRead(args.Chat.ParentNodeId, CurrentUserInfo.StaffId))
			throw new AccessDeniedException
			(
				_("Either the dossier does not exist or you do not have access to it"),
				localizeMsg: false, showMessageOnClient: true
			);

		ValidateCreateOnOldVersion(args.Chat, parentIsDossier);
		AssertNodeNotLocked(args.Chat);
		ValidateNoteCannotExpire(args.Chat);

		ChatHandler.CreateChat(args.Chat, checkExpire: true);

		UpdateChatParticipantsResult addChatParticipantsToNewChatResult = null;
		if (parentIsDossier)
		{
			// Ensure that the creator of the chat is also a participant.
			List<F2ChatParticipant> chatParticipants = args.ChatParticipants;
			// The creator is appended only when the list is null or lacks their doc id, so no
			// duplicate is added. When the caller supplied a list, this Add changes the caller's
			// own args.ChatParticipants list, because the variable refers to the same object.
			if (args.Chat.Type == F2Chat.F2ChatTypes.Chat
				&& (chatParticipants == null || !chatParticipants.Any(cp => cp.UserDocId == args.Chat.CreatedByDocId)))
			{
				if (chatParticipants == null)
					chatParticipants = new List<F2ChatParticipant>();

				chatParticipants.Add(new F2ChatParticipant(ChatPartyHandler.GetChatPartyFromPartyRegistry(args.Chat.CreatedByDocId, CurrentUserInfo)));
			}

			addChatParticipantsToNewChatResult = ChatParticipantHandler.AddChatParticipantsToNewChat(args.Chat, chatParticipants,
				args.PartiesWithoutAccessArgs, checkPartyAccess: true);
		}

		// The entry is written even when the parent is not a dossier. In that case
		// addChatParticipantsToNewChatResult stays null, and so do the DTO's participants and
		// PartiesWithoutAccessResult.
		var addChatEntryResult = AddChatEntry(args.ChatEntry, args.PartiesWithoutAccessArgs, args.Chat.Id, checkPartyAccess: false, firstEntryOfNewlyCreatedChat: true);

		if (args.Chat.Type == F2Chat.F2ChatTypes.Note)
		{
			// Only notes get an audit log entry here; chat creation relies on the domain event
			// below.
			LogDB.WriteNoteCreated(CurrentUserInfo, args.Chat, args.ChatEntry);
		}
		var chatDTO = new ChatDTO
		{
			Chat = GetChat(args.Chat.Id, useLock: false),
			ChatParticipants = addChatParticipantsToNewChatResult?.ChatParticipants,
			ChatEntries = addChatEntryResult.ChatEntries
		};
		// The event is raised after the DTO is fully built, so handlers receive the stored chat,
		// its participants and its entries.
		PrivaVia.Utility.DomainEvents.Raise(new FullChatCreatedDomainEvent(CurrentUserInfo, chatDTO));

		return new CreateNewChatResult() { ChatId = args.Chat.Id, ChatDTO = chatDTO, PartiesWithoutAccessResult = addChatParticipantsToNewChatResult?.PartiesWithoutAccessResult };
	}

	/// <summary>
	/// This is the import path. Apart from the note lock it runs no access or validation checks,
	/// and it skips the expiry check on create. Entries keep their own timestamps, and no domain
	/// events or seen markings are produced. Each AddChatEntry still returns its entries through
	/// GetChatEntries, which applies the current user's access and participant check.
	/// </summary>
	public CreateNewChatResult CreateNewChatFromF2Importer(F2Chat chat, List<F2ChatParticipant> chatParticipants, List<F2ChatEntry> chatEntries)
	{
		AssertNodeNotLocked(chat);

		ChatHandler.CreateChat(chat, checkExpire: false);

		UpdateChatParticipantsResult addChatParticipantsResult = null;

		if (chat.ParentIsDossier)
		{
			addChatParticipantsResult = ChatParticipantHandler.AddChatParticipantsToNewChat(chat, chatParticipants,
				partiesWithoutAccessArgs: null, checkPartyAccess: false);
		}

		// Only the last call's result is kept. Each result holds the chat's whole entry list, so
		// the last one covers every imported entry. With an empty chatEntries list this stays
		// null, and so do the DTO's ChatEntries.
		AddChatEntryResult addChatEntryResult = null;
		foreach (var chatEntry in chatEntries)
		{
			addChatEntryResult = AddChatEntry(
				chatEntry: chatEntry, partiesWithoutAccessArgs: null,
				overrideChatId: chat.Id, checkPartyAccess: false,
				isImporting: true,
				useConfirmationException: false, userConfirmed: false);
		}

		var chatDTO = new ChatDTO
		{
			Chat = GetChat(chat.Id, useLock: false),
			ChatParticipants = addChatParticipantsResult?.ChatParticipants,
			ChatEntries = addChatEntryResult?.ChatEntries
		};

		return new CreateNewChatResult() { ChatId = chat.Id, ChatDTO = chatDTO };
	}

	/// <summary>
	/// Missing chats, a missing read right and a chat the user is not a participant of all raise
	/// the same message. Callers therefore cannot tell absence from denial. Notes skip the
	/// participant test; read access to the parent is enough.
	/// </summary>
	public F2Chat GetChat(long chatId, bool useLock)
	{
		var chat = ChatHandler.GetChat(chatId, useLock);

		if (chat == null
			|| !AccessHandler.AccessRightRead(
				chat.ParentNodeId,
				CurrentUserInfo.StaffId,
				AccessHandler.GetAccessDimension(CurrentUserInfo))
			|| (chat.Type == F2Chat.F2ChatTypes.Chat
				&& !ChatParticipantHandler.IsUserParticipantOnChat(CurrentUserInformation.CurrentUserId, chatId)))
			throw new AccessDeniedException
			(
				_("Either the chat does not exist or you do not have access to it"),
				localizeMsg: false, showMessageOnClient: true
			);

		return chat;
	}

	/// <summary>
	/// This performs the same three-way check as GetChat, but always reads without a lock.
	/// </summary>
	public List<F2ChatEntry> GetChatEntries(long chatId)
	{
		var chat = ChatHandler.GetChat(chatId, false);

		if (chat == null
			|| !AccessHandler.AccessRightRead(chat.ParentNodeId, CurrentUserInfo.StaffId,
				AccessHandler.GetAccessDimension(CurrentUserInfo))
			|| (chat.Type == F2Chat.F2ChatTypes.Chat
				&& !ChatParticipantHandler.IsUserParticipantOnChat(CurrentUserInformation.CurrentUserId, chatId)))
			throw new AccessDeniedException
			(
				_("Either the chat does not exist or you do not have access to it"),
				localizeMsg: false, showMessageOnClient: true
			);

		return ChatHandler.GetChatEntries(chatId);
	}

	/// <summary>
	/// The stored chat is read with a lock and used for the lock check. The incoming chat is used
	/// for the expiry check, so an update that turns a note into an expiring one is rejected. Only
	/// the read right is checked here, not participation.
	/// </summary>
	public void UpdateChat(F2Chat chat)
	{
		Condition.Requires(chat, nameof(chat)).IsNotNull();

		var oldChat = GetChatWithAccessCheck(chat.Id, uselock: true);

		AssertNodeNotLocked(oldChat);
		ValidateNoteCannotExpire(chat);

		ChatHandler.UpdateChat(chat);
	}

	public void DeleteChat(DeleteChatArgs args)
	{
		var chat = GetChatWithAccessCheck(args.ChatId, uselock: true);

		AssertNodeNotLocked(chat);

		// DeleteChat receives the first entry from the list, or null when the chat has none.
		var chatEntries = ChatHandler.GetChatEntries(chat.Id);

		F2ChatEntry chatEntry = null;
		if (chatEntries != null && chatEntries.Count > 0)
		{
			chatEntry = chatEntries[0];
		}

		ChatHandler.DeleteChat(chat, chatEntry);
	}

	/// <summary>
	/// The entry is stored, the chat is re-read, and then, unless importing, the event is raised
	/// and seen markings are updated. originalWrittenByDocId is the current user's id, not a field
	/// of chatEntry. Throws ChatNotFoundException for an unknown chat id. The result's entries come
	/// from GetChatEntries, which repeats the access and participant check.
	/// </summary>
	public AddChatEntryResult AddChatEntry(F2ChatEntry chatEntry, PartiesWithoutAccessArgs partiesWithoutAccessArgs, long? overrideChatId = null, bool checkPartyAccess = true, 
			bool isImporting = false, bool useConfirmationException = false, bool userConfirmed = false, bool firstEntryOfNewlyCreatedChat = false)
	{
		using (APMGlobal.ExecuteInAPMSpan("AddChatEntry", "chat"))
		{
			Condition.Requires(chatEntry, nameof(chatEntry)).IsNotNull();
			PartiesWithoutAccessResult transactionResult = null;
			// Imported entries keep their timestamp. All others get the server's local time, which
			// overwrites any value the caller set.
			if (!isImporting)
				chatEntry.TimeStamp = DateTime.Now;

			int originalWrittenByDocId = CurrentUserInformation.CurrentUserId;
			// When given, overrideChatId replaces the entry's ChatId before the chat is looked up,
			// so the entry always belongs to the chat that was checked.
			if (overrideChatId != null)
				chatEntry.ChatId = (long)overrideChatId;

			long chatId = chatEntry.ChatId;
			var chat = ChatHandler.GetChat(chatId, false);
			if (chat == null)
				throw new ChatNotFoundException();

			if (checkPartyAccess && !AccessHandler.AccessRightRead(chat.ParentNodeId, CurrentUserInfo.StaffId))
				throw new AccessDeniedException
				(
					_("Either the dossier does not exist or you do not have access to it"),
					localizeMsg: false, showMessageOnClient: true
				);

			AssertNodeNotLocked(chat);

			// CanAddChatEntry runs only for dossier chats with access checking on. Its result is
			// returned as PartiesWithoutAccessResult, and useConfirmationException and
			// userConfirmed are passed straight through to it.
			if (chat.ParentIsDossier && checkPartyAccess)
			{
				transactionResult = ChatParticipantHandler.CanAddChatEntry(chat, originalWrittenByDocId, chat.Type,
					partiesWithoutAccessArgs, useConfirmationException, userConfirmed);
			}

			var chatEntryId = ChatEntryHandler.Create(chatEntry);

			// The chat is re-read after the insert so that the event and the inbox move use the
			// chat as it is once the entry exists.
			chat = ChatHandler.GetChat(chatId, false);
			if (chat == null)
				throw new ChatNotFoundException();

			if (!isImporting)
			{
				PrivaVia.Utility.DomainEvents.Raise(new ChatEntryAddedDomainEvent(CurrentUserInfo, chat, chatEntry, firstEntryOfNewlyCreatedChat));

				// Order matters here. All seen marks are cleared first, then the writer is marked
				// as having seen the new entry id. Reversing the two calls would erase the
				// writer's own mark, so their own message would show as unread.
				if (!firstEntryOfNewlyCreatedChat && chat.ParentIsDossier)
				{
					ChatParticipantHandler.RemoveSeenMarkingForAllParticipants(chatId);
					ChatParticipantHandler.SetSeenMarkingForParticipant(chatId, originalWrittenByDocId, CurrentUserInfo.OrganizationId, chatEntryId);
					ChatParticipantHandler.MoveToInboxes(chat, originalWrittenByDocId);
				}
			}

			return new AddChatEntryResult() { ChatEntries = GetChatEntries(chatId), PartiesWithoutAccessResult = transactionResult };

		}
	}

	/// <summary>
	/// Adds the current user as a participant, then posts the entry. Case notes skip the
	/// participant step, because their participants cannot be altered.
	/// </summary>
	public AddChatEntryResult AddMeAndAddChatEntry(AddMeAndAddChatEntryArgs args)
	{
		using (APMGlobal.ExecuteInAPMSpan("AddMeAndAddChatEntry", "chat"))
		{
			Condition.Requires(args, nameof(args)).IsNotNull();

			var userDocId = CurrentUserInformation.CurrentUserId;
			var chat = GetChatWithAccessCheck(args.ChatId, false);
			PartiesWithoutAccessResult partiesWithoutAccessResult = null;
			if (chat.Type != F2Chat.F2ChatTypes.Note || !chat.ParentIsCase)
			{
				partiesWithoutAccessResult =
					AddChatParticipants(new AddChatParticipantsArgs { UserDocIds = new[] { userDocId }, ChatId = args.ChatId, PartiesWithoutAccessArgs = args.PartiesWithoutAccessArgs }).PartiesWithoutAccessResult;
			}

			var addChatEntryArgs = new F2ChatEntry(args.Text, args.ChatId, userDocId, null);
			// When impersonating, the entry records the logged-on user's staff id and name as the
			// writer.
			if (CurrentUserInfo.IsImpersonating)
			{
				addChatEntryArgs.WrittenByUserStaffId = CurrentUserInfo.LogOnUserStaffId;
				addChatEntryArgs.WrittenByUserName = CurrentUserInfo.LogOnUsername;
			}
			var addChatEntryResult = AddChatEntry(addChatEntryArgs, args.PartiesWithoutAccessArgs, null, true, useConfirmationException: args.UseConfirmationException, userConfirmed: args.UserConfirmed);
			// A participant-step result takes precedence. Only when adding the user produced null
			// is the entry step's PartiesWithoutAccessResult kept.
			addChatEntryResult.PartiesWithoutAccessResult = partiesWithoutAccessResult ?? addChatEntryResult.PartiesWithoutAccessResult;
			return addChatEntryResult;
		}
	}

	/// <summary>
	/// The seen mark is written before the participants and the chat are read, so the returned data
	/// already includes it.
	/// </summary>
	public SetChatSeenDTO SetChatSeenByCurrentUser(SetChatSeenArgs args)
	{
		Condition.Requires(args, nameof(args)).IsNotNull();

		ChatParticipantHandler.SetSeenMark(new SetSeenMarkArgs(args.OrganizationId, args));

		var chatParticipants = GetChatParticipants(args.ChatId);

		return new SetChatSeenDTO() { Chat = GetChatWithAccessCheck(args.ChatId, false), UpdatedParticipants = chatParticipants };
	}

	public ChatUpdatedDTO SetChatExpires(SetChatExpiresArgs args)
	{
		Condition.Requires(args, nameof(args)).IsNotNull();

		// Expires is set on the locked copy before validation. A note set to expire throws
		// ArgumentException before anything is stored.
		var chat = GetChatWithAccessCheck(args.ChatId, uselock: true);
		chat.Expires = args.Expires;

		ValidateNoteCannotExpire(chat);

		ChatHandler.UpdateChat(chat);
		return new ChatUpdatedDTO() { Chat = GetChatWithAccessCheck(args.ChatId, false) };
	}

	/// <summary>
	/// The modes are checked in order: indefinite mute wins over Unmute, and otherwise the duration
	/// is used. The user must already be a participant, or a ValidationException is raised. The
	/// participant row is read with a lock before it is changed.
	/// </summary>
	public ChatUpdatedDTO SetChatMuted(MuteChatArgs args)
	{
		Condition.Requires(args, nameof(args)).IsNotNull();

		var chat = GetChatWithAccessCheck(args.ChatId, uselock: false);

		F2ChatParticipant userParticipant = ChatParticipantHandler.GetUserChatParticipant(args.ChatId, CurrentUserInformation.CurrentUserId, useLock: true);
		if (userParticipant == null)
		{
			throw new ValidationException(_("{0} is not a participant on this chat, and therefore cannot be muted", CurrentUserInfo.Username));
		}

		if (args.MuteIndefinitely)
		{
			userParticipant.MuteEndDate = DateTime.MaxValue;
		}
		else if (args.Unmute)
		{
			userParticipant.MuteEndDate = null;
		}
		else
		{
			// The end time uses the database clock, not the web server's. For example,
			// DurationInMinutes 90 gives TimeSpan(0, 90, 0), which is 1h30m, so the mute ends at
			// database now plus 1:30.
			DateTime now = new DBHandler().Now;
			userParticipant.MuteEndDate = now + new TimeSpan(0, args.DurationInMinutes, 0);
		}

		ChatParticipantHandler.UpdateChatParticipant(userParticipant);

		return new ChatUpdatedDTO() { Chat = GetChatWithAccessCheck(args.ChatId, false), UpdatedParticipants = GetChatParticipants(args.ChatId) };
	}

	/// <summary>
	/// Dispatches on the runtime type of args, and the first matching case wins. Single-party cases
	/// look up one party and throw MissingResourceException when it is not found. Group cases
	/// gather parties from the parent dossier or the current user and add them all with one call.
	/// Case notes are rejected before any lookup happens. An unknown args type throws
	/// NotImplementedException.
	/// </summary>
	public UpdateChatParticipantsResult AddParticipantToChat(AddParticipantToChatArgs args)
	{
		Condition.Requires(args, nameof(args)).IsNotNull();

		var chat = ChatHandler.GetChat(args.ChatId);
		ChatParticipantHandler.CheckAccessToChat(chat);

		if (chat.ParentIsCase)
			throw new ValidationException(_("Participants on case notes cannot be altered"));

		switch (args)
		{
			case AddUserToChatArgs userArgs:
				var person = EsdhPartyHandler.GetPartyFromPartyRegistry(userArgs.DocId, CurrentUserInfo);

				if (person == null)
					throw new MissingResourceException(_("Party with docid {0} not found.", userArgs.DocId));

				return ChatParticipantHandler.AddChatParticipant(new F2ChatParticipant(person), chat, userArgs.PartiesWithoutAccessArgs, true);
			case AddUnitToChatArgs unitArgs:
				var unit = EsdhPartyHandler.GetPartyFromPartyRegistry(unitArgs.DocId, CurrentUserInfo);

				if (unit == null)
					throw new MissingResourceException(_("Party with docid {0} not found.", unitArgs.DocId));

				return ChatParticipantHandler.AddChatParticipant(new F2ChatParticipant(unit), chat, unitArgs.PartiesWithoutAccessArgs, true);
			case AddDistributionListToChatArgs distributionListArgs:
				var distribution = EsdhPartyHandler.GetPartyFromPartyRegistry(distributionListArgs.DocId, CurrentUserInfo);

				if (distribution == null)
					throw new MissingResourceException(_("Party with docid {0} not found.", distributionListArgs.DocId));

				return ChatParticipantHandler.AddChatParticipant(new F2ChatParticipant(distribution), chat, distributionListArgs.PartiesWithoutAccessArgs, true);
			case AddSenderAndRecipientsToChatArgs senderAndRecipientsArgs:
				var senderAndRecipients = GetSenderAndRecipientsAsChatParties(new GetSenderAndRecipientsAsChatPartiesArgs(chat.ParentNodeId)).SenderAndRecipients;
				return ChatParticipantHandler.AddChatParticipants(senderAndRecipients.Select(chatParty => new F2ChatParticipant(chatParty)), chat, senderAndRecipientsArgs.PartiesWithoutAccessArgs, true);
			case AddResponsibleAndAdditionalCaseworkersToChatArgs responsibleAndAdditionalCaseWorkersArgs:
				var responsibleAndAdditionalCaseWorkers = GetResponsibleAndAdditionalCaseWorkersAsChatParties(new GetResponsibleAndAdditionalCaseWorkersAsChatPartiesArgs(chat.ParentNodeId)).ResponsibleAndAdditionalCaseWorkers;
				return ChatParticipantHandler.AddChatParticipants(responsibleAndAdditionalCaseWorkers.Select(chatParty => new F2ChatParticipant(chatParty)), chat, responsibleAndAdditionalCaseWorkersArgs.PartiesWithoutAccessArgs, true);
			case AddApproversWhoHaveApprovedToChatArgs approversWhoHaveApprovedArgs:
				var approvers = GetApproversWhoHaveApprovedAsChatParties(new GetApproversWhoHaveApprovedAsChatPartiesArgs(chat.ParentNodeId)).Approvers;
				return ChatParticipantHandler.AddChatParticipants(approvers.Select(chatParty => new F2ChatParticipant(chatParty)), chat, approversWhoHaveApprovedArgs.PartiesWithoutAccessArgs, true);
			case AddMySecretariatToChatArgs mySecretariatArgs:
				var mySecretariat = GetMySecretariatAsChatParties().Secretariat;
				return ChatParticipantHandler.AddChatParticipants(mySecretariat.Select(chatParty => new F2ChatParticipant(chatParty)), chat, mySecretariatArgs.PartiesWithoutAccessArgs, true);
			default:
				throw new NotImplementedException($"Unknown type: {args.GetType()}");
		}
	}

	/// <summary>
	/// The choice follows this priority: an unread note the user takes part in, then any unread
	/// chat, then any note, then the first item. It returns null when the list is empty. Within
	/// each tier the handler's list order decides.
	/// </summary>
	public F2Chat GetLatestChatOrNoteOnDossierForMe(long dossierNodeId)
	{
		var chatsAndNotesForMe = GetChatsForDossierForMe(dossierNodeId, ChatHandler.DossierNoteMode.includeAllDossierNotes, throwExceptionOnMissingDossierAccess: false);

		var unreadNote = chatsAndNotesForMe.FirstOrDefault(c => c.IsNote && c.IsChatParticipant && !c.SeenByCurrentUser);
		if (unreadNote != null)
			return unreadNote;

		var unreadChat = chatsAndNotesForMe.FirstOrDefault(c => !c.IsNote && !c.SeenByCurrentUser);
		if (unreadChat != null)
			return unreadChat;

		var read = chatsAndNotesForMe.FirstOrDefault(c => c.IsNote);
		if (read != null)
			return read;

		return chatsAndNotesForMe.FirstOrDefault();
	}

	/// <summary>
	/// Returns an empty list, not an error, for a dossier that is not the active version. When
	/// throwExceptionOnMissingDossierAccess is false, it also returns an empty list when the user
	/// lacks access.
	/// </summary>
	public List<F2Chat> GetChatsForDossierForMe(long dossierNodeId, ChatHandler.DossierNoteMode mode, bool throwExceptionOnMissingDossierAccess = true, bool hideEmptyChats = false)
	{
		int staffId = CurrentUserInformation.CurrentUserId;

		// These are the org ids of the user's active job memberships, passed so the handler can
		// include chats reached through them.
		var impersonatedUsersOrgIds = CurrentUserInfo.Memberships.Where(m => m.IsJob && m.IsActive).Select(m => m.OrgId).ToList();

		if (!AccessHandler.AccessRightRead(dossierNodeId, CurrentUserInfo.StaffId, AccessHandler.GetAccessDimension(CurrentUserInfo)))
		{
			if (throwExceptionOnMissingDossierAccess)
				throw new AccessDeniedException
				(
					_("Either the dossier does not exist or you do not have access to it"),
					localizeMsg: false, showMessageOnClient: true
				);
			return new List<F2Chat>();
		}

		if (!F2DossierHandler.IsActiveVersion(dossierNodeId))
			return new List<F2Chat>();

		var chats = ChatHandler.GetChatsForDossierForUser(dossierNodeId, staffId, impersonatedUsersOrgIds, mode);

		// A chat with no entries has LatestEntryId 0.
		if (hideEmptyChats)
			chats = chats.Where(c => c.LatestEntryId != 0).ToList();

		return chats;
	}

	/// <summary>
	/// Case parents return only case notes, behind their own read check. Dossier parents always
	/// throw when access is missing.
	/// </summary>
	public List<F2Chat> GetChatsAndNotesForMe(long nodeId, bool ownerIsCase)
	{
		if (ownerIsCase)
		{
			if (!AccessHandler.AccessRightRead(nodeId, CurrentUserInfo.StaffId, AccessHandler.GetAccessDimension(CurrentUserInfo)))
				throw new AccessDeniedException
				(
					_("Either the notes do not exist or you do not have access to them"),
					localizeMsg: false, showMessageOnClient: true
				);

			return ChatHandler.GetNotesForCase(nodeId);
		}
		else
		return GetChatsForDossierForMe(nodeId, ChatHandler.DossierNoteMode.includeAllDossierNotes,
			throwExceptionOnMissingDossierAccess: true);
	}

	/// <summary>
	/// This is a light projection used to detect which chats changed, without fetching entries.
	/// </summary>
	public List<ChatLastUpdatedInfo> GetChatLastUpdatedInfoOnDossierForMe(long dossierNodeId)
	{
		var chatsForMe = GetChatsForDossierForMe(dossierNodeId, ChatHandler.DossierNoteMode.includeAllDossierNotes,
			throwExceptionOnMissingDossierAccess: true);

		return chatsForMe.Select(c =>
			new ChatLastUpdatedInfo(
				c.Id,
				c.LastEntriesDateTime,
				c.LastEntriesChatParticipant
			)).ToList();
	}

	/// <summary>
	/// Entries are returned only on initial load or when the chat has newer entries than the caller
	/// last saw. Otherwise EntriesUpdated keeps its default and ChatEntries is not set.
	/// Participants are always included.
	/// </summary>
	public ChatDTO GetChatDTO(ChatUpdateArguments args)
	{
		ChatDTO chatDTO = new ChatDTO();

		var chat = ChatHandler.GetChat(args.ChatId);

		if (chat == null
			|| !AccessHandler.AccessRightRead(chat.ParentNodeId, CurrentUserInfo.StaffId, AccessHandler.GetAccessDimension(CurrentUserInfo))
			|| (chat.Type == F2Chat.F2ChatTypes.Chat
				&& !ChatParticipantHandler.IsUserParticipantOnChat(CurrentUserInformation.CurrentUserId, args.ChatId)))
			throw new AccessDeniedException
			(
				_("Either the chat does not exist or you do not have access to it"),
				localizeMsg: false, showMessageOnClient: true
			);

		if (args.MarkAsRead)
		{
			ChatParticipantHandler.SetSeenMark(new SetSeenMarkArgs(null, args.ChatId, true,
				(long?)chat.LatestEntryId)); // Must mark read before reading entries, to avoid the entries showing as unread
			// The chat is re-read after marking, so the returned chat carries the updated seen
			// state.
			chat = ChatHandler.GetChat(args.ChatId);
		}
		chatDTO.Chat = chat;

		// If chats were never checked earlier or chat is newer than user's previous check, return list of entries
		if (args.IsInitialLoad || chat.LastEntriesDateTime > args.LastEntriesDateTime)
		{
			chatDTO.EntriesUpdated = true;
			chatDTO.ChatEntries = ChatHandler.GetChatEntries(args.ChatId);
		}
		chatDTO.ChatParticipants = ChatParticipantHandler.GetChatParticipants(args.ChatId);

		return chatDTO;
	}

	/// <summary>
	/// Requested participant ids are grouped by chat, and each chat is checked once. For example,
	/// participants from chats 7, 7 and 9 give the set {7, 9}, so there are two lookups. Chats the
	/// user cannot see are skipped silently and are not reported as errors.
	/// </summary>
	public ChangedChatParticipantsDTO GetChangedChatParticipants(GetChangedChatParticipantsArgs args)
	{
		List<F2ChatParticipant> chatParticipants = ChatParticipantHandler.ReadFromIds(args.ChatParticipantIds.ToList());
		var chatIds = chatParticipants.Select(cp => cp.ChatId).ToHashSet();
		List<ChangedChatParticipantDTO> changedChatParticipantDTOs = new List<ChangedChatParticipantDTO>();

		foreach (var chatId in chatIds)
		{
			var chat = ChatHandler.GetChat(chatId);

			if (chat == null
				|| !AccessHandler.AccessRightRead(chat.ParentNodeId, CurrentUserInfo.StaffId, AccessHandler.GetAccessDimension(CurrentUserInfo))
				|| (chat.Type == F2Chat.F2ChatTypes.Chat
					&& !ChatParticipantHandler.IsUserParticipantOnChat(CurrentUserInformation.CurrentUserId, chatId)))
				// This is completely okay: supplied list contains possibly invalid chatParticipantIds
				continue;

			var changedChatParticipantsUnderOneChatId = chatParticipants.Where(cp => cp.ChatId == chatId).ToList();

			List<F2ChatParticipant> populatedChatParticipants =
				ChatParticipantHandler.PopulateChatParticipants(chat, changedChatParticipantsUnderOneChatId);
			foreach (F2ChatParticipant chatParticipant in populatedChatParticipants)
				changedChatParticipantDTOs.Add(new ChangedChatParticipantDTO(chat.ParentNodeId, chatParticipant));
		}

		ChangedChatParticipantsDTO changedChatParticipantsDTO = new ChangedChatParticipantsDTO(changedChatParticipantDTOs);

		return changedChatParticipantsDTO;
	}

	public List<F2Chat> GetNotes(long nodeId)
	{
		if (!AccessHandler.AccessRightRead(nodeId, CurrentUserInfo.StaffId, AccessHandler.GetAccessDimension(CurrentUserInfo)))
			throw new AccessDeniedException
			(
				_("Either the notes do not exist or you do not have access to them"),
				localizeMsg: false, showMessageOnClient: true
			);

		var result = ChatHandler.GetNotes(nodeId);

		return result;
	}

	/// <summary>
	/// Access is checked before the type, so a user without read access never learns that the id
	/// exists. An id that belongs to a chat of type Chat yields MissingResourceException.
	/// </summary>
	public F2Chat GetNote(long noteId)
	{
		var note = ChatHandler.GetChat(noteId, useLock: false);

		if (note == null
			|| !AccessHandler.AccessRightRead(note.ParentNodeId, CurrentUserInfo.StaffId, AccessHandler.GetAccessDimension(CurrentUserInfo)))
			throw new AccessDeniedException
			(
				_("Either the notes do not exist or you do not have access to them"),
				localizeMsg: false, showMessageOnClient: true
			);

		if (note.Type != F2Chat.F2ChatTypes.Note)
			throw new MissingResourceException($"Note with ID {noteId} not found.");

		return note;
	}

	/// <summary>
	/// A blank or whitespace title is stored as null, which clears it. Titles of 256 characters or
	/// more are rejected, so 255 is the longest accepted. The save goes through UpdateChat, which
	/// re-reads the chat with a lock and runs its own checks.
	/// </summary>
	public void SetChatTitle(SetChatTitleArgs args)
	{
		Condition.Requires(args, nameof(args)).IsNotNull();

		var chat = GetChat(args.ChatId, useLock: false);

		if (string.IsNullOrWhiteSpace(args.Title))
			args.Title = null;

		if (args.Title != null && args.Title.Length >= 256)
			throw new ValidationException(_("The title cannot exceed 255 characters"));

		chat.Title = args.Title;
		UpdateChat(chat);
	}

	/// <summary>
	/// Works like SetChatTitle, but loads through GetNote. That method requires the Note type and
	/// has no participant check.
	/// </summary>
	public void SetNoteTitle(SetChatTitleArgs args)
	{
		Condition.Requires(args, nameof(args)).IsNotNull();

		var note = GetNote(args.ChatId);

		if (string.IsNullOrWhiteSpace(args.Title))
			args.Title = null;

		if (args.Title != null && args.Title.Length >= 256)
			throw new ValidationException(_("The title cannot exceed 255 characters"));

		note.Title = args.Title;
		UpdateChat(note);
	}

	/// <summary>
	/// The distribution list is expanded only to parties within the current user's authority.
	/// </summary>
	public List<ChatParty> GetChatPartiesFromDistributionList(int distributionListDocId)
	{
		return new DistributionListService().ExpandDistributionList(distributionListDocId, limitToAuthority: CurrentUserInfo.AuthorityId)
			.Select(esdhParty => new ChatParty(esdhParty)).ToList();
	}

	/// <summary>
	/// Collects approvers from every step whose status is Approved or RequestedApprovalExpired. It
	/// drops entries without an approver doc id, removes duplicate parties and filters out inactive
	/// ones. It returns an empty list when the dossier has no approval process.
	/// </summary>
	public GetApproversWhoHaveApprovedAsChatPartiesResult GetApproversWhoHaveApprovedAsChatParties(
		GetApproversWhoHaveApprovedAsChatPartiesArgs args)
	{
		Condition.Requires(args, nameof(args)).IsNotNull();

		var approvalProcessDTO = ApprovalProcessService.GetApprovalProcess(new GetApprovalProcessArgs { DossierNodeId = args.DossierNodeId });

		if (approvalProcessDTO == null)
			return new GetApproversWhoHaveApprovedAsChatPartiesResult(new List<ChatParty>(0));

		var approvers = new List<ApprovalActorBaseDTO>();
		foreach (ApprovalStepBaseDTO approvalStep in approvalProcessDTO.Steps)
		{
			foreach (ApprovalActorBaseDTO approver in approvalStep.Approvers)
			{
				if (approver.ApprovalStatus == ApprovalStatus.Approved || approver.ApprovalStatus == ApprovalStatus.RequestedApprovalExpired)
				{
					approvers.Add(approver);
				}
			}
		}

		var parties = EsdhPartyHandler.GetDistinctParties(approvers.Where(a => a.IApproverDocId != null).Select(a => a.IApproverDocId.Value), CurrentUserInfo);

		var result = FilterAndConvertToChatParty(parties);
		return new GetApproversWhoHaveApprovedAsChatPartiesResult(result);
	}

	public GetResponsibleAndAdditionalCaseWorkersAsChatPartiesResult GetResponsibleAndAdditionalCaseWorkersAsChatParties(
	GetResponsibleAndAdditionalCaseWorkersAsChatPartiesArgs args)
	{
		Condition.Requires(args, nameof(args)).IsNotNull();

		var responsible = EsdhPartyHandler.GetResponsible(args.DossierNodeId, CurrentUserInfo);
		var additionalCaseWorkers = EsdhPartyHandler.GetAdditionalCaseWorkers(args.DossierNodeId, CurrentUserInfo);

		// The responsible party is prepended, so it comes first, ahead of the additional
		// caseworkers.
		var result = FilterAndConvertToChatParty(additionalCaseWorkers.Prepend(responsible));
		return new GetResponsibleAndAdditionalCaseWorkersAsChatPartiesResult(result);
	}

	public GetMySecretariatAsChatPartiesResult GetMySecretariatAsChatParties()
	{
		// Parties come from each UserId returned for the current staff id in the Approvals
		// impersonation scope, with duplicates removed.
		var impersonations = ImpersonationHandler.GetOnBehalfOfForUser(CurrentUserInfo.StaffId, ImpersonationScope.Approvals);

		var parties = EsdhPartyHandler.GetDistinctParties(impersonations.Select(u => u.UserId), CurrentUserInfo);

		var mySecretariat = FilterAndConvertToChatParty(parties);
		return new GetMySecretariatAsChatPartiesResult(mySecretariat);
	}

	public GetSenderAndRecipientsAsChatPartiesResult GetSenderAndRecipientsAsChatParties(
		GetSenderAndRecipientsAsChatPartiesArgs args)
	{
		Condition.Requires(args, nameof(args)).IsNotNull();

		var senderAndAllReceivers = EsdhPartyHandler.GetSenderAndAllReceivers(new GetSenderAndAllReceiversArgs { DossierNodeId = args.DossierNodeId }, CurrentUserInfo);

		// Only parties internal to the current user's authority are kept, so external senders and
		// recipients are never offered.
		var internalParties = senderAndAllReceivers.Where(p => p.IsInternalToAuthority(CurrentUserInfo.AuthorityId)).ToList();

		var result = FilterAndConvertToChatParty(internalParties);
		return new GetSenderAndRecipientsAsChatPartiesResult(result);
	}

	/// <summary>
	/// Inactive parties are dropped here for every party-list helper above.
	/// </summary>
	private static List<ChatParty> FilterAndConvertToChatParty(IEnumerable<EsdhParty> parties) =>
		parties.Where(p => p.PartyActive).Select(p => new ChatParty(p)).ToList();

    /// <summary>
    /// Checks only the read right on the parent, not participation, so non-participants with
    /// dossier access can list participants.
    /// </summary>
    public List<F2ChatParticipant> GetChatParticipants(long chatId)
    {
        var chat = ChatHandler.GetChat(chatId);

		if (chat == null || !AccessHandler.AccessRightRead(chat.ParentNodeId, CurrentUserInfo.StaffId, AccessHandler.GetAccessDimension(CurrentUserInfo)))
			throw new AccessDeniedException
			(
				_("Either the chat does not exist or you do not have access to it"),
				localizeMsg: false, showMessageOnClient: true
			);

		return ChatParticipantHandler.GetChatParticipants(chatId);
    }

    /// <summary>
    /// Hands straight through to ChatHandler; this method adds no access check of its own.
    /// </summary>
    public List<F2Chat> GetAllChatsForCurrentUser()
    {
        return ChatHandler.GetAllChatsForCurrentUser();
    }

    /// <summary>
    /// UserDocIds and PartyTypes may both be set. The parties they yield are combined into one add.
    /// </summary>
    public class AddChatParticipantsArgs
	{
		public int[] UserDocIds { get; set; }
		public HashSet<PartyType> PartyTypes { get; set; }
		public long ChatId { get; set; }
		public PartiesWithoutAccessArgs PartiesWithoutAccessArgs { get; set; }
	}

	public UpdateChatParticipantsResult AddChatParticipants(AddChatParticipantsArgs args)
	{
		Condition.Requires(args, nameof(args)).IsNotNull();

		var chat = new ChatHandler().GetChat(args.ChatId);
		if (chat == null)
			throw new ChatNotFoundException();

		var participants = new List<F2ChatParticipant>();

		if (args.UserDocIds != null && args.UserDocIds.Any())
		{
			var participantsFromUsers = args.UserDocIds.Select(u => new F2ChatParticipant(ChatPartyHandler.GetChatPartyFromPartyRegistry(u, CurrentUserInfo))).ToList();

			participants.AddRange(participantsFromUsers);
		}

		if (args.PartyTypes != null && args.PartyTypes.Any())
		{
			var participantsFromPartyTypes = EsdhPartyHandler.GetNodePartiesByPartyType(chat.ParentNodeId, args.PartyTypes, CurrentUserInfo).Select(p => new F2ChatParticipant(p)).ToList();
			participants.AddRange(participantsFromPartyTypes);
		}

		UpdateChatParticipantsResult result;
		// With nothing to add, the current participants are returned and nothing is written.
		if (!participants.Any())
		{
			result = new UpdateChatParticipantsResult();
			result.ChatParticipants = ChatParticipantHandler.GetChatParticipants(chat.Id);
		}
		else
			result = ChatParticipantHandler.AddChatParticipants(participants, chat, args.PartiesWithoutAccessArgs, true);
		return result;
	}

	public UpdateChatParticipantsResult RemoveChatParticipant(int userDocId, long chatId)
	{
		return RemoveChatParticipants(new(){ userDocId }, chatId);
	}

	/// <summary>
	/// Each doc id is resolved through the party registry before removal. If no participants remain
	/// and the chat is not a note, the whole chat is deleted.
	/// </summary>
	public UpdateChatParticipantsResult RemoveChatParticipants(List<int> userDocIds, long chatId)
	{
		UpdateChatParticipantsResult result = ChatParticipantHandler.RemoveChatParticipants(userDocIds.Select(u => new F2ChatParticipant(ChatPartyHandler.GetChatPartyFromPartyRegistry(u, CurrentUserInfo))).ToList(), chatId);

		if (result.ChatParticipants.None() && !ChatHandler.GetChat(chatId, false).IsNote)
			ChatHandler.Delete(chatId);
		return result;
	}

	/// <summary>
	/// Node locks apply only to notes. Chats and a null chat pass without a lock lookup.
	/// </summary>
	private void AssertNodeNotLocked(F2Chat chat)
	{
		if (chat != null && chat.Type == F2Chat.F2ChatTypes.Note)
			LockService.AssertNotLocked(chat.ParentNodeId);
	}

	/// <summary>
	/// Unlike GetChat, this check omits the access dimension and the participant test, so any user
	/// with read access to the parent passes.
	/// </summary>
	private F2Chat GetChatWithAccessCheck(long chatId, bool uselock)
	{
		var chat = ChatHandler.GetChat(chatId, uselock);

		if (chat == null || !AccessHandler.AccessRightRead(chat.ParentNodeId, CurrentUserInfo.StaffId))
			throw new AccessDeniedException
			(
				_("Either the chat does not exist or you do not have access to it"),
				localizeMsg: false, showMessageOnClient: true
			);

		return chat;
	}

	/// <summary>
	/// Throws ArgumentException rather than the ValidationException used for the other rules in
	/// this class.
	/// </summary>
	private void ValidateNoteCannotExpire(F2Chat chat)
	{
		if (chat.Type == F2Chat.F2ChatTypes.Note && chat.Expires)
			throw new ArgumentException("Notes cannot expire.");
	}

	/// <summary>
	/// Only dossier parents must be the active version. Other parents pass without a check.
	/// </summary>
	private void ValidateCreateOnOldVersion(F2Chat chat, bool parentIsDossier)
	{
		if (!parentIsDossier)
			return;
		if (!F2DossierHandler.IsActiveVersion(chat.ParentNodeId))
			throw new ValidationException(_("Chats can only be created on the active version of a dossier"));
	}
}
