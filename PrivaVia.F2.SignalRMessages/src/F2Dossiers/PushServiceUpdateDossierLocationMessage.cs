using System.Collections;
using System.Collections.Generic;
using PushService.Common;
using PushService.Messages;

namespace PrivaVia.F2.SignalRMessages.F2Dossiers
{
	/// <summary>
	/// Push message sent to put a Dossier in the user's specified location. If it does not exist in the list
	/// of dossiers connected to the user's actor doc id, then add it. Otherwise, as long as other parameters
	/// match, refresh the dossier in the user's view as to make it appear new (as if it would have been refreshed).
	/// </summary>
	public class PushServiceUpdateDossierLocationMessage : PushServiceBaseMessage
	{
		/// <summary>
		/// Dossier location (i.e. Inbox, Archive, etc).
		/// </summary>
		public PushDossierLocation DossierLocation { get; set; }

		/// <summary>
		/// Has this has been throttled on the way down? Important to know when this may be refreshing
		/// the user's Inbox so other workitems don't also get throttled on the way back down.
		/// </summary>
		public bool WasThrottled { get; set; }

		/// <summary>
		/// Nothing to do here.
		/// </summary>
		/// <returns>null</returns>
		public override Hashtable GenerateTemplateMergeData()
		{
			// Returns null rather than an empty table, so a caller that merges template data must
			// handle null.
			return null;
		}

		/// <summary>
		/// Attaches the <see cref="Type"/> to the TaskTray bound object.
		/// </summary>
		public override Dictionary<string, object> CustomItems
		{
			// A new dictionary is built on every read, so changes to the returned object are not
			// kept.
			get { return new Dictionary<string, object> {{"Type", (int) Type}}; }
		}

		/// <summary>
		/// For "live" message debugging purposes, this type allows us to determine the message type prior to receipt.
		/// </summary>
		public override PushNotificationMessageType Type
		{
			// Reports NotesUpdated even though the message concerns dossier location, so anything
			// that routes on Type treats this like a notes update.
			get { return PushNotificationMessageType.NotesUpdated; }
		}

		/// <summary>
		/// Extended logging parameters go here
		/// </summary>
		public override Dictionary<string, object> LogProperties
		{
			get
			{
				// Starts from the base properties and adds the location under its own key; a base
				// entry named DossierLocation would be overwritten.
				var props = base.LogProperties;

				props["DossierLocation"] = DossierLocation.ToString();

				return props;
			}
		}
	}
}
