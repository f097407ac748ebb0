/*
 * Reads and saves out-of-office settings for the signed-in user or for an organisational unit, and
 * announces each save on the Rebus bus. A save writes the settings row first: it updates the
 * existing row and clears its seen records, or it creates a new row. It then switches off settings
 * whose end date has passed and publishes an OutOfOfficeChangedEvent for the party's mail server
 * account. Unit saves through the args overload are gated by an access check.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.OutOfOffice;
using PrivaVia.Cabinet.Server.Server.DistributionList;
using PrivaVia.Utility;
using PrivaVia.F2.Messages.OutOfOffice;
using PrivaVia.Rebus;
using PrivaVia.ErrorHandling;
using PrivaVia.Cabinet.Server.Server.Users;
using static PrivaVia.Castle.ObjectContainer;

namespace PrivaVia.Cabinet.Server.Server.OutOfOffice
{
	public class OutOfOfficeService : IOutOfOfficeService
	{
		private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

		#region Properties

		/// <summary>
		/// Resolved through the container on every access; CurrentUser and the access checks build
		/// on it.
		/// </summary>
		protected ICurrentUserInformation CurrentUserInformation => PrivaViaInstance.Resolve<ICurrentUserService>().Context;

		private EsdhUserInfo CurrentUser => CurrentUserInformation.CurrentUserInfo;

		private OutOfOfficeHandler Handler { get; }

		private OutOfOfficeSettingsForUserHandler UserHandler { get; }

		private OutOfOfficeSettingsForUnitHandler UnitHandler { get; }
		#endregion Properties

		#region Constructor

		public OutOfOfficeService()
		{
			// The handler keeps the user that is current at construction, while the other members
			// read CurrentUser afresh on each call.
			Handler = new OutOfOfficeHandler(CurrentUser);
			UserHandler = new OutOfOfficeSettingsForUserHandler();
			UnitHandler = new OutOfOfficeSettingsForUnitHandler();
		}

		#endregion Constructor

		public OutOfOfficeSettingsDTO GetSettingsForCurrentUser()
		{
			var settings = UserHandler.GetSettings(CurrentUser.StaffId);
			return settings.ToDTO();
		}

		public OutOfOfficeSettingsForUnitDTO GetSettingsForUnit(GetOutOfOfficeSettingsForUnitArgs args)
		{
			var settings = UnitHandler.GetSettings(args.DocId);
			return settings.ToDTO();
		}

		public void SaveSettingsForCurrentUser(SaveOutOfOfficeSettingsArgs args)
		{
			var settings = new OutOfOfficeSettingsForUser(args);
			SaveSettingsForCurrentUser(settings);
		}

		public void SaveSettingsForUnit(SaveOutOfOfficeSettingsForUnitArgs args)
		{
			// The check runs before anything is built or written, so a refused caller changes
			// nothing.
			if (!HasAccessToChangeOOOSettingsForUnit(args.DocId))
				throw new AccessDeniedException("You do not have access to change out of office settings for this unit.", localizeMsg: true, showMessageOnClient: true);

			var settings = new OutOfOfficeSettingsForUnit(args);
			SaveSettingsForUnit(settings);
		}

		private bool HasAccessToChangeOOOSettingsForUnit(int unitDocId)
		{
			// Either administrator privilege grants access; otherwise a unit-administrator
			// privilege checked at a superior organisation level of this unit does.
			if (CurrentUserInformation.HasPrivilege(RolePrivilege.PrivilegeTypeType.UnitAdministrator)
				|| CurrentUserInformation.HasPrivilege(RolePrivilege.PrivilegeTypeType.OrganizationAdministrator)
				|| new RolePrivilegeHandler(CurrentUser).HasUserPrivilegeAtSuperiorOrgLevel(unitDocId, RolePrivilege.PrivilegeTypeType.UnitAdministrator))
				return true;

			// Plain membership of the unit grants access only when the
			// UsersCanChangeOutOfOfficeForUnitsTheyHaveARoleIn setting is on.
			if (CurrentUserInformation.CurrentUserInfo.IsInUnit(unitDocId) && OutOfOfficeAppSettings.UsersCanChangeOutOfOfficeForUnitsTheyHaveARoleIn)
				return true;

			return false;
		}

		public List<EsdhParty> GetOutOfOfficePartiesFromDistributionList(int distributionListDocId)
		{
			// Keeps only the expanded parties that are out of office at the current local time; if
			// none match, the list is empty.
			return new DistributionListService().ExpandDistributionList(distributionListDocId)
				.Where(p => p.IsOutOfOffice(System.DateTime.Now))
				.ToList();
		}

		public void SaveSettingsForCurrentUser(OutOfOfficeSettingsForUser settings)
		{
			// Any staff id set by the caller is overwritten with the current user's.
			settings.StaffId = CurrentUser.StaffId;

			CreateOrUpdateSetupForUser(settings);

			var user = Server.UserHandler.GetUser(CurrentUser.StaffId);

			SaveSettingsHelper(settings, user.MailserverAccountId);
		}

		public void SaveSettingsForUnit(OutOfOfficeSettingsForUnit settings)
		{
			var unit = IsUnit(settings.DocId);

			CreateOrUpdateSetupForUnit(settings);

			SaveSettingsHelper(settings, unit.MailServerAccountId);
		}

		private void SaveSettingsHelper(OutOfOfficeSettings settings, string mailServerAccountId)
		{
			// 'End date' has passed
			if(settings.EndDate != null && settings.EndDate < System.DateTime.Now)
			{
				// Expired settings are switched off and their dates cleared before publishing; for
				// example, an end date of yesterday yields Enabled false with no start or end
				// date.
				settings.Enabled = false;
				settings.EndDate = null;
				settings.StartDate = null;
			}

			PublishOutOfOfficeChanged(settings, mailServerAccountId);
		}

		private void PublishOutOfOfficeChanged(OutOfOfficeSettings settings, string mailserverAccountId)
		{
			// Nothing is published when sync is turned off in the app settings or when the party
			// has no mail server account.
			if (!F2GeneralServerAppSettings.OutOfOfficeSyncEnabled)
				return;

			if (string.IsNullOrEmpty(mailserverAccountId))
				return;

			var changedEvent = new OutOfOfficeChangedEvent(
				mailserverAccountId,
				settings.Enabled,
				settings.StartDate,
				settings.EndDate,
				settings.Message);

			var bus = PrivaViaInstance.Resolve<global::Rebus.Bus.IBus>();
			bus.Advanced.SyncBus.Publish(changedEvent);
		}

		private void CreateOrUpdateSetupForUser(OutOfOfficeSettingsForUser settings)
		{
			// GetSettings returns an unsaved object with Id 0 when there is no single matching
			// row, and that is how the create path is chosen.
			var currentSettings = UserHandler.GetSettings(CurrentUser.StaffId);

			// Already exists, so just update it
			if (currentSettings.Id > 0)
			{
				settings.Id = currentSettings.Id;
				// Removes the seen records for this settings id, so administrators no longer count
				// as having seen the changed settings.
				Handler.DeleteOutOfOfficeSeen(settings);
				UserHandler.Update(settings);
			}
			else
			{
				UserHandler.Create(settings);
			}
		}

		private EsdhParty IsUnit(int docId)
		{
			var party = EsdhPartyHandler.GetPartyFromPartyRegistry(docId, CurrentUser);

			if (!party.IsOrganizationalUnit)
				throw new System.ArgumentException(_("We expected to set 'out of office settings' for a unit, but the input party is not a unit."));
			
			return party;
		}

		private void CreateOrUpdateSetupForUnit(OutOfOfficeSettingsForUnit settings)
		{
			// This is the same create-or-update choice as for users, keyed by the unit's doc id.
			var currentSettings = UnitHandler.GetSettings(settings.DocId);

			// Already exists, so just update it
			if (currentSettings.Id > 0)
			{
				settings.Id = currentSettings.Id;
				Handler.DeleteOutOfOfficeSeen(settings);
				UnitHandler.Update(settings);
			}
			else
			{
				UnitHandler.Create(settings);
			}
		}
	}
}
