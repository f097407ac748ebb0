using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Cabinet.Server.LoggingProvider;

namespace PrivaVia.Cabinet.Server.Server.OutOfOffice
{
	/// <summary>
	/// Records and clears which administrators have seen a party's out-of-office settings.
	/// </summary>
	public class OutOfOfficeHandler : NotificationReceiver
	{
		#region Properties

		private GenericHandler<OutOfOfficeSeen> outOfOfficeSeenHandler;

		private readonly EsdhUserInfo userInfo;

		#endregion Properties

		#region Constructor

		public OutOfOfficeHandler(EsdhUserInfo userInfo)
		{
			this.userInfo = userInfo;
			// Make sure GenericHandler knows about the POCOs used by this class.
			var relationName = GenericHandler<OutOfOfficeSettings>.GetRelationName(typeof(OutOfOfficeSettings));
			relationName = GenericHandler<OutOfOfficeSeen>.GetRelationName(typeof(OutOfOfficeSeen));
			outOfOfficeSeenHandler = new GenericHandler<OutOfOfficeSeen>(null, LoggingProviderFactory.Construct(relationName, this.userInfo)); //LoggingProvider needed to allow updates and creates.
		}

		#endregion Constructor

		/// <summary>
		/// Updates the OutOfOfficeSeen to the date of today for the parties in the list.
		/// Used to notify administrative users who visits the page that the party has Out of office settings.
		/// </summary>
		/// <param name="userDocIds">The list of parties to update seen date for.</param>
		public void UpdateOutOfOfficeSeen(List<int> userDocIds)
		{
			// Returns without writing when the session has a log-on staff id, so seen-dates are
			// recorded only for the user's own session.
			if (userInfo.LogOnUserStaffId != null)
				return;
			var parties = EsdhPartyHandler.GetParties(userDocIds, userInfo);

			foreach (var esdhParty in parties)
			{
				// OutOfOfficeId.Value throws if a listed party has no settings, so callers should
				// pass only parties that have them.
				var currentSeenSetting = GetOutOfOfficeSeen(esdhParty.OutOfOfficeId.Value, userInfo.StaffId);
				if (currentSeenSetting != null)
				{
					// Dates are stored to the day, so several visits on one day update the same
					// record.
					currentSeenSetting.SeenDate = System.DateTime.Today;
					UpdateOutOfOfficeSeen(currentSeenSetting);
				}
				else
				{
					var seenSetting = new OutOfOfficeSeen
					{
						SeenDate = System.DateTime.Today,
						OutOfOfficeSettingsId = esdhParty.OutOfOfficeId.Value,
						SeenByStaffId = userInfo.StaffId
					};
					CreateOutOfOfficeSeen(seenSetting);
				}
			}
		}

		/// <summary>
		/// Deletes the OutOfOfficeSeen for all administrative users regarding the input settings.
		/// </summary>
		/// <param name="settings">The out of office to delete administrative user's seen setting from.</param>
		public void DeleteOutOfOfficeSeen(OutOfOfficeSettings settings)
		{
			// Removes every administrator's seen-record for these settings in a single statement.
			outOfOfficeSeenHandler.Delete("OutOfOfficeSettingsId = @param1", settings.Id);
		}

		#region Private helpers
		private OutOfOfficeSeen GetOutOfOfficeSeen(int outOfOfficeSettingsId, int staffId)
		{
			return outOfOfficeSeenHandler.ReadSingleNullable("outofofficesettingsid = @param1 AND seenByStaffId = @param2",
				outOfOfficeSettingsId, staffId
			);
		}

		private void UpdateOutOfOfficeSeen(OutOfOfficeSeen outOfOfficeSeen)
		{
			outOfOfficeSeenHandler.Update(outOfOfficeSeen);
		}

		private void CreateOutOfOfficeSeen(OutOfOfficeSeen outOfOfficeSeen)
		{
			outOfOfficeSeenHandler.Create(outOfOfficeSeen);
		}

		#endregion Private helpers
	}
}
