/*
 * Stores the devices registered for push and turns domain objects into push-service messages that
 * are published on the Rebus bus. RegisterDevice first runs the stale-device purge, which is
 * throttled to once a day by a shared static timestamp. For an Android Firebase registration it
 * then removes that user's older non-Firebase rows for the Android app. Finally it upserts by
 * device token: it creates a row when none exists, and otherwise overwrites the first match and
 * deletes the other matches. The static Create* methods only map fields into message objects.
 * SendMessage and SendTimedMessage hand those objects to the bus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.F2.SignalRMessages.F2Dossiers;
using log4net;
using PushService.Common;
using PushService.Messages;
using Rebus.Bus;
using PrivaVia.Product.F2.Common.SystemMessage;
using PrivaVia.Product.F2.Common.CurrentUser;
using AngleSharp.Html.Parser;
using PrivaVia.PdfGenerator.Common.Domain;
using PrivaVia.ErrorHandling;

namespace PrivaVia.Cabinet.Server.Server.PushNotifications
{
    public class PushNotificationsHandler
    {
        /// <summary>
        /// Static, so every handler instance writes to the same named logger.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger("PushRegistrationLogger");

        /// <summary>
        /// Data access for the device rows. Each handler instance builds its own in the
        /// constructor.
        /// </summary>
        private GenericHandler<PushNotificationsDevice> Handler { get; set; }

        public PushNotificationsHandler()
        {
            this.Handler = new GenericHandler<PushNotificationsDevice>();
        }

        /// <summary>
        /// Shared by all instances in the process. It starts at MinValue, so the first registration
        /// after startup always purges.
        /// </summary>
        private static DateTime _lastPurgeTime = DateTime.MinValue;

        //clients register and keep their device token on server (in order to get notifications from server through firebase)
        public void RegisterDevice(string deviceToken, string appId, int userId, string clientVersion, PushNotificationDeviceType deviceType)
        {
            _logger.InfoFormat("Registering for push, deviceToken '{0}', appId '{1}', userId {2}, clientVersion {3}, deviceType {4}", deviceToken, appId, userId, clientVersion, deviceType.ToString());

            // Runs before the lookup below, so a stale row for this token may be deleted here and
            // then recreated by CreatePushDevice.
            PurgeDevices(); //Remove inactive push devices

            // ChangedDate is refreshed on every registration, so a client that keeps registering
            // is never older than the one-month purge cutoff.
            var pushDevice = new PushNotificationsDevice()
            {
                AppId = appId,
                ChangedDate = DateTime.Now,
                ClientVersion = clientVersion,
                DeviceToken = deviceToken,
                DeviceType = (int)deviceType,
                UserId = userId
            };

            // The check runs on the incoming device. The purge below removes only rows that fail
            // the same check, so it never deletes Firebase rows.
            if (pushDevice.IsAndroidFirebase())
            {
                PurgeGcmDevices(userId);  // When app updates from AndroidGcm to Android firebase remove AndroidGcm devices
            }

            // The lookup matches on the token alone and ignores userId and appId. A token
            // registered again under another user is therefore rebound to that user instead of
            // being duplicated.
            var list = this.Handler.Read("DeviceToken = @deviceToken", new { deviceToken });
            if (list.Count == 0)
            {
                CreatePushDevice(pushDevice);
            }
            else
            {
                // The incoming values replace every column of the first match. Only its Id is
                // kept.
                UpdatePushDevice(list.First(), pushDevice);
                RemovePushDevices(list.Skip(1)); // Remove other devices using the same device token
            }
        }

        private void PurgeGcmDevices(int userId)
        {
            // The app id is fixed, so rows under any other app id are left alone.
            const string condition = "userId = @userId and appId = @appId";
            var values = new { userId, appId = "android:com.privavia.f2touchapp" };
            // The filter runs in memory after the read. Rows that count as Android Firebase stay,
            // including the row for the token being registered.
            var devices = this.Handler.Read(condition, values).Where(device => !device.IsAndroidFirebase()).ToList();
            RemovePushDevices(devices);
        }

        private void UpdatePushDevice(PushNotificationsDevice device, PushNotificationsDevice newDevice)
        {
            // Copying the Id makes Update overwrite the existing row instead of addressing a new
            // one.
            newDevice.Id = device.Id;
            Handler.Update(newDevice);
        }

        private void CreatePushDevice(PushNotificationsDevice device)
        {
            this.Handler.Create(device);
        }

        //clients unregister and remove their device token on server
        public void UnregisterDevice(string deviceToken)
        {
            _logger.InfoFormat("Unregsitering, deviceToken '{0}'", deviceToken);

            // Every row with this token is deleted whatever its user. An unknown token deletes
            // nothing.
            var list = this.Handler.Read("DeviceToken = @deviceToken", new { deviceToken });

            RemovePushDevices(list);
        }
         
        /// <summary>
        /// Remove all push devices for the given user
        /// </summary>
        /// <param name="userId"></param>
        public void UnregisterDevicesForUser(long userId)
        {
            // Reads the user's rows across every app and device type, then deletes them one by
            // one.
            var list = GetAllDevicesForUser(userId);

            RemovePushDevices(list);
        }

        private void RemovePushDevices(IEnumerable<PushNotificationsDevice> devices)
        {
            foreach (var device in devices)
            {
                this.Handler.Delete(device);
            }
        }

        public List<PushNotificationsDevice> GetAllDevicesForUser(long userId)
        {
            return this.Handler.Read("UserId = @userId", new { userId });
        }

        private static IBus GetBus()
        {
            // Resolved from the container on each send rather than cached.
            return ObjectContainer.Instance.Resolve<IBus>();
        }

        //send message based on message type
        public void SendMessage(PushServiceBaseItem item)
        {
            var bus = GetBus();
            // If the container gives back null, the message is dropped without any error or log
            // entry.
            if (bus != null)
            {
                // Uses Rebus's synchronous API, so the publish completes before this method
                // returns.
                bus.Advanced.SyncBus.Publish(item);
            }
        }

        public void SendTimedMessage(PushServiceBaseItem item, DateTime when)
        {
            // Only a time strictly in the future sets TriggerTime, converted to UTC. A past or
            // current time leaves the item's TriggerTime as it was. For example, a local time ten
            // minutes ahead becomes the same instant in UTC.
            if (when > DateTime.Now)
            {
                item.TriggerTime = when.ToUniversalTime();
            }

            SendMessage(item);
        }

        //create dossier push message to send to client (from sender)
        public static PushServiceDossierMessage CreateDossierPushMessage(F2Dossier dossier, string reason, string origin, PushNotificationOrigin originType = PushNotificationOrigin.Unknown)
        {
            // Pure field mapping with no I/O. originType defaults to Unknown when the caller gives
            // none.
            return new PushServiceDossierMessage
            {
                DossierId = dossier.NodeId,
                DossierTitle = dossier.Title,
                LastUpdated = dossier.LastUpdated,
                LastUpdatedBy = dossier.LastUpdatedByUserName,
                MailReceivedDate = dossier.MailReceivedDate,
                IsEmail = dossier.IsEmail,
                Responsible = dossier.ResponsibleName,
                From = dossier.SenderDisplayTitle,
                OriginType = originType,
                Origin = origin,
                Reason = reason
            };
        }

		//create dossier is read push message to send to client (from end-client)
		public static PushServiceDossierReadMessage CreateDossierReadPushMessage(long dossierId, int userId, string origin)
		{
			// The userId argument is carried in the message's DocId field.
			return new PushServiceDossierReadMessage()
			{
				DossierId = dossierId,
				DocId = userId,
				Origin = origin
			};
		}

		//create chat message to send to client (from app server)
		public static PushServiceChatMessage CreateChatPushMessage(F2Chat chat, int userDocId, string latestChatEntry, string origin)
        {
            // This is the only factory here that sets HighPriority, and it always sets it to true.
            return new PushServiceChatMessage
            {
                ChatId = chat.Id,
                DossierId = chat.ParentNodeId,
                DocId = userDocId,
                ChatTitle = chat.Title, 
                DossierTitle = chat.DossierTitle,
                ChatEntry = latestChatEntry, 
                From = chat.LastEntriesChatParticipant,
                LastUpdated = chat.LastEntriesDateTime,
                ChatType = chat.Type,
                Origin = origin,
                HighPriority = true
            };
        }

        public static PushServiceChatSeenMessage CreateChatSeenPushMessage(long chatId, DateTime lastChatEntryDate, int userId, string origin)
        {
            return new PushServiceChatSeenMessage
            {
                ChatId = chatId,
                LastChatEntryDate = lastChatEntryDate,
                DocId = userId,
                Origin = origin
            };
        }

        /// <summary>
        /// The Origin gets a suffix for the kind of change. For example, an event origin of "Save"
        /// with changedMeetingTime true gives "Save-changed meeting time", and with false gives
        /// "Save-new meeting".
        /// </summary>
        public static PushServiceMeetingMessage CreateMeetingPushMessage(PushServiceMeetingEvent meetingEvent, PrivaVia.Product.F2.Common.F2Manager.MeetingPushInfoDTO meetingPushDTO, int userDocId, bool changedMeetingTime)
        {
            return new PushServiceMeetingMessage
            {
                MeetingId = meetingEvent.MeetingId,
                OriginType = meetingEvent.OriginType,
                Origin = string.Format("{0}{1}", meetingEvent.Origin, (changedMeetingTime ? "-changed meeting time" : "-new meeting")),
                MeetingTime = meetingPushDTO.MeetingStartTime,
                IsChangedMeetingTime = changedMeetingTime,
                MeetingTitle = meetingPushDTO.MeetingTitle,
                DocId = userDocId
            };
        }

        public static PushServiceSystemMessage CreateSystemPushMessage(PrivaVia.Product.F2.Common.SystemMessage.SystemMessage message, string origin)
        {
			// ShowFrom becomes the UTC trigger time. A null ShowTo stays null through the
			// conditional access. DocId comes from the current user service at call time, not from
			// the message.
			return new PushServiceSystemMessage
			{
				Id = message.Id,
				Text = GetSystemMessageText(message.Text),
				Title = message.Title,
				SystemMessageType = message.Type,
				TriggerTime = message.ShowFrom.ToUniversalTime(),
                TriggerTimeEnd = message.ShowTo?.ToUniversalTime(),
				Origin = origin,
                DocId = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserId
			};
        }

        /// <summary>
        /// Parses the message as HTML and keeps only the trimmed body text, capped at 1200
        /// characters. A 1500-character body becomes its first 1200 characters plus "...", which is
        /// 1203 characters. A body of 1200 characters or fewer is returned unchanged.
        /// </summary>
        private static string GetSystemMessageText(string systemMessageHtml)
        {
            var parser = new HtmlParser();
            var document = parser.ParseDocument(systemMessageHtml);

            // TextContent joins the text nodes without tags. Line breaks or spacing that came only
            // from markup are lost.
            string systemMessageBodyText = document.Body.TextContent.Trim();

            if (systemMessageBodyText.Length > 1200)
            {
                systemMessageBodyText = $"{systemMessageBodyText.Substring(0, 1200)}...";
            }

            return systemMessageBodyText;
        }

		public static PushServiceUpdateDossierLocationMessage CreateUpdateDossierLocationMessage(int userDocId, string nameOfCallingMethod, Product.F2.Common.DossierLocation.Locations dossierLocation, string originatingClientHash)
        {
            // Outbox and Bin are mapped by name. Every other location is cast by its numeric
            // value, so those values must match between the two enums.
            return new PushServiceUpdateDossierLocationMessage
            {
                DocId = userDocId,
                DossierLocation = dossierLocation switch
                {
                    Product.F2.Common.DossierLocation.Locations.Outbox => PushDossierLocation.Outbox,
                    Product.F2.Common.DossierLocation.Locations.Bin => PushDossierLocation.MyBin,
                    _ => (PushDossierLocation)dossierLocation
                },
                Origin = nameOfCallingMethod,
                OriginatingClientHash = originatingClientHash
            };
        }

        /// <summary>
        /// OriginType is always Meeting for events built here.
        /// </summary>
        public static PushServiceMeetingEvent CreateMeetingEvent(PrivaVia.Product.F2.Common.MeetingOrganizer.MeetingId meetingId, string origin)
        {
            return new PushServiceMeetingEvent
            {
                MeetingId = meetingId,
                OriginType = PushNotificationOrigin.Meeting,
                Origin = origin
            };
        }

		/// <summary>
		/// The isOrganization argument is stored as IsUnitLocation.
		/// </summary>
		public static PushServiceDossierLocationEvent CreateDossierLocationEvent(UserDossierLocation location, bool isOrganization, PushNotificationOrigin originType, string origin)
        {
            return new PushServiceDossierLocationEvent
            {
                UserDossierLocation = location,
                IsUnitLocation = isOrganization,
                OriginType = originType,
                Origin = origin
            };
        }

        public static PushServicePdfStatusMessage CreatePdfStatusMessage(long nodeId, int userDocId, PdfStatusType pdfStatus, PushNotificationOrigin originType, string origin)
        {
            return new PushServicePdfStatusMessage
            {
                NodeId = nodeId,
                DocId = userDocId,
                PdfStatus = pdfStatus,
                OriginType = originType,
                Origin = origin
            };
        }

        private void PurgeDevices()
        {
            // Purges only when the last purge is more than one day old, measured in UTC.
            if (_lastPurgeTime < DateTime.UtcNow.AddDays(-1))
            {
                // The timestamp moves before the delete runs. If the delete throws, the next
                // attempt still waits a day.
                _lastPurgeTime = DateTime.UtcNow;

                _logger.Info("Purging push devices");
                // Deletes every user's rows whose ChangedDate is more than a month old. The cutoff
                // uses the database server's clock, whereas ChangedDate is written with the
                // application's local time.
                this.Handler.Delete("ChangedDate < DATEADD(MONTH, -1, GETDATE())");
            }
        }
    }
}
