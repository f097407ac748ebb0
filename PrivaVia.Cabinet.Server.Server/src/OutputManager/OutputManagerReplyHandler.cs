/*
 * Handles SendToRemotePrintReply messages received through Rebus. Each reply is logged and then
 * processed while impersonating the system user. The dossier's dispatch status is cleared and the
 * dossier is saved; a delayed successful send also fills in a missing dossier date. On success the
 * dossier is removed from the outbox. On failure a localized note goes to the sender's inbox, the
 * raw reply text is stored on the dispatch item found by DispatchId, and a non-external event log
 * entry is added.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.F2.Services;
using PrivaVia.Cabinet.Server.Server.NodeInfo;
using PrivaVia.Localization;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.OutputManager;
using PrivaVia.Utility;
using PrivaVia.Log;
using OutputManager.Messages;
using OutputManager.Server.DataObjects;
using Rebus.Handlers;

namespace PrivaVia.Cabinet.Server.Server.OutputManager
{
    public class OutputManagerReplyHandler : IHandleMessages<SendToRemotePrintReply>
    {
        protected static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        /// <summary>
        /// This builds a lazily localized string. ExtractBetterMessage uses it for the texts it
        /// returns.
        /// </summary>
        protected static LazyLocalizeFormatDelegate __ = LazyLocalizedString.New;
        protected static readonly ILog Logger = LogManager.GetLogger(typeof(OutputManagerReplyHandler));

        public Task Handle(SendToRemotePrintReply reply)
        {
            Logger.DebugFormat("Remote print replied: {0}", reply.Message);
            HandleOutputManagerReply(reply);
            // All work runs synchronously before this line, so an exception during processing is
            // thrown from Handle itself rather than returned in a faulted task.
            return Task.FromResult(true);
        }

        private void HandleOutputManagerReply(SendToRemotePrintReply reply)
        {
            // The callback receives the impersonated user's info, which is later passed to
            // GetSender.
            Server.CurrentUser.Session.Impersonate(EmployeeHandler.GetSystemUser(), uinf =>
            {
                var dossier = new F2DossierHandler().Read(reply.DossierNodeId, true);
                // The dossier is updated on both outcomes, so its dispatch status is cleared even
                // when sending failed.
                UpdateDossier(dossier, reply);

                if (reply.Success)
                {
                    new DossierLocationService().RemoveDossierFromOutbox(reply.DossierNodeId);
                }
                else
                {
                    var sender = EsdhPartyHandler.GetSender(dossier.NodeId, uinf);
                    // Without a sender this throws before any inbox note, dispatch item change or
                    // event log entry is written.
                    if (!sender.DocId.HasValue) throw new ArgumentException("No sender");
                    var senderId = sender.DocId.Value;
                    var msg = ExtractBetterMessage(reply.Message);
                    var nis = new F2NodeInfoService();
                    var context = EnumLocalizer.GetEnumDescription(reply.Context);
                    // The note is added with the post list ignored.
                    nis.CreateNodeInfoAndAddToInbox(dossier, senderId, msg, context, NodeInfoTypes.OutputManagerDispatch, F2NodeInfoService.PostListInclusionType.IgnorePostList);
                    var handler = new OutputManagerDispatchItemHandler();
                    var item = handler.GetFromDispatchId(reply.DispatchId);
                    item.ErrorMessage = reply.Message;
                    // Save matches on the item's DossierNodeId, so the new error message is
                    // written back to the row read on the line above.
                    handler.Save(item);
                    var eventLogHandler = new OutputManagerEventLogHandler();
                    // Passing false for external keeps this entry out of DeleteExternalEvents.
                    eventLogHandler.Create(new OutputManagerEventLogEntry(item.Id, DateTime.Now, "Sending to remote print failed. Please try again or contact support", false));
                }
            });
        }

        private static void UpdateDossier(F2Dossier dossier, SendToRemotePrintReply reply)
        {
            // Only a reply that was both delayed and successful sets the date.
            if (reply.WasSentWithDelay && reply.Success)
                SetDossierDate(dossier, reply.MessageSentTime);

            ResetDispatchStatus(dossier);
            // A single call saves the changes made by both helpers above.
            new F2DossierHandler().UpdateInternal(dossier, null, null, null, null, false, false, null);
        }
        private static void SetDossierDate(F2Dossier dossier, DateTime? messageSent)
        {
            // An existing DossierDate is never overwritten. A null send time leaves the date
            // unset.
            if (dossier.DossierDate.HasValue)
                return;

            dossier.DossierDate = messageSent;
        }

        private static void ResetDispatchStatus(F2Dossier dossier)
        {
            if (dossier.DispatchStatus == DispatchStatus.None)
                return;

            dossier.DispatchStatus = DispatchStatus.None;
        }

        /// <summary>
        /// Parses the reply as XML and reads the first StatusKode and FejlbeskedTekst elements in
        /// the urn:oio:sagdok:3.0.0 namespace. Only a SkemafejlIAfsendtBesked status with error
        /// text mentioning CPR or CVR gets the specific message. Every other case returns the
        /// generic message, including text that is not XML, because XmlException is caught.
        /// </summary>
        private LazyLocalizedString ExtractBetterMessage(string reply)
        {
            try
            {
                var xDoc = XDocument.Parse(reply);

                if (xDoc != null)
                {
                    var statusNode = xDoc.Descendants("{urn:oio:sagdok:3.0.0}StatusKode").FirstOrDefault();

                    var statusKode = statusNode?.Value;

                    var errorNode = xDoc.Descendants("{urn:oio:sagdok:3.0.0}FejlbeskedTekst").FirstOrDefault();

                    var errorTekst = errorNode?.Value;

                    // Enum.TryParse is case-sensitive here and also accepts numeric strings. A
                    // status that matches no enum name falls through to the generic message.
                    if (statusKode != null && Enum.TryParse(statusKode, out StralforsErrorCode errorCode))
                    {
                        switch (errorCode)
                        {
                            case StralforsErrorCode.SkemafejlIAfsendtBesked:
                                // A schema error only gets the specific text when the error text
                                // mentions CPR or CVR; otherwise it falls through to the generic
                                // message.
                                if (errorTekst != null && (errorTekst.Contains("CPR") || errorTekst.Contains("CVR")))
                                    return __("An error occured during the dispatch. The CPR/CVR is invalid. Correct the problem and try again.");
                                break;
                        }
                    }
                }
            }
            catch (XmlException) { }
            

            return __("An error occured during the dispatch. Try again. Contact the system administrator if the problem persists.");
        }
    }
}
