/*
 * Reacts to PDF generator events. When a document's PDF status changes, it sends a push message to
 * every user subscribed to that node and then removes those subscriptions. When the generator
 * starts, it purges stored subscriptions, passing a 20-minute time span.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server.PushNotifications;
using PrivaVia.DBAppSettings;
using PrivaVia.PdfGenerator.Common.Domain;
using log4net;
using PushService.Messages;

namespace PrivaVia.Cabinet.Server.Server.F2.PDF
{
	public class F2PdfGeneratorEventHandler : IPdfGeneratorEventHandler
	{
		private static ILog _logger = LogManager.GetLogger(typeof(F2PdfGeneratorEventHandler));

		public F2PdfGeneratorEventHandler()
		{
		}

		/// <summary>
		/// Subscribers are read before sending, and only those user ids are unsubscribed
		/// afterwards.
		/// </summary>
		public void PdfStatusChanged(object sender, PdfStatusChangedEventArgs args)
        {
            
            F2PdfStatusSubscriptionHandler subHandler = new F2PdfStatusSubscriptionHandler();
			List<int> userDocIds = subHandler.GetSubscribedUserDocIds(args.NodeId);
			
            SendPushMessages(args, userDocIds);
            subHandler.UnsubscribeUsers(args.NodeId, userDocIds);
		}

		private void SendPushMessages(PdfStatusChangedEventArgs args, List<int> userDocIds)
		{
			PushNotificationsHandler pushHandler = new PushNotificationsHandler();
			foreach (int userDocId in userDocIds) {
				_logger.InfoFormat("Sending push message for documentNodeId {0}, user {1}", args.NodeId, userDocId);
				// Each message carries the node, the user, the new status, and this class's name
				// as its origin.
				PushServicePdfStatusMessage msg = PushNotificationsHandler.CreatePdfStatusMessage(
					args.NodeId, userDocId, args.PdfStatus, originType: PushNotificationOrigin.PdfGeneratorEventHandler, origin: nameof(F2PdfGeneratorEventHandler));
				pushHandler.SendMessage(msg);
			}
            
        }

        public void PdfGeneratorStarted(object sender, EventArgs e)
		{
			F2PdfStatusSubscriptionHandler subHandler = new F2PdfStatusSubscriptionHandler();
			_logger.DebugFormat("Purging PDF status subscriptions");
			subHandler.PurgeSubscriptions(TimeSpan.FromMinutes(20));
		}
	}
}
