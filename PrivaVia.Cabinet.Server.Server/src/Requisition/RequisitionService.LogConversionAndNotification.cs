/*
 * Turns the date and actor fields of an older-design requisition into individual log events, and
 * also holds the notification helpers and the send entry points of RequisitionService.
 * ConvertOldReqiusitionToNewRequisition calls one converter per set date or flag. Each converter
 * resolves the acting party through GetPartyFromRegister, and the sent event also resolves the
 * receiver through the executor list. A missing actor id only adds a warning and skips that event.
 * An unresolvable party adds an error and either skips the event or throws, depending on
 * ignoreErrors. The NotifyParty and AddToInboxUnread overloads all end in the versions that take a
 * bool unit flag and a built PushServiceDossierMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia;
using PrivaVia.Authenticate.Client;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.F2;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.SharedServices;
using PrivaVia.StringUtility;
using PushService.Messages;
using PrivaVia.Cabinet.Server.Server.Dossier.DossierSend;
using static PrivaVia.StringUtility.Utility;
using System.Security.Cryptography;
using PrivaVia.Utility;
using PrivaVia.Utility.StringExtensions;
using PrivaVia.F2.Messages;
using PrivaVia.Localization;
using PrivaVia.Windows;
using PrivaVia.DBAppSettings;
using PrivaVia.Product.F2.Common.Documents;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.Cabinet.Server.Server.Users;
using PrivaVia.Cabinet.Server.Server.F2.Services;
using System.IO;
using PrivaVia.Cabinet.Server.Server.NodeInfo;
using PrivaVia.Cabinet.Server.Server.PushNotifications;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Product.F2.Common.Dossiers;
using PrivaVia.Product.F2.Common.DossierOperations;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.Requisition
{
	public partial class RequisitionService : IRequisitionService, ISendDossierService
	{
		/// <summary>
		/// Always tries the created event first, then one event for each date or flag that is set.
		/// Warnings and skipped events do not stop the later steps. With ignoreErrors false, a
		/// party missing from the register throws before the save, so the requisition keeps its old
		/// design flag.
		/// </summary>
		private void ConvertOldReqiusitionToNewRequisition(Requisition requisition, ConvertOldRequisitionLogsResult result, bool ignoreErrors)
		{
			ConvertOldReqiusitionCreatedEvent(requisition, result, ignoreErrors);
			// Fetched once for the requisition's node and used only by the sent event, to match
			// the receiver against the executors.
			var executors = EsdhPartyHandler.GetExecutors(requisition.NodeId, CurrentUserInfo);
			if (requisition.SentDate != null)
				ConvertOldReqiusitionSentEvent(requisition, executors, result, ignoreErrors);
			if (requisition.EditedAfterSentDate != null)
				ConvertOldReqiusitionEditedAfterSendEvent(requisition, result, ignoreErrors);
			if (requisition.RetractedDate != null)
				ConvertOldReqiusitionRetractedEvent(requisition, result, ignoreErrors);
			if (requisition.SeenDate != null)
				ConvertOldReqiusitionAcceptedEvent(requisition, result, ignoreErrors);
			if (requisition.ExecutedDate != null)
				ConvertOldReqiusitionExecutedEvent(requisition, result, ignoreErrors);
			if (requisition.AnswerDossierNodeId != null)
				ConvertOldReqiusitionAnswerDossierEvent(requisition, result);
			if (requisition.AnswerSent && requisition.AnswerDossierNodeId != null)
				ConvertOldReqiusitionAnswerDossierSentEvent(requisition, result);
			if (requisition.AnswerApprovalApproved && requisition.AnswerDossierNodeId != null)
				ConvertOldReqiusitionAnswerDossierApprovedEvent(requisition, result);
			// The assessment converter takes the fields one by one rather than the requisition, so
			// the requisition id only appears in its warning text.
			if (requisition.AssessedDate != null)
				ConvertOldReqiusitionAssessmentEvent(requisition.Id, requisition.AssessedByDocId, requisition.AssessedByMembershipId, requisition.AssessedComment, requisition.AssessedDate.Value, result, ignoreErrors);
			if (requisition.ReceiverAssessedDate != null)
				ConvertOldRequisitionReceiverAssessedEvent(requisition, result, ignoreErrors);

			// Reached only when no converter threw, so IsLatestDesign is persisted together with
			// the requisition after all events are logged.
			requisition.IsLatestDesign = true;
			RequisitionHandler.Save(requisition);
		}

		private void ConvertOldReqiusitionCreatedEvent(Requisition requisition, ConvertOldRequisitionLogsResult result, bool ignoreErrors)
		{
			if (requisition.CreatedByDocId == null)
			{
				LogWarning($"The created date is set but the acting user information is missing from requisition with id: '{requisition.Id}', the created log event will therefore be skipped.", result);
				return;
			}

			// A null party means the register lookup failed with ignoreErrors true; the error is
			// already recorded, so the event is simply skipped.
			var party = GetPartyFromRegister(requisition.CreatedByDocId.Value, requisition.CreatedByMembershipId, result, ignoreErrors);
			if (party == null)
				return;
			LogCreatedEvent(requisition.Id, party.DocId, party.MembershipId, party.DisplayTitle, requisition.CreatedDate);
		}

		private void ConvertOldReqiusitionSentEvent(Requisition requisition, List<EsdhParty> executors, ConvertOldRequisitionLogsResult result, bool ignoreErrors)
		{
			// The receiver is resolved before the sender check. With ignoreErrors false, a
			// receiver missing from the register throws even when the sent event would be skipped
			// for a missing sender.
			var nodePartyInfo = new PartyInfo(requisition.ReceiverDocId, requisition.ReceiverMembershipId);
			var nodePartyForLog = GetNodePartyWithRegisterPartyAsFallbackForLog(nodePartyInfo, executors, result, ignoreErrors);

			if (requisition.SentByDocId == null)
			{
				LogWarning($"The sent date is set but the acting user information is missing from requisition with id: '{requisition.Id}', the sent log event will therefore be skipped.", result);
				return;
			}
			
			var serviceParty = GetPartyFromRegister(requisition.SentByDocId.Value, requisition.SentByMembershipId, result, ignoreErrors);
			if (serviceParty == null)
				return;
			// nodePartyForLog.NodePartyId is null whenever the receiver matched no executor, even
			// if the register supplied its title.
			LogSentEvent(nodePartyForLog.NodePartyId, requisition.Id, nodePartyForLog.DisplayTitle, serviceParty.DocId, serviceParty.MembershipId, serviceParty.DisplayTitle, requisition.SentDate);
		}

		private void ConvertOldReqiusitionEditedAfterSendEvent(Requisition requisition, ConvertOldRequisitionLogsResult result, bool ignoreErrors)
		{
			if (requisition.EditedAfterSentByDocId == null)
			{
				LogWarning($"The edited after send date is set but the acting user information is missing from requisition with id: '{requisition.Id}', the edited after send log event will therefore be skipped.", result);
				return;
			}

			// No membership id is passed, so this register lookup uses only the DocId.
			var serviceParty = GetPartyFromRegister(requisition.EditedAfterSentByDocId.Value, null, result, ignoreErrors);
			if (serviceParty == null)
				return;
			LogEditedAfterSendEvent(requisition.Id, serviceParty.DocId, serviceParty.MembershipId, serviceParty.DisplayTitle, requisition.EditedAfterSentDate);
		}

		private void ConvertOldReqiusitionRetractedEvent(Requisition requisition, ConvertOldRequisitionLogsResult result, bool ignoreErrors)
		{
			// no node party in retracted version
			if (requisition.RetractedByDocId == null)
			{
				LogWarning($"The retracted date is set but the acting user information is missing from requisition with id: '{requisition.Id}', the retraction log event will therefore be skipped.", result);
				return;
			}

			var serviceParty = GetPartyFromRegister(requisition.RetractedByDocId.Value, requisition.RetractedByMembershipId, result, ignoreErrors);
			if (serviceParty == null)
				return;
			LogRetractedEvent(null, requisition.Id, serviceParty.DocId, serviceParty.MembershipId, serviceParty.DisplayTitle, requisition.RetractedDate);
		}

		/// <summary>
		/// The old SeenDate and SeenBy fields become an accepted event without a comment.
		/// </summary>
		private void ConvertOldReqiusitionAcceptedEvent(Requisition requisition, ConvertOldRequisitionLogsResult result, bool ignoreErrors)
		{
			if (requisition.SeenByDocId == null)
			{
				LogWarning($"The accepted date is set but the acting user information is missing from requisition with id: '{requisition.Id}', the accepted log event will therefore be skipped.", result);
				return;
			}

			var serviceParty = GetPartyFromRegister(requisition.SeenByDocId.Value, requisition.SeenByMembershipId, result, ignoreErrors);
			if (serviceParty == null)
				return;
			LogAcceptedWithoutCommentEvent(requisition.Id, serviceParty.DocId, serviceParty.MembershipId, serviceParty.DisplayTitle, requisition.SeenDate);
		}

		private void ConvertOldRequisitionReceiverAssessedEvent(Requisition requisition, ConvertOldRequisitionLogsResult result, bool ignoreErrors)
		{
			if (requisition.ReceiverAssessedByDocId == null)
			{
				LogWarning($"The received date is set but the acting user information is missing from requisition with id: '{requisition.Id}', the accepted log event will therefore be skipped.", result);
				return;
			}

			var serviceParty = GetPartyFromRegister(requisition.ReceiverAssessedByDocId.Value, requisition.ReceiverAssessedByMembershipId, result, ignoreErrors);
			if (serviceParty == null)
				return;
			LogReceiverAssessedEvent(requisition.Id, serviceParty.DocId, serviceParty.MembershipId, serviceParty.DisplayTitle, requisition.ReceiverAssessedDate);
		}

		private void ConvertOldReqiusitionExecutedEvent(Requisition requisition, ConvertOldRequisitionLogsResult result, bool ignoreErrors)
		{
			if (requisition.ExecutedByDocId == null)
			{
				LogWarning($"The executed date is set but the acting user information is missing from requisition with id: '{requisition.Id}', the executed log event will therefore be skipped.", result);
				return;
			}

			var serviceParty = GetPartyFromRegister(requisition.ExecutedByDocId.Value, requisition.ExecutedByMembershipId, result, ignoreErrors);
			if (serviceParty == null)
				return;
			LogExecutedEvent(requisition.ExecutedComment, requisition.Id, serviceParty.DocId, serviceParty.MembershipId, serviceParty.DisplayTitle, requisition.ExecutedDate);
		}

		private void ConvertOldReqiusitionAnswerDossierEvent(Requisition requisition, ConvertOldRequisitionLogsResult result)
		{
			// The creator id, name and date come from the answer dossier, not from the
			// requisition, and the membership id is always logged as null.
			var dossier = requisition.AnswerDossierNodeId.Value.ToDossier();
			LogCreatedReplyDossierEvent(dossier.NodeId, requisition.Id, dossier.CreatedByUserId, null, dossier.CreatedByUserName, dossier.CreatedDate);
		}

		private void ConvertOldReqiusitionAnswerDossierSentEvent(Requisition requisition, ConvertOldRequisitionLogsResult result)
		{
			var dossier = requisition.AnswerDossierNodeId.Value.ToDossier();
			// Both the sender DocId and MailSendDate must be present on the answer dossier, or the
			// sent event is skipped with a warning.
			if (dossier.SenderDocId == null)
			{
				LogWarning($"The answer dossier sent date is set but the acting user information is missing from requisition with id: '{requisition.Id}', the answer dossier sent log event will therefore be skipped.", result);
				return;
			}
			if (dossier.MailSendDate == null)
			{
				LogWarning($"The answer dossier sent date is set but the acting user information is missing from requisition with id: '{requisition.Id}', the answer dossier sent log event will therefore be skipped.", result);
				return;
			}

			LogReplyDossierSentEvent(dossier.NodeId, requisition.Id, dossier.SenderDocId.Value, null, dossier.SenderDisplayTitle, dossier.MailSendDate.Value);
		}

		private void ConvertOldReqiusitionAnswerDossierApprovedEvent(Requisition requisition, ConvertOldRequisitionLogsResult result)
		{
			if (requisition.ApprovalLastApproverUserId == null)
			{
				LogWarning($"The answer dossier has been approved but the acting user information is missing from requisition with id: '{requisition.Id}', the 'approved' log event will therefore be skipped.", result);
				return;
			}
			if (requisition.ApprovalApprovedDateTime == null)
			{
				LogWarning($"The answer dossier has been approved but the approved time is missing from requisition with id: '{requisition.Id}', the 'approved' log event will therefore be skipped.", result);
				return;
			}

			// The approver comes from the requisition's approval fields, and the requisition
			// object itself is passed along with the answer dossier node id.
			LogReplyDossierApprovedEvent(requisition.AnswerDossierNodeId.Value, requisition, requisition.ApprovalLastApproverUserId.Value, null, requisition.ApprovalLastApproverUserName, requisition.ApprovalApprovedDateTime.Value);
		}

		private void ConvertOldReqiusitionAssessmentEvent(long requisitionId, int? docId, int? membershipId, string comment, DateTime eventTime, ConvertOldRequisitionLogsResult result, bool ignoreErrors)
		{
			if (docId == null)
			{
				LogWarning($"The assessment date is set but the acting user information is missing from requisition with id: '{requisitionId}', the assessment log event will therefore be skipped.", result);
				return;
			}

			var party = GetPartyFromRegister(docId.Value, membershipId, result, ignoreErrors);
			if (party == null)
				return;
			// The membershipId passed in by the caller is logged here, not party.MembershipId as
			// in the other converters.
			LogFinishedEvent(comment, requisitionId, party.DocId, membershipId, party.DisplayTitle, eventTime);
		}

		/// <summary>
		/// Builds the receiver's id and title for the sent event. Example: receiver DocId 12 is not
		/// among the executors but the register returns "X", giving (null, "X"). A null DocId gives
		/// (null, localized "Unknown").
		/// </summary>
		private PartyForLogResult GetNodePartyWithRegisterPartyAsFallbackForLog(PartyInfo partyInfo, List<EsdhParty> executors, ConvertOldRequisitionLogsResult result, bool ignoreErrors)
		{
			var nodeParty = GetNodeParty(partyInfo, executors);

			// Captured before the register fallback, so only a match in the executor list produces
			// a node party id; the fallback contributes a display title only.
			var nodePartyId = nodeParty?.Id;

			// try to find the name of the party in the register if it couldn't be found in the list
			if (nodeParty == null && partyInfo.DocId != null)
				nodeParty = GetPartyFromRegister(partyInfo.DocId.Value, partyInfo.MembershipId, result, ignoreErrors);

			var displayTitle = nodeParty?.DisplayTitle ?? _("Unknown");
			return new PartyForLogResult(nodePartyId, displayTitle);
		}

		/// <summary>
		/// On a miss the message always goes into result.Errors. It then throws
		/// MissingResourceException unless ignoreErrors is true, in which case null is returned and
		/// every caller returns early.
		/// </summary>
		private EsdhParty GetPartyFromRegister(int docId, int? membershipId, ConvertOldRequisitionLogsResult result, bool ignoreErrors)
		{
			var party = EsdhPartyHandler.GetPartyFromPartyRegistry(docId, membershipId, CurrentUserInfo, false, false, true, false);
			if (party == null)
			{
				var message = $"Could not retrieve the party with DocId: '{docId}' from the database.";
				result.Errors.Add(message);
				if (!ignoreErrors)
					throw new MissingResourceException(message);
			}
			return party;
		}

		/// <summary>
		/// Picks the executor for a DocId, preferring an exact membership match. Example: executors
		/// (5, m1) and (5, m2). Input (5, m2) returns the second; (5, m3) or (5, null) falls back
		/// to the first; DocId 6 returns null.
		/// </summary>
		private EsdhParty GetNodeParty(PartyInfo docIdAndMembership, List<EsdhParty> executors)
		{
			// The Where query is lazy and is enumerated again by Count, FirstOrDefault and First,
			// so the executor list must not change between these calls.
			var partiesWithMatchingDocId = executors.Where(e => e.DocId == docIdAndMembership.DocId);
			var partiesCount = partiesWithMatchingDocId.Count();

			if (partiesCount == 0)
				return null;

			var partyToReturn = docIdAndMembership.MembershipId != null
				? partiesWithMatchingDocId.FirstOrDefault(n => n.MembershipId == docIdAndMembership.MembershipId)
				: null;
			if (partyToReturn == null)
				partyToReturn = partiesWithMatchingDocId.First();
			return partyToReturn;
		}

		/// <summary>
		/// Each warning goes both to the logger and into result.Warnings, so the caller sees every
		/// skipped event.
		/// </summary>
		private void LogWarning(string message, ConvertOldRequisitionLogsResult result)
		{
			Logger.Warn(message);
			result.Warnings.Add(message);
		}

		/// <summary>
		/// Builds a reply-style title without stacking prefixes. If the title starts with the
		/// localized prefix several times, the loop removes one copy per pass and trims, until none
		/// leads. The stripped title then goes to GenerateReplyMailSubject with that prefix. A null
		/// title throws at StartsWith.
		/// </summary>
		public static string GenerateExternalRequisitionDossierTitle(string originalDossierTitle)
		{
			var ourPrefix = (string)RequisitionAppSettings.ExternalRequisitionDossierTitlePrefix;
			var ourPrefixWithLocalizedNoExt = _(ourPrefix + "{noext}");

			var strippedDossierTitle = originalDossierTitle;

			// ReplaceFirstOccurrence removes the leading copy here, because StartsWith has just
			// matched it at the start.
			while (strippedDossierTitle.StartsWith(ourPrefixWithLocalizedNoExt))
				strippedDossierTitle = strippedDossierTitle.ReplaceFirstOccurrence(ourPrefixWithLocalizedNoExt, "").Trim();

			return PrivaVia.StringUtility.Utility.GenerateReplyMailSubject(strippedDossierTitle, ourPrefixWithLocalizedNoExt);
		}

		#region Notify Helpers

		private static void NotifyParty(EsdhUserInfo currentUserInfo, LazyLocalizedString message, int? partyDocId, int? partyMembershipId, long dossierNodeId)
		{
			// Loads the dossier from its node id so the push message can be built from the
			// dossier.
			NotifyParty(currentUserInfo, message, partyDocId, partyMembershipId, dossierNodeId.ToDossier());
		}
		
		private static void NotifyParty(EsdhUserInfo currentUserInfo, LazyLocalizedString message, int? partyDocId, int? partyMembershipId, F2Dossier dossier)
		{
			// Converts the membership id into the unit flag through IsUnit before delegating.
			NotifyParty(currentUserInfo, message, partyDocId, partyMembershipId.IsUnit(), dossier);
		}

		private static void NotifyParty(EsdhUserInfo currentUserInfo, int? partyDocId, int? partyMembershipId, long dossierNodeId, PushServiceDossierMessage pushMessage)
		{
			NotifyParty(currentUserInfo, partyDocId, partyMembershipId.IsUnit(), dossierNodeId, pushMessage);
		}
		
		private static void NotifyParty(EsdhUserInfo currentUserInfo, LazyLocalizedString message, int? partyDocId, bool partyIsUnit, F2Dossier dossier)
		{
			// The push message is built from the dossier before the call, so the final overload
			// needs only the node id.
			NotifyParty(currentUserInfo, partyDocId, partyIsUnit, dossier.NodeId, CreatePushMessage(dossier, message));
		}
		
		/// <summary>
		/// Every NotifyParty overload ends here.
		/// </summary>
		private static void NotifyParty(EsdhUserInfo currentUserInfo, int? partyDocId, bool partyIsUnit, long dossierNodeId, PushServiceDossierMessage pushMessage)
		{
			// Node info is written even when there is no party DocId. The push message's Reason is
			// wrapped again as a lazy localized string for it.
			SetNodeInfo(currentUserInfo, __(pushMessage.Reason), dossierNodeId, partyDocId);

			// Without a party DocId there is no inbox to add to, so only the node info above
			// remains.
			if (partyDocId.IsVoid())
				return;

			AddToInboxUnread(currentUserInfo, partyDocId.Value, partyIsUnit, dossierNodeId, pushMessage);
		}

		private static void SetNodeInfo(EsdhUserInfo currentUserInfo, LazyLocalizedString message, long dossierNodeId, int? partyDocId)
		{
			var nodeInfoHandler = new F2NodeInfoHandler(currentUserInfo);
			// Each notification creates a ReminderTodo node info for the dossier and party, tagged
			// "F2Client".
			nodeInfoHandler.CreateNewNodeInfo(new F2NodeInfo(dossierNodeId, partyDocId, NodeInfoTypes.ReminderTodo, "F2Client", message));
		}

		private static void AddToInboxUnread(EsdhUserInfo currentUserInfo, int partyDocId, int? partyMembershipId, F2Dossier dossier, LazyLocalizedString pushMessage)
		{
			AddToInboxUnread(currentUserInfo, partyDocId, partyMembershipId.IsUnit(), dossier, pushMessage);
		}
		
		/// <summary>
		/// The push message is built here from the dossier and the lazy text, then handed to the
		/// node-id overload.
		/// </summary>
		private static void AddToInboxUnread(EsdhUserInfo currentUserInfo, int partyDocId, bool partyIsUnit, F2Dossier dossier, LazyLocalizedString pushMessage)
		{
			AddToInboxUnread(currentUserInfo, partyDocId, partyIsUnit, dossier.NodeId, CreatePushMessage(dossier, pushMessage));
		}
		
		private static void AddToInboxUnread(EsdhUserInfo currentUserInfo, int partyDocId, int? partyMembershipId, long dossierNodeId, PushServiceDossierMessage pushMessage)
		{
			AddToInboxUnread(currentUserInfo, partyDocId, partyMembershipId.IsUnit(), dossierNodeId, pushMessage);
		}

		/// <summary>
		/// Every AddToInboxUnread overload ends here.
		/// </summary>
		private static void AddToInboxUnread(EsdhUserInfo currentUserInfo, int partyDocId, bool partyIsUnit, long dossierNodeId, PushServiceDossierMessage pushMessage)
		{
			// A unit always gets the push message. A single party gets it only with read access to
			// the dossier; otherwise the inbox entry is added with a null message.
			var pushMessageOrNull = (partyIsUnit || partyDocId.HasReadAccessTo(dossierNodeId)) ? pushMessage : null;

			new DossierLocationService().AddDossierToInbox(dossierNodeId, partyDocId, pushMessageOrNull);

			// Runs after the inbox entry and records a HasOpen dossier event for the same party
			// DocId.
			new F2DossierEventHandler(currentUserInfo).Create(dossierNodeId, F2DossierEvent.F2DossierEventTypes.HasOpen, docId: partyDocId);
		}

		#endregion

		private static PushServiceDossierMessage CreatePushMessage(F2Dossier dossier, LazyLocalizedString pushMessage)
		{
			// The lazy localized text is converted to a string at this point, so it is localized
			// when the message is built.
			return PushNotificationsHandler.CreateDossierPushMessage(dossier, (string) pushMessage, GetPushMessageOrigin(), PushNotificationOrigin.Server);
		}

		/// <summary>
		/// The dossier's push message with message as its content.
		/// </summary>
		private static PushServiceDossierMessage CreatePushMessage(long dossierNodeId, string message, LazyLocalizedString pushMessage)
		{
			// Content is set after the shared builder runs, so it replaces whatever content that
			// builder set.
			var dossierMessage = CreatePushMessage(dossierNodeId.ToDossier(), pushMessage);
			dossierMessage.Content = message;
			return dossierMessage;
		}

		/// <summary>
		/// Builds the message directly without loading the dossier, so the caller must supply the
		/// title. The sender is the static CurrentUserInfo's username.
		/// </summary>
		private static PushServiceDossierMessage CreatePushMessage(long dossierNodeId, string dossierTitle, string pushMessage)
		{
			return new PushServiceDossierMessage
			{
				DossierId = dossierNodeId,
				DossierTitle = dossierTitle,
				From = CurrentUserInfo.Username,
				Origin = GetPushMessageOrigin(),
				Reason = pushMessage
			};
		}

		private static string GetPushMessageOrigin()
		{
			// GetCurrentMethod runs inside this method, so the name appended is always
			// GetPushMessageOrigin, whichever method built the message.
			return typeof(RequisitionService).FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
		}

		public DistributedRequisitionHandler DistributedRequisitionHandler { protected get; set; }

		public ForeignRequisitionEnumTypeItemHandler ForeignRequisitionEnumTypeItemHandler { protected get; set; }

		public ForeignRequisitionPartyHandler ForeignRequisitionPartyHandler { protected get; set; }

		/// <summary>
		/// Created on first read if nothing was assigned; a value set beforehand is used instead.
		/// </summary>
		public DistributedRequisitionsService DistributedRequisitionsService
		{
			protected get
			{
				if (_distributedRequisitionsService == null)
					_distributedRequisitionsService = new DistributedRequisitionsService();
				return _distributedRequisitionsService;
			}
			set
			{
				_distributedRequisitionsService = value;
			}
		}

		/// <summary>
		/// Reports that this send service handles requisition dossiers.
		/// </summary>
		public DossierTypes DossierType => DossierTypes.Requisition;

		/// <summary>
		/// Checks the send arguments before sending. CuttingEdge Conditions throws an
		/// ArgumentNullException for null args or SendWithCheckArgs. The runtime type of
		/// SendWithCheckArgs chooses the check: distributed requisition first, then incoming
		/// answer, and any other type throws UIApplicationException.
		/// </summary>
		public void ValidateForSend(ValidateForSendArgs args)
		{
			Condition.Requires(args, "args").IsNotNull();
			Condition.Requires(args.SendWithCheckArgs, "SendWithCheckArgs").IsNotNull();

			var sendDistributedRequisitionArgs = args.SendWithCheckArgs as SendDistributedRequisitionArgs;
			var sendAnswerArgs = args.SendWithCheckArgs as SendIncomingDistributedRequisitionAnswerArgs;

			if (sendDistributedRequisitionArgs != null)
				ValidateSendDistributedRequisition(sendDistributedRequisitionArgs, args.Dossier);
			else if (sendAnswerArgs != null)
				ValidateSendIncomingDistributedRequisitionAnswer(sendAnswerArgs);
			else
				throw new UIApplicationException($"DeliveryTypes.DistributedRequisition and {args.SendWithCheckArgs.GetType()} are incompatible");
		}

		/// <summary>
		/// Dispatches on the same two argument types as ValidateForSend and wraps the sent
		/// distributed requisition in the matching result type.
		/// </summary>
		public SendDossierResult UpdateAndSend(SendWithCheckArgs args, F2Dossier dossier, SenderAndReceivers senderAndReceivers)
		{
			var sendDistributedRequisitionArgs = args as SendDistributedRequisitionArgs;
			var sendAnswerArgs = args as SendIncomingDistributedRequisitionAnswerArgs;

			IHasDistributedRequisitionDTO sendResult;
			if (sendDistributedRequisitionArgs != null)
			{
				var distributedRequisition = SendDistributedRequisition(sendDistributedRequisitionArgs, dossier);
				sendResult = new SendDistributedRequisitionResult { DistributedRequisitionDTO = distributedRequisition };
			}
			else if (sendAnswerArgs != null)
			{
				var distributedRequisition = SendIncomingDistributedRequisitionAnswer(sendAnswerArgs);
				sendResult = new SendIncomingDistributedRequisitionAnswerResult { DistributedRequisitionDTO = distributedRequisition };
			}
			else
				throw new UIApplicationException($"DeliveryTypes.DistributedRequisition and {args.GetType()} are incompatible");

			// The as cast returns null if the result object is not a SendDossierResult.
			return sendResult as SendDossierResult;
		}
	}
}
