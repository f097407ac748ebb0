/*
 * Processes delivery receipts for sent digital mail. A receipt arrives either as XML text, which
 * is deserialized first, or as an object, and its UTC timestamp is converted to local time. A
 * completed receipt marks the dispatch item as received. Any other status logs a warning, puts a
 * notice in the sender's inbox and marks the item rejected. In both cases the dossier is then
 * taken out of the outbox, found by message UUID when the receipt has one and by transmission id
 * otherwise.
 */
using System;
using log4net;
using PrivaVia.Cabinet.Server.Server.F2.Services;
using PrivaVia.Cabinet.Server.Server.NodeInfo;
using NgDPReceiptCommand = PrivaVia.NgDP.ReceiptCommand;
using PrivaVia.Localization;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;
using PushService.Messages;

namespace PrivaVia.Cabinet.Server.Server.NgDP
{
    public class ReceiptCommandService
    {
        private readonly LazyLocalizeFormatDelegate _ = LazyLocalizedString.New;
        private NgDPDispatchItemService DispatchItemService => new NgDPDispatchItemService();
        private static ILog Logger { get; } = LogManager.GetLogger(typeof(ReceiptCommandService));
        private DossierLocationService DossierLocationService => new DossierLocationService();

        public void Receive(string payload)
        {
            NgDPReceiptCommand receipt;

            using (var stringReader = new System.IO.StringReader(payload))
                receipt = XmlSerializerSingleton.Deserialize(typeof(NgDPReceiptCommand), stringReader) as NgDPReceiptCommand;

            Receive(receipt);
        }

        public void Receive(NgDPReceiptCommand receipt)
        {
            // The receipt time is taken as UTC; every later update and message uses the local
            // value.
            var timeStampLocal = TimeZoneInfo.ConvertTimeFromUtc(receipt.TimeStamp, TimeZoneInfo.Local);
            Logger.Info($"Received {nameof(PrivaVia.NgDP.ReceiptCommand)}: Status={receipt.ReceiptStatus}, MessageUUID={receipt.MessageUUID}, TransmissionId={receipt.TransmissionId}, TimeStamp={timeStampLocal}");

            if (receipt.Completed)
                HandleReceiptCompleted(receipt, timeStampLocal);
            else
                HandleReceiptNotCompleted(receipt, timeStampLocal);

            // Outbox removal runs after the status update, for both completed and failed receipts.
            if (!string.IsNullOrEmpty(receipt.MessageUUID))
                RemoveDossierFromAllOutboxes(receipt.MessageUUID);
            else
                DossierLocationService.RemoveDossierFromOutbox(DispatchItemService.GetByTransmissionId(receipt.TransmissionId).DossierNodeId);
        }

        private void HandleReceiptCompleted(NgDPReceiptCommand receipt, DateTime timeStampLocal)
        {
            // Both ids are parsed as GUID strings; new Guid throws FormatException if either one
            // is not a GUID.
            DispatchItemService.Update(new ReceivedByNgDPUpdateArgs(new Guid(receipt.MessageUUID), new Guid(receipt.TransmissionId), timeStampLocal));
        }

        private void HandleReceiptNotCompleted(NgDPReceiptCommand receipt, DateTime timeStampLocal)
        {
            // One lazily localized message serves three uses: its unlocalized text goes to the
            // log, the message itself becomes the inbox notice, and its string form is stored on
            // the dispatch item.
            var errorMessage = _("ReceiptStatus={0}, ErrorCode={1}, ErrorMessage='{2}'", receipt.ReceiptStatus, receipt.ErrorCode, receipt.ErrorMessage);
            Logger.Warn(errorMessage.Unlocalized);

            CreateNodeInfoAndAddToSendersInbox(receipt, errorMessage);

            // A missing message UUID is passed as null rather than parsing an empty string.
            DispatchItemService.Update(new RejectedByNgDPUpdateArgs(!string.IsNullOrEmpty(receipt.MessageUUID) ? new Guid(receipt.MessageUUID) : (Guid?)null, new Guid(receipt.TransmissionId), timeStampLocal, (string)errorMessage));
        }

        private void CreateNodeInfoAndAddToSendersInbox(NgDPReceiptCommand receipt, LazyLocalizedString errorMessage)
        {
            NgDPDispatchItem ngDPDispatchItem;

            // Uses the same lookup order as outbox removal: message UUID first, transmission id
            // when the receipt has no UUID.
            if (!string.IsNullOrEmpty(receipt.MessageUUID))
                ngDPDispatchItem = DispatchItemService.GetByMessageUuid(receipt.MessageUUID);
            else
                ngDPDispatchItem = DispatchItemService.GetByTransmissionId(receipt.TransmissionId);

            var senderDocId = EsdhPartyHandler.GetSenderDocId(ngDPDispatchItem.DossierNodeId);

            // Without a sender there is no inbox for the notice, so only an error is logged and
            // processing continues.
            if (senderDocId == null)
            {
                Logger.Error($"Could not find sender for DossierNodeId={ngDPDispatchItem.DossierNodeId}");
            }
            else
            {
                Logger.Info($"Creating nodeinfo for senderDocId={senderDocId} and dossierNodeId={ngDPDispatchItem.DossierNodeId}");
                var f2NodeInfoService = new F2NodeInfoService();
                f2NodeInfoService.CreateNodeInfoAndAddToInbox(ngDPDispatchItem.DossierNodeId, senderDocId.Value, errorMessage, "NgDP", NodeInfoTypes.NgDP, F2NodeInfoService.PostListInclusionType.IgnorePostList, default(PushNotificationOrigin));
            }
        }

        private void RemoveDossierFromAllOutboxes(string messageUuid)
        {
            var dispatchItem = DispatchItemService.GetByMessageUuid(messageUuid);
            var dossierNodeId = dispatchItem.DossierNodeId;
            DossierLocationService.RemoveDossierFromOutbox(dossierNodeId);
        }
    }
}
