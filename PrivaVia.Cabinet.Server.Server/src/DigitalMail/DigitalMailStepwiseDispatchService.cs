/*
 * Prepares and starts the digital-mail dispatch of a dossier as a stepwise dispatch.
 * UpdateBeforeSend marks the dossier as a digital-mail send and resolves the sending system's
 * contact id. It then creates a dispatch id and stores a dispatch item that links dossier, system
 * and dialog thread. Send later reads that item back by dossier node id and publishes a
 * SendToDigitalMailArgs message on the bus, so UpdateBeforeSend must have run first. The two Can
 * methods forward to the PDF and cleaned-document checks.
 */
using System;
using PrivaVia.Utility;
using System.Threading.Tasks;
using PrivaVia.Cabinet.Server.Server.Dossier.DossierSend;
using PrivaVia.Functional;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.DigitalMail;
using PrivaVia.Product.F2.Common.DossierOperations;
using CuttingEdge.Conditions;
using DigitalMail.Messages;
using DigitalMail.Server;
using Rebus.Handlers;

namespace PrivaVia.Cabinet.Server.Server.DigitalMail
{
    public class DigitalMailStepwiseDispatchService : DigitalMailService, IStepwiseDispatchService
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DigitalMailStepwiseDispatchService));

        public DigitalMailStepwiseDispatchService() : base(null)
        {
        }

        public void UpdateBeforeSend(SendWithCheckArgs sendWithCheckArgs, F2Dossier dossier)
        {
            // Null arguments or arguments of any other dispatch type fail here, before the dossier
            // is changed.
            Condition.Requires(sendWithCheckArgs, "sendWithCheckArgs")
               .IsNotNull()
               .IsOfType(typeof(DigitalMailDispatchArgs));
            dossier.DossierType = DossierTypes.SendDigitalMail;

            var contactDocIdResult = GetSystemId(dossier);
            // A failed system-id lookup becomes an ArgumentException carrying the lookup's error
            // message. No dispatch item is stored in that case.
            if (contactDocIdResult.IsFailure) throw new ArgumentException(contactDocIdResult.Error.Message);
            var configuration = new DigitalMailConfiguration(contactDocIdResult.Value);

            var dispatchId = CreateDispatchId(dossier, configuration);

            // A reply continues the dialog thread of the dossier it replies to, if that dossier
            // has a dispatch item. Otherwise the thread id stays null.
            var dialogThreadId = dossier.ReplyToDossier.HasValue
                ? DispatchItemHandler.GetFromDossierNullable(dossier.ReplyToDossier.Value)?.DialogThreadId
                : null;

            DispatchItemHandler.Create(new DigitalMailDispatchItem(dispatchId, dossier.NodeId, contactDocIdResult.Value, dialogThreadId));
        }

        public CanResult CanSendAsPdf(F2Dossier dossier) => new CanSendDocumentsAsPdfService().CanSendDocumentsAsPdf(dossier.NodeId, null, true);

        public CanResult CanSendAsCleaned(F2Dossier dossier) => new CanSendDocumentsAsCleanedService().CanSendDocumentsAsCleaned(dossier.NodeId);

        public Task Send(F2Dossier dossier)
        {
            var dispatchItem = DispatchItemHandler.GetFromDossier(dossier.NodeId);

            Logger.InfoFormat("Publishing '{0}' with DossierNodeId = {1} and DispatchId = {2}",
                nameof(SendToDigitalMailArgs), dossier.NodeId, dispatchItem.DispatchId);

            // The message carries the node id, dispatch id, system id and dialog thread id from
            // the stored dispatch item.
            return Bus.Publish(new SendToDigitalMailArgs(dossier.NodeId, dispatchItem.DispatchId, dispatchItem.SystemId, dispatchItem.DialogThreadId));
        }
    }
}
