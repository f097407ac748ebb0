/*
 * Records trust code changes in the event log. Creation writes one TrustCodeEventLog entry. An
 * update compares the original and updated objects over a fixed set of tracked properties. When
 * something differs, it writes one entry plus the property-change rows, linked by the new entry
 * id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Members;
using static PrivaVia.Product.F2.Common.EventLog.EventLogDTO;
using PrivaVia.Cabinet.Server.Server.EventLog;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.TrustCode
{
	/// <summary>
	/// Provides methods for saving any changes to the <see cref="Common.TrustCode"/>s
	/// </summary>
	internal class TrustCodeEventLogHandler : EventLogBaseHandler
	{
		#region Constructors
		public TrustCodeEventLogHandler()
		{
			handler = new GenericHandler<TrustCodeEventLog>(this);
			propertiesHandler = new EventLogPropertyChangeHandler();
		}
		#endregion Constructors
		/// <summary>
		/// Built on first use and shared by all instances. SynchronizationKey is tracked with a
		/// null second argument, unlike the other three properties.
		/// </summary>
		private static readonly Lazy<List<EventLogPropertyChangeHandler.LogPropertyInfo>> LogProperties = new Lazy<List<EventLogPropertyChangeHandler.LogPropertyInfo>>(() =>
		{
			var logPropertySpecs = new List<EventLogPropertyChangeHandler.LogPropertySpec>
			{
				new EventLogPropertyChangeHandler.LogPropertySpec(nameof(TrustCodeObject.TrustActive), "Active"),
				new EventLogPropertyChangeHandler.LogPropertySpec(nameof(TrustCodeObject.TrustDescription), "Description"),
				new EventLogPropertyChangeHandler.LogPropertySpec(nameof(TrustCodeObject.TrustName), "Name"),
				new EventLogPropertyChangeHandler.LogPropertySpec(nameof(TrustCodeObject.SynchronizationKey), null)
			};
			return EventLogPropertyChangeHandler.GetLogPropertyInfo<TrustCodeObject>(logPropertySpecs);
		});
		#region Public methods
		public void LogTrustCodeCreated(int trustCodeId)
		{
			handler.Create(TrustCodeEventLog.BuildCreatedEvent(trustCodeId));
		}

		public void LogTrustCodeUpdated(TrustCodeObject original, TrustCodeObject updated)
		{
			var changes = EventLogPropertyChangeHandler
				.GetUpdatedProperties(LogProperties.Value, original, updated)
				.ToList();

			// With no differences nothing is written, so an unchanged save leaves no log entry.
			if (changes.Any())
			{
				// The id returned by Create is cast to long and used as the parent key for the
				// property-change rows. The entry must therefore be created before they are.
				var logEntryId = (long)handler.Create(TrustCodeEventLog.BuildUpdatedEvent(updated.Id));
				propertiesHandler.CreateLogEntries(logEntryId, changes);
			}
		}
		#endregion Public methods

		#region Fields
		private readonly GenericHandler<TrustCodeEventLog> handler;
		private readonly EventLogPropertyChangeHandler propertiesHandler;
		#endregion Fields
	}
}
