/*
 * Implements the outgoing side of distributed requisitions: creating one from a dossier, deleting,
 * editing, choosing a receiver and agreeing a common feature set with the receiver's remote
 * system, sending, accepting updates, forcing a deadline change, retracting and assessing. Most
 * operations follow the same path. They load the requisition with its related data, check read
 * access or the dossier, and read the lock state from LockService or the dossier. They then apply
 * one domain method to the requisition, save it and build a DTO. Many then reset the dossier node
 * info, publish an event and write a LogDB entry. The two private send methods take a dossier from
 * their caller, and validation is kept separate from the send itself.
 */
#region Using Directives

using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.Node;
using PrivaVia.Cabinet.Server.Server.NodeLock;
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.ErrorHandling;
using PrivaVia.F2;
using PrivaVia.Localization;
using PrivaVia.Product.F2.Common;
using static PrivaVia.Product.F2.Common.NodeAccess;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Product.F2.Common.SharedServices;
using PrivaVia.Rebus;
using PrivaVia.Utility;
using CsvHelper;
using CsvHelper.Configuration;
using CuttingEdge.Conditions;
using ValidationException = PrivaVia.ErrorHandling.ValidationException;
using ExternalMessage = PrivaVia.Product.F2.Common.ExternalMessage;
using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace PrivaVia.Cabinet.Server.Server.Requisition
{
	public partial class RequisitionService : IRequisitionService
	{
		#region CreateOutgoingDistributedRequisition

		/// <summary>
		/// Hands the work to the shared CreateRequisition, supplying an argument check, a license
		/// check, the creation function that receives the original dossier, and a log writer that
		/// receives the resulting DTO; useLock is true here.
		/// </summary>
		public DistributedRequisitionDTO CreateOutgoingDistributedRequisition(CreateOutgoingDistributedRequisitionArgs args)
		{
			return this.CreateRequisition(
				args: args,

				useLock: true,

				checkArgs: () =>
				{
					Condition.Requires(args, "args").IsNotNull();
				},

				verifyLicense: VerifyLicenseForDistributedRequisitions,

				createRequisitionFunction: originalDossier =>
				{
					// Starts as the original dossier and is replaced by a clone when the original
					// cannot be reused.
					var dossier = originalDossier;

					// The original is reused only if it has no mail send date, can be edited, and
					// is not already a requisition, distributed requisition or distributed
					// requisition answer. An ExternalRequisitionDataFile is always cloned. For
					// example, a dossier that has already been mailed (MailSendDate set) fails the
					// first test and is cloned.
					if (!(originalDossier.MailSendDate == null && originalDossier.CanEdit() &&
						originalDossier.ExternalMessageType != ExternalMessage.ExternalMessageTypes.Requisition &&
						originalDossier.ExternalMessageType != ExternalMessage.ExternalMessageTypes.DistributedRequisition &&
						originalDossier.ExternalMessageType != ExternalMessage.ExternalMessageTypes.DistributedRequisitionAnswer) ||
						originalDossier.ExternalMessageType == ExternalMessage.ExternalMessageTypes.ExternalRequisitionDataFile)
					{
						// Clone original dossier
						dossier = this.F2DossierHandler.ExternalRequisitionDossier(args.DossierNodeId, true, false);
						// A null clone stops the creation before any requisition row is created.
						if (dossier == null)
						{
							throw new UIApplicationException($"Error creating external requisition dossier");
						}
					}

					// The title is always derived from the original dossier's title, also when the
					// requisition goes on a clone.
					dossier.Title = GenerateExternalRequisitionDossierTitle(originalDossier.Title);

					// Creates the requisition on the reused or cloned dossier as Outgoing. The
					// sender authority comes from the distributed requisitions configuration, and
					// visibility and receiver assessment come from app settings.
					var createdRequisition = CreateDistributedRequisition(new CreateDistributedRequisitionArgs
					{
						DossierNodeId = dossier.NodeId,
						VisibleFor = RequisitionAppSettings.VisibleForDefaultValue,
						DistributedRequisitionType = DistributedRequisitionType.Outgoing,
						SenderAuthorityName = this.DistributedRequisitionsService.Configuration.AuthorityName,
						AssessmentVisibility = RequisitionAppSettings.AssessmentLineVisibility,
						EnableReceiverAssessment = RequisitionAppSettings.UseReceiverAssessment
					});

					if (createdRequisition == null)
					{
						throw new UIApplicationException($"Error creating new requisition");
					}

					// Marking the dossier as DistributedRequisition and linking the new id also
					// makes it fail the reuse test above, so a later create from this same dossier
					// works on a clone.
					dossier.ExternalMessageType = ExternalMessage.ExternalMessageTypes.DistributedRequisition;
					dossier.ExternalRequisitionId = createdRequisition.Id;

					this.F2DossierHandler.Update(dossier);

					// Switches the dossier's delivery type only after the dossier update has been
					// stored.
					new Dossier.DeliveryOptionsService().SetNewDeliveryType(dossier.NodeId, Product.F2.Common.DossierOperations.DeliveryTypes.DistributedRequisition);

					// Re-reads the requisition to get the domain object on which the external
					// sender data and number are set.
					var requisition = this.DistributedRequisitionHandler.Get(createdRequisition.Id);
					if (requisition == null)
					{
						throw new UIApplicationException($"Error fetching newly created requisition");
					}

					// Get Sender from Original dossier not the new created
					var sender = EsdhPartyHandler.GetSender(originalDossier.NodeId, CurrentUserInfo);

					// The date falls back in order from DossierDate to MailReceivedDate to
					// MailSendDate. For example, a dossier with no dossier date but a received
					// date uses the received date. The e-mail is null when no sender party is
					// found.
					requisition.SetExternals(
						originalDossier.SenderName,
						sender?.EMail,
						originalDossier.DossierDate ?? originalDossier.MailReceivedDate ?? originalDossier.MailSendDate);

					// The requisition number is initialized before the save so that it is stored
					// together with the externals.
					requisition.InitializeRequisitionNumber();

					// Save returns the id used to reload the stored requisition for the returned
					// DTO.
					var requisitionIdNew = this.DistributedRequisitionHandler.Save(requisition);

					return ToDTOWithRelatedData(this.DistributedRequisitionHandler.Get(requisitionIdNew));
				},

				writeToLogDB: req =>
				{
					LogDB.WriteNewRequisitionCreated(CurrentUserInfo, req);
				});
		}

		#endregion

		#region DeleteDistributedRequisition

		/// <summary>
		/// Deletes a distributed requisition together with its type and contributor rows and the
		/// marking on its dossier.
		/// </summary>
		public bool DeleteDistributedRequisition(DeleteRequisitionArgs args)
		{
			Condition.Requires(args, "args").IsNotNull();

			var requisitionToDelete = this.GetDistributedRequisitionAndRelatedData(args.RequisitionId, useLock: false);

			// A missing requisition is reported as a validation error rather than a null return.
			if (requisitionToDelete == null)
			{
				throw new ValidationException(_(@"The requested requisition cannot found"));
			}

			// ReadDossier fails with the given message when the dossier cannot be read, before
			// anything is removed.
			var dossier = this.ReadDossier(requisitionToDelete.NodeId, _(@"The requisition cannot be deleted because there is no read access to the dossier"));

			// The domain Delete receives the args and the current lock state and runs before any
			// row is removed.
			requisitionToDelete.Delete(args, this.LockService.IsLocked(requisitionToDelete.NodeId));

			// Child type and contributor rows are removed only when some are loaded, and before
			// the requisition row itself.
			if (requisitionToDelete.RequisitionTypes != null && requisitionToDelete.RequisitionTypes.Count > 0)
			{
				this.RequisitionTypeHandler.Delete(requisitionToDelete.Id);
			}
			if (requisitionToDelete.Contributors != null && requisitionToDelete.Contributors.Count > 0)
			{
				this.ContributorHandler.Delete(requisitionToDelete.Id);
			}

			RemoveRequisitionDossierMarking(dossier);

			this.DistributedRequisitionHandler.Delete(requisitionToDelete);

			// The log entry is built from the in-memory requisition, which is still available
			// after its row is deleted.
			LogDB.WriteNewRequisitionDeleted(CurrentUserInfo, ToDTOWithRelatedData(requisitionToDelete));

			return true;
		}

		#endregion

		#region SendUpdateDistributedRequisition

		/// <summary>
		/// Saves sender-side edits to a requisition, including its checked requisition types and
		/// contributors.
		/// </summary>
		public DistributedRequisitionDTO SendUpdateDistributedRequisition(SendUpdateDistributedRequisitionArgs args)
		{
			Condition.Requires(args, "args").IsNotNull();

			var requisition = this.GetDistributedRequisitionAndRelatedData(args.Id, useLock: false);

			// Unlike Delete, a missing read right raises a UI error rather than a validation
			// error.
			if (!AccessHandler.AccessRightRead(requisition.NodeId, CurrentUserInfo))
			{
				throw new UIApplicationException(_(@"The requisition cannot be updated because there is no read access to the dossier"));
			}

			// The lock state is read once and shared by the deadline update and the send update.
			var isLocked = this.LockService.IsLocked(requisition.NodeId);
			// Runs before SendUpdate and returns whether the internal deadline changed and its old
			// value. The last argument is false here but true on the send path.
			var internalDeadlineChanged = requisition.InternalDeadlineUpdate(args, isLocked, false);

			requisition.SendUpdate(args, isLocked, false);

			var dto = this.SaveDistributedRequisitionAndRelatedDataGetDTOWithRelatedData(
				requisition,
				args.RequisitionTypesChecked,
				args.Contributors);

			LogDB.WriteNewRequisitionEdited(CurrentUserInfo, dto);

			// A second log entry with the old internal deadline is written only when the deadline
			// actually changed.
			if (internalDeadlineChanged.HasChanged)
			{
				LogDB.WriteNewRequisitionInternalDeadlineEdited(CurrentUserInfo, dto, internalDeadlineChanged.OldInternalDeadline);
			}

			return dto;
		}

		#endregion

		#region AssessUpdateDistributedRequisition

		/// <summary>
		/// Saves assessment edits on an existing requisition without touching types or
		/// contributors.
		/// </summary>
		public DistributedRequisitionDTO AssessUpdateDistributedRequisition(AssessUpdateDistributedRequisitionArgs args)
		{
			Condition.Requires(args, "args").IsNotNull();

			var requisition = this.GetDistributedRequisitionAndRelatedData(args.RequisitionId, useLock: false);

			if (!AccessHandler.AccessRightRead(requisition.NodeId, CurrentUserInfo))
			{
				throw new UIApplicationException(_(@"The requisition cannot be updated because there is no read access to the dossier"));
			}

			// A null comment passes, because the lifted comparison null > 1024 is false. Anything
			// over 1024 characters is rejected before any change.
			if (args.AssessedComment?.Length > 1024)
			{
				throw new ValidationException(_(@"Comment exceeds size limit of 1024 characters."));
			}

			// Whether the caller is the system user is passed on to the domain update.
			requisition.AssessUpdate(args, this.LockService.IsLocked(requisition.NodeId), CurrentUserInfo.IsSystemUser);

			var dto = this.SaveDistributedRequisitionAndGetDTOWithRelatedData(requisition);

			LogDB.WriteNewRequisitionEdited(CurrentUserInfo, dto);

			return dto;
		}

		#endregion

		#region GetFeatureSetVersion

		/// <summary>
		/// Rechecks the common feature set with the current receiver's remote system and stores the
		/// outcome. It returns nothing to the caller.
		/// </summary>
		public void GetFeatureSetVersion(GetFeatureSetVersionArgs args)
		{
			Condition.Requires(args, "args").IsNotNull();

			var requisition = this.GetDistributedRequisitionAndRelatedData(args.RequisitionId, useLock: false);

			if (!AccessHandler.AccessRightRead(requisition.NodeId, CurrentUserInfo))
			{
				throw new UIApplicationException(_(@"The requisition cannot be updated because there is no read access to the dossier"));
			}

			var receiver = GetReceiver(requisition);

			var featureSetVersionResult = this.DistributedRequisitionsService.GetCommonFeatureSetVersion(new Product.F2.Common.DistributedRequisitions.GetCommonFeatureSetVersionArgs
			{
				AcceptStaleFeatureSet = false,
				ReceiverEMail = receiver.EMail,
			});

			// Accepted stores the version and clears the change-pending flag. Both denial statuses
			// call SelectReceiver with args that carry only the requisition id and then save.
			// Missing saves nothing, and any other status throws NotImplementedException.
			switch (featureSetVersionResult.Status)
			{
				case Product.F2.Common.DistributedRequisitions.FeatureSetVersionDTO.FeatureSetStatus.Accepted:
					requisition.UpdateFeatureSetVersionAndChangePending(featureSetVersionResult.CommonFeatureSetVersion, false);
					this.SaveDistributedRequisition(requisition);
					break;
				case Product.F2.Common.DistributedRequisitions.FeatureSetVersionDTO.FeatureSetStatus.DeniedByLocalInstance:
					requisition.SelectReceiver(new SelectReceiverArgs { RequisitionId = args.RequisitionId }, this.LockService.IsLocked(requisition.NodeId));
					this.SaveDistributedRequisition(requisition);
					break;
				case Product.F2.Common.DistributedRequisitions.FeatureSetVersionDTO.FeatureSetStatus.DeniedByRemoteInstance:
					requisition.SelectReceiver(new SelectReceiverArgs { RequisitionId = args.RequisitionId }, this.LockService.IsLocked(requisition.NodeId));
					this.SaveDistributedRequisition(requisition);
					break;
				case Product.F2.Common.DistributedRequisitions.FeatureSetVersionDTO.FeatureSetStatus.Missing:
					break;
				default:
					throw new NotImplementedException();
			}
		}

		#endregion

		#region SelectReceiver

		/// <summary>
		/// Sets the receiver on the requisition, checks that the receiver's system can exchange
		/// requisitions with this one, and then records the receiver on the dossier.
		/// </summary>
		public DistributedRequisitionDTO SelectReceiver(SelectReceiverArgs args)
		{
			Condition.Requires(args, "args").IsNotNull();

			var requisition = this.GetDistributedRequisitionAndRelatedData(args.RequisitionId, useLock: false);

			var dossier = RequisitionServiceExtensions.ToDossier(requisition.NodeId);
			// A null dossier is reported with the read-access message.
			if (dossier == null)
			{
				throw new UIApplicationException(_(@"The requisition cannot be updated because there is no read access to the dossier"));
			}

			// The receiver is set on the requisition first so that GetReceiver below returns the
			// newly chosen party.
			requisition.SelectReceiver(args, this.LockService.IsLocked(requisition.NodeId));

			// Get receiver
			var receiver = GetReceiver(requisition);

			// Stale feature sets are not accepted for this check.
			var featureSetVersionResult = this.DistributedRequisitionsService.GetCommonFeatureSetVersion(new Product.F2.Common.DistributedRequisitions.GetCommonFeatureSetVersionArgs
			{
				AcceptStaleFeatureSet = false,
				ReceiverEMail = receiver.EMail,
			});

			// Either denial throws before the dossier parties change and before anything is saved.
			// Missing does not block the choice; it marks a change as pending instead of storing a
			// version.
			switch (featureSetVersionResult.Status)
			{
				case Product.F2.Common.DistributedRequisitions.FeatureSetVersionDTO.FeatureSetStatus.Accepted:
					requisition.UpdateFeatureSetVersion(featureSetVersionResult.CommonFeatureSetVersion);
					break;
				case Product.F2.Common.DistributedRequisitions.FeatureSetVersionDTO.FeatureSetStatus.DeniedByLocalInstance:
					throw new UIApplicationException(_(@"You cannot send to this recipient because your system denies requisitions to their system."));
				case Product.F2.Common.DistributedRequisitions.FeatureSetVersionDTO.FeatureSetStatus.DeniedByRemoteInstance:
					throw new UIApplicationException(_(@"You cannot send to this recipient because their system denies requisitions from your system."));
				case Product.F2.Common.DistributedRequisitions.FeatureSetVersionDTO.FeatureSetStatus.Missing:
					requisition.UpdateChangePending(true);
					break;
				default:
					throw new NotImplementedException();
			}

			// Receivers are set on the dossier, updating its node access, only after the remote
			// compatibility check, so a refused receiver leaves the dossier parties unchanged.
			EsdhPartyHandler.SetReceivers(dossier, new List<EsdhParty> { receiver }, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess, CurrentUserInfo);

			// The requisition is saved only after the dossier receivers have been set.
			return this.SaveDistributedRequisitionAndGetDTOWithRelatedData(requisition);
		}

		#endregion

		#region SendDistributedRequisition

		/// <summary>
		/// Validates the send.
		/// </summary>
		/// <param name="args">The args.</param>
		/// <param name="dossier">The dossier.</param>
		/// <exception cref="ValidationException"></exception>
		private void ValidateSendDistributedRequisition(SendDistributedRequisitionArgs args, F2Dossier dossier)
		{
			// Requires a positive requisition id and update arguments before anything is loaded.
			Condition.Requires(args, "args").IsNotNull();
			Condition.Requires(args.RequisitionId, "RequisitionId").IsGreaterThan(0);
			Condition.Requires(args.SendUpdateArgs, "SendUpdateArgs").IsNotNull();

			var requisition = this.GetDistributedRequisitionAndRelatedData(args.RequisitionId, useLock: false);

			// The update arguments are checked against the freshly loaded requisition and the
			// dossier's lock flag, and any refusal message becomes a ValidationException.
			var canUpdate = args.SendUpdateArgs.CanUpdate(requisition, dossier.NodeIsLocked);
			if (!canUpdate.Can)
			{
				throw new ValidationException(canUpdate.Message);
			}

			// Whether the dossier has already been mailed is passed to the send check, which
			// throws when sending is not allowed.
			args
				.CanSend(
					requisition,
					dossier.MailSendDate != null,
					dossier.NodeIsLocked)
				.ThrowIfCannot();
		}

		/// <summary>
		/// Sends the distributed requisition.
		/// </summary>
		/// <param name="args">The args.</param>
		/// <param name="dossier">The dossier.</param>
		/// <returns></returns>
		/// <remarks>
		/// It is checked in the validation that the receiver e-mail has a unique remote distributed requisitions system.
		/// </remarks>
		private DistributedRequisitionDTO SendDistributedRequisition(SendDistributedRequisitionArgs args, F2Dossier dossier)
		{
			// Repeats the preconditions of the validation, since this method reloads the
			// requisition itself.
			Condition.Requires(args, "args").IsNotNull();
			Condition.Requires(args.RequisitionId, "RequisitionId").IsGreaterThan(0);
			Condition.Requires(args.SendUpdateArgs, "SendUpdateArgs").IsNotNull();

			var requisition = this.GetDistributedRequisitionAndRelatedData(args.RequisitionId, useLock: false);

			// Here the final argument to both updates is true, unlike the plain edit path.
			var internalDeadlineChanged = requisition.InternalDeadlineUpdate(args.SendUpdateArgs, dossier.NodeIsLocked, true);
			requisition.SendUpdate(args.SendUpdateArgs, dossier.NodeIsLocked, true);

			var receiver = GetReceiver(requisition);

			// Resolves the remote system from the receiver's e-mail. Its authority name must be
			// placed in args before Send reads them.
			var remote = this.DistributedRequisitionsService.LookupRemoteSystemFromReceiverEMail(receiver.EMail);

			args.ReceiverAuthorityName = remote.AuthorityName;

			requisition.Send(args, dossier.MailSendDate != null, dossier.NodeIsLocked, true);

			// Saves the requisition with the types and contributors chosen at send time.
			var dto = this.SaveDistributedRequisitionAndRelatedDataGetDTOWithRelatedData(requisition, args.SendUpdateArgs.RequisitionTypesChecked, args.SendUpdateArgs.Contributors);

			// When a return-to document is set, it is added as a party on the node, including the
			// answer dossier id.
			if (dto.ReturnToDocId.HasValue)
			{
				AddReturnToAsNodeParty(dto.ReturnToDocId.Value, dto.ReturnToMembershipId, dto.NodeId, dto.AnswerDossierNodeId);
			}

			// Contributors are informed by mail only when there are any after the save.
			if (dto.Contributors != null && dto.Contributors.Count > 0)
			{
				CreateAndSendInfoMail(requisition, dossier, dto.Contributors);
			}

			// Node info is reset after the save, and the sent event is published after that reset.
			this.ResetDossierNodeInfo(requisition.NodeId);

			this.PublishDistributedRequisitionSentEvent(requisition, dto);

			LogDB.WriteNewRequisitionSent(CurrentUserInfo, dto);

			// As with plain edits, the old internal deadline is logged only when it changed.
			if (internalDeadlineChanged.HasChanged)
			{
				LogDB.WriteNewRequisitionInternalDeadlineEdited(CurrentUserInfo, dto, internalDeadlineChanged.OldInternalDeadline);
			}

			return dto;
		}

		#endregion

		#region  AcceptUpdateDistributedRequisition

		/// <summary>
		/// Applies the sender's acceptance of an update, with the lock state taken from the
		/// dossier.
		/// </summary>
		public DistributedRequisitionDTO AcceptUpdateDistributedRequisition(AcceptUpdateDistributedRequisitionArgs args)
		{
			Condition.Requires(args, "args").IsNotNull();

			var requisition = this.GetDistributedRequisitionAndRelatedData(args.RequisitionId, useLock: false);

			var dossier = this.ReadDossier(requisition.NodeId);

			// The internal deadline update runs before AcceptUpdate so that its old value is
			// captured first.
			var internalDeadlineChanged = requisition.InternalDeadlineUpdate(args, dossier.NodeIsLocked, false);

			requisition.AcceptUpdate(args, dossier.NodeIsLocked);

			// Only requisition types are saved with it; contributors are not passed.
			var dto = this.SaveDistributedRequisitionAndRelatedDataGetDTOWithRelatedData(requisition, requisitionTypes: args.RequisitionTypes);

			this.ResetDossierNodeInfo(requisition.NodeId);

			this.PublishDistributedRequisitionAcceptUpdatedEvent(dto);

			LogDB.WriteNewRequisitionEdited(CurrentUserInfo, dto);

			if (internalDeadlineChanged.HasChanged)
			{
				LogDB.WriteNewRequisitionInternalDeadlineEdited(CurrentUserInfo, dto, internalDeadlineChanged.OldInternalDeadline);
			}

			return dto;
		}

		#endregion

		#region ForcedChangeDeadlineDistributedRequisition

		/// <summary>
		/// Applies a forced deadline change and publishes it.
		/// </summary>
		public DistributedRequisitionDTO ForcedChangeDeadlineDistributedRequisition(ForcedChangeDeadlineDistributedRequisitionArgs args)
		{
			Condition.Requires(args, "args").IsNotNull();

			var requisition = this.GetDistributedRequisitionAndRelatedData(args.RequisitionId, useLock: false);

			var dossier = this.ReadDossier(requisition.NodeId);

			requisition.ForcedChangeDeadline(args, dossier.NodeIsLocked);

			var dto = this.SaveDistributedRequisitionAndGetDTOWithRelatedData(requisition);

			this.ResetDossierNodeInfo(requisition.NodeId);

			this.PublishDistributedRequisitionForcedChangeDeadlineEvent(dto);

			// The log receives the requisition's deadline as it stands after the forced change.
			LogDB.WriteNewRequisitionForcedChangeDeadline(CurrentUserInfo, dto, requisition.Deadline);

			return dto;
		}

		#endregion

		#region RetractOutgoingDistributedRequisition

		/// <summary>
		/// Retracts a sent requisition and publishes the retraction.
		/// </summary>
		public DistributedRequisitionDTO RetractOutgoingDistributedRequisition(RetractOutgoingDistributedRequisitionArgs args)
		{
			Condition.Requires(args, "args").IsNotNull();

			// Unlike the other operations, this load takes the row lock.
			var requisition = this.GetDistributedRequisitionAndRelatedData(args.RequisitionId, useLock: true);

			if (!AccessHandler.AccessRightRead(requisition.NodeId, CurrentUserInfo))
			{
				throw new UIApplicationException(_(@"The requisition cannot be retracted because there is no read access to the dossier."));
			}

			// The lock state comes from LockService here rather than from a dossier read.
			requisition.Retract(args, this.LockService.IsLocked(requisition.NodeId));

			var dto = this.SaveDistributedRequisitionAndGetDTOWithRelatedData(requisition);

			this.ResetDossierNodeInfo(requisition.NodeId);

			this.PublishDistributedRequisitionRetractedEvent(dto);

			LogDB.WriteNewRequisitionRetracted(CurrentUserInfo, dto);

			return dto;
		}

		#endregion

		#region AssessOutgoingDistributedRequisition

		/// <summary>
		/// Applies the assessment fields and then the final assessment in one save.
		/// </summary>
		public DistributedRequisitionDTO AssessOutgoingDistributedRequisition(AssessOutgoingDistributedRequisitionArgs args)
		{
			var requisition = this.GetDistributedRequisitionAndRelatedData(args.RequisitionId, useLock: false);

			if (!AccessHandler.AccessRightRead(requisition.NodeId, CurrentUserInfo))
			{
				throw new UIApplicationException(_(@"The requisition cannot be closed because there is no read access to the dossier."));
			}

			// The same 1024 character limit applies to the nested assessment comment, and a null
			// comment passes.
			if (args.AssessUpdateArgs.AssessedComment?.Length > 1024)
			{
				throw new ValidationException(_(@"Comment exceeds size limit of 1024 characters."));
			}

			// One lock reading is shared by both domain calls, and AssessUpdate runs before
			// Assess.
			var isLocked = this.LockService.IsLocked(requisition.NodeId);
			requisition.AssessUpdate(args.AssessUpdateArgs, isLocked, CurrentUserInfo.IsSystemUser);

			requisition.Assess(args, isLocked, CurrentUserInfo.IsSystemUser);

			var dto = this.SaveDistributedRequisitionAndGetDTOWithRelatedData(requisition);

			this.ResetDossierNodeInfo(requisition.NodeId);

			// The assessed event is published only when the saved requisition is marked as sent,
			// but the log entry is always written.
			if (dto.Sent)
			{
				this.PublishDistributedRequisitionAssessedEvent(dto);
			}

			LogDB.WriteNewRequisitionAssessed(CurrentUserInfo, dto);

			return dto;
		}

		#endregion
	}
}
