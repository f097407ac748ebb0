/*
 * Splits an output manager dispatch into two steps, building on the dispatch item handling it
 * inherits. UpdateBeforeSend ensures the dispatch item exists, stamps the dossier's type, dispatch
 * status and recall token, and logs the queueing. Send later reads that token and the stored
 * dispatch item and publishes the SendToRemotePrintArgs message asynchronously. UpdateBeforeSend
 * must therefore run first, or Send throws because the token is missing. The two CanSend methods
 * delegate to the PDF and cleaned-document services.
 */
using System;
using System.Threading.Tasks;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Server.Dossier.DossierSend;
using PrivaVia.Cabinet.Server.Server.Dossier.EventLog;
using PrivaVia.Cabinet.Server.Server.F2.Services;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.OutputManager;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using OutputManager.Messages;
using OutputManager.Server;
using Rebus.Bus;

namespace PrivaVia.Cabinet.Server.Server.OutputManager
{
    public class OutputManagerStepwiseDispatchService : OutputManagerService, IStepwiseDispatchService
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(OutputManagerStepwiseDispatchService));

        /// <summary>
        /// Hides the base class's synchronous bus. It resolves IBus from ObjectContainer.Instance
        /// so that Send can return the Task from Publish.
        /// </summary>
        private IBus Bus => ObjectContainer.Instance.Resolve<IBus>();

        public void UpdateBeforeSend(SendWithCheckArgs dispatchArgs, F2Dossier dossier)
        {
            Condition.Requires(dispatchArgs, "dispatchArgs").IsNotNull().IsOfType(typeof(DispatchArgs));

            var outputManagerDispatchArgs = dispatchArgs as DispatchArgs;

            var dispatchItem = DispatchItemHandler.GetFromDossierNullable(dossier.NodeId);
            if (dispatchItem == null) // we just do this for backward compatibility reasons
                dispatchItem = CreateDispatchItem(dossier, outputManagerDispatchArgs.SelectedPostalType, outputManagerDispatchArgs.SelectedChannel);

            dossier.DossierType = DossierTypes.SendOutputManager;
            // The same status rule as UpdateAndSend: only Delayed can be recalled later. Like
            // there, these fields change only the dossier object passed in.
            dossier.DispatchStatus = OutputManagerAppSettings.DelayConfigured ? DispatchStatus.Delayed : DispatchStatus.None;
            // Send reads this token and fails when it is absent.
            dossier.DispatchRecallToken = Guid.NewGuid();
            OutputManagerEventLogHandler.Create(new OutputManagerEventLogEntry(dispatchItem.Id, DateTime.Now, "Put in dispatch queue"));
        }

        public CanResult CanSendAsPdf(F2Dossier dossier)
        {
            var canSendDocumentsAsPdfService = new CanSendDocumentsAsPdfService();
            return canSendDocumentsAsPdfService.CanSendDocumentsAsPdf(dossier.NodeId, null, true);
        }

        /// <summary>
        /// Delegates the check, using the dossier's node id, to a new
        /// CanSendDocumentsAsCleanedService.
        /// </summary>
        public CanResult CanSendAsCleaned(F2Dossier dossier)
        {
            var canSendDocumentsAsCleanedService = new CanSendDocumentsAsCleanedService();
            return canSendDocumentsAsCleanedService.CanSendDocumentsAsCleaned(dossier.NodeId);
        }

        public Task Send(F2Dossier dossier)
        {
            // Guards against calling Send before UpdateBeforeSend has set the recall token.
            if (!dossier.DispatchRecallToken.HasValue)
            {
                throw new ArgumentNullException(nameof(dossier.DispatchRecallToken));
            }
            // GetFromDossier is used rather than the nullable lookup, because UpdateBeforeSend has
            // already created the item when it was missing.
            var dispatchItem = DispatchItemHandler.GetFromDossier(dossier.NodeId);
            Logger.InfoFormat("Publishing '{0}' with DossierNodeId = {1} and DispatchId = {2}", nameof(SendToRemotePrintArgs), dossier.NodeId, dispatchItem.DispatchId);
            var task = Bus.Publish(
                CreateSendToRemotePrintArgs(
                    dossier.NodeId,
                    dispatchItem.DispatchId,
                    global::OutputManager.Messages.ContextType.F2,
                    (global::OutputManager.Messages.PostalType)dispatchItem.PostalType,
                    (global::OutputManager.Messages.ChannelSelectionType)dispatchItem.Channel,
                    dossier.DispatchRecallToken.Value),
                null);
            // The Task from Publish is returned unawaited, so publish failures surface to whoever
            // awaits it.
            return task;
        }

    }
}
