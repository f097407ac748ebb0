/*
 * Sends dossiers through an external output manager by publishing a SendToRemotePrintArgs message
 * on a Rebus bus. Each send is tracked through a dispatch item stored per dossier. ValidateForSend
 * and UpdateAndSend both look up that item and create one from the chosen postal type and channel
 * when none exists, while SaveDispatch and Copy store items ahead of a send. The dispatch log
 * methods fetch remote events either through StralforsHandler or, when a requester path is
 * configured, by running an external program; they then replace the stored external events and
 * stamp the time of acquisition. RecallDispatch undoes a send only while the dossier's dispatch
 * status is Delayed. The helper handlers are created lazily and kept for the life of the service
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PrivaVia.Authenticate.Client;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Server.Dossier.DossierSend;
using PrivaVia.Cabinet.Server.Server.Dossier.EventLog;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.F2.Services;
using PrivaVia.Cabinet.Server.Server.License;
using PrivaVia.Cabinet.Server.Server.NgDP;
using PrivaVia.Castle;
using PrivaVia.CMail;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.SignalRMessages;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.Dossiers;
using PrivaVia.Product.F2.Common.NgDP;
using PrivaVia.Product.F2.Common.OutputManager;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using OutputManager.Messages;
using OutputManager.Server;
using OutputManager.Server.DataObjects;
using OutputManager.Server.Handlers;
using OutputManager.Server.Interface;
using Rebus.Bus;
using Rebus.Bus.Advanced;
using PostalType = PrivaVia.Product.F2.Common.OutputManager.PostalType;
using ChannelSelectionType = PrivaVia.Product.F2.Common.OutputManager.ChannelSelectionType;
using OutputManagerChannelAvailabilityType = OutputManager.Server.Interface.KanalValgKodeType;
using OutputManagerChannelSelectionType = OutputManager.Messages.ChannelSelectionType;
using OutputManagerPostalType = OutputManager.Messages.PostalType;

namespace PrivaVia.Cabinet.Server.Server.OutputManager
{
    public class OutputManagerService : ISendDossierService
    {
        /// <summary>
        /// Localizes the user-facing messages passed to ValidationException and
        /// UIApplicationException below.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(OutputManagerService));

        /// <summary>
        /// Backing fields for the lazily built helpers below. Each stays null until its property is
        /// first read, then holds that instance for as long as this service object lives.
        /// </summary>
        private LicenseService _licenseService;
        private F2DossierHandler _dossierHandler;
        private DossierLocationService _dossierLocationService;
        private StralforsHandler _stralforsHandler;
        private OutputManagerEventLogHandler _outputManagerEventLogHandler;
        private OutputManagerDispatchItemHandler _dispatchItemHandler;
        private OutputManagerRecipientChannelAvailabilityHandler _recipientChannelAvailabilityHandler;
        private IEventLogHandler<DossierRecalledEventLog> _dossierRecalledEventLogHandler;

        /// <summary>
        /// Resolved from the container on every read rather than cached, so each access goes
        /// through ObjectContainer again.
        /// </summary>
        public ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();

        private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;

        private EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;

        /// <summary>
        /// The synchronous bus is used, so UpdateAndSend can publish without awaiting a task. The
        /// stepwise subclass hides this with its own asynchronous IBus property.
        /// </summary>
        private static ISyncBus Bus => ObjectContainer.PrivaViaInstance.Resolve<IBus>().Advanced.SyncBus;

        /// <summary>
        /// Lazy creation through ??: the first read constructs the helper and stores it in the
        /// field, and later reads return that same instance.
        /// </summary>
        private LicenseService LicenseService => _licenseService ?? (_licenseService = new LicenseService());

        private F2DossierHandler DossierHandler => _dossierHandler ?? (_dossierHandler = new F2DossierHandler());

        private DossierLocationService DossierLocationService => _dossierLocationService ?? (_dossierLocationService = new DossierLocationService());
        private StralforsHandler StralforsHandler => _stralforsHandler ?? (_stralforsHandler = new StralforsHandler());

        protected OutputManagerEventLogHandler OutputManagerEventLogHandler => _outputManagerEventLogHandler ?? (_outputManagerEventLogHandler = new OutputManagerEventLogHandler());

        protected OutputManagerDispatchItemHandler DispatchItemHandler => _dispatchItemHandler ?? (_dispatchItemHandler = new OutputManagerDispatchItemHandler());

        private OutputManagerRecipientChannelAvailabilityHandler RecipientChannelAvailabilityHandler => _recipientChannelAvailabilityHandler ?? (_recipientChannelAvailabilityHandler = new OutputManagerRecipientChannelAvailabilityHandler());

        private IEventLogHandler<DossierRecalledEventLog> DossierRecalledEventLogHandler => _dossierRecalledEventLogHandler ?? (_dossierRecalledEventLogHandler = new EventLogHandler<DossierRecalledEventLog>());

        /// <summary>
        /// Fixed value for this implementation, and also the type that UpdateAndSend stamps on the
        /// dossier.
        /// </summary>
        public DossierTypes DossierType => DossierTypes.SendOutputManager;

        /// <summary>
        /// Checks a pending send. The args and their SendWithCheckArgs must be non-null, and
        /// SendWithCheckArgs must be a DispatchArgs. The license is checked, the dispatch item is
        /// ensured, and then DispatchArgs.CanSend runs. Creating the item persists it even when
        /// CanSend later rejects the send.
        /// </summary>
        public void ValidateForSend(ValidateForSendArgs validateForSendArgs)
        {
            Condition.Requires(validateForSendArgs, "validateForSendArgs").IsNotNull();
            Condition.Requires(validateForSendArgs.SendWithCheckArgs, "SendWithCheckArgs").IsNotNull().IsOfType(typeof(DispatchArgs));

            // Cannot be null here, because the Requires check above has already enforced the
            // DispatchArgs type.
            var dispatchArgs = validateForSendArgs.SendWithCheckArgs as DispatchArgs;

            // Runs before any dispatch item is looked up or created, so an unlicensed call leaves
            // nothing stored.
            VerifyLicense();

            // If the dossier is being sent again after having been recalled the dispatch item is not recreated!
            var dispatchItem = DispatchItemHandler.GetFromDossierNullable(validateForSendArgs.Dossier.NodeId);
            // When an item already exists, its stored PostalType and Channel are used from here
            // on, and the SelectedPostalType and SelectedChannel in dispatchArgs are ignored.
            if (dispatchItem == null) // we just do this for backward compatibility reasons
                dispatchItem = CreateDispatchItem(validateForSendArgs.Dossier, dispatchArgs.SelectedPostalType, dispatchArgs.SelectedChannel);

            // The check runs against the dispatch item's channel and postal type, not the caller's
            // selection. ThrowIfCannot raises when the CanResult reports the dossier cannot be
            // sent.
            dispatchArgs.CanSend(validateForSendArgs.Dossier.ActiveVersion, validateForSendArgs.Dossier.Title, validateForSendArgs.SenderAndReceivers,
                                 dispatchItem.Channel, dispatchItem.PostalType, validateForSendArgs.AttachedDocumentTitles)
                        .ThrowIfCannot();
        }

        /// <summary>
        /// Prepares the dossier and queues it for the output manager. Unlike ValidateForSend, it
        /// does no license check. dispatchArgs must be a DispatchArgs, and dossier is used without
        /// a null check.
        /// </summary>
        public SendDossierResult UpdateAndSend(SendWithCheckArgs dispatchArgs, F2Dossier dossier, SenderAndReceivers senderAndReceivers)
        {
            Condition.Requires(dispatchArgs, "dispatchArgs").IsNotNull().IsOfType(typeof(DispatchArgs));
            var outputManagerDispatchArgs = dispatchArgs as DispatchArgs;

            // If the dossier is being sent again after having been recalled the dispatch item is not recreated!
            var dispatchItem = DispatchItemHandler.GetFromDossierNullable(dossier.NodeId);
            if (dispatchItem == null) // we just do this for backward compatibility reasons
                dispatchItem = CreateDispatchItem(dossier, outputManagerDispatchArgs.SelectedPostalType, outputManagerDispatchArgs.SelectedChannel);

            // These assignments change only the F2Dossier object passed in. This method does not
            // persist them, so they last only if the caller saves the dossier.
            dossier.DossierType = DossierTypes.SendOutputManager;
            // Delayed is the only status RecallDispatch accepts, so a dossier sent without
            // a configured delay can never be recalled.
            dossier.DispatchStatus = OutputManagerAppSettings.DelayConfigured ? DispatchStatus.Delayed : DispatchStatus.None;

            // A new token is made on every send and travels both on the dossier and in the
            // message. A dossier sent again after a recall therefore carries a token different
            // from the earlier one.
            var recallToken = Guid.NewGuid();
            dossier.DispatchRecallToken = recallToken;

            // The local PostalType and ChannelSelectionType values are cast straight to the
            // message enums, so each pair of enums must keep the same underlying numeric values.
            Bus.Publish(
                CreateSendToRemotePrintArgs(
                    dispatchArgs.DossierNodeId,
                    dispatchItem.DispatchId,
                    global::OutputManager.Messages.ContextType.F2,
                    (OutputManagerPostalType)dispatchItem.PostalType,
                    (OutputManagerChannelSelectionType)dispatchItem.Channel,
                    recallToken),
                null);

            // Internal entry recorded without the trailing true argument that the entries built in
            // GetDispatchLog(OutputManagerDispatchItem) pass. It is not among the entries
            // DeleteExternalEvents removes.
            OutputManagerEventLogHandler.Create(new OutputManagerEventLogEntry(dispatchItem.Id, DateTime.Now, "Put in dispatch queue"));

            return null; // The output manager server does not use the output file urls
        }

        /// <summary>
        /// GetFromDossier is used rather than the nullable lookup, so the dossier is expected to
        /// already have a dispatch item. The remote log is refreshed first, and only then is the
        /// stored event list read, so the result includes the events just fetched.
        /// </summary>
        public DispatchLogDTO GetDispatchLog(GetDispatchLogArgs args)
        {
            var dispatchItem = DispatchItemHandler.GetFromDossier(args.DossierNodeId);

            // Object initializers run in order: ErrorMsg calls GetDispatchLog, which saves a new
            // EventLogLatestAcquired on success. LatestEventAcquired is read after that call and
            // so already holds the new timestamp. On a WebException the old timestamp is kept.
            var dispatchLogDto = new DispatchLogDTO
                                {
                                ErrorMsg = GetDispatchLog(dispatchItem),
                                LatestEventAcquired = dispatchItem.EventLogLatestAcquired,
                                };

            // Retrieve all events
            var eventLogList = OutputManagerEventLogHandler.ReadFromDispatchItemId(dispatchItem.Id);
            // When the handler returns null, DispatchEvents is left unset rather than set to an
            // empty list.
            if (eventLogList != null)
            {
                dispatchLogDto.DispatchEvents = eventLogList
                                                .Select(e => new DispatchEvent
                                                            {
                                                            Date = e.Date,
                                                            Description = e.Description
                                                            })
                                                .ToList();
            }

            return dispatchLogDto;
        }

        /// <summary>
        /// Refreshes the stored external events for one dispatch item. It returns null on success
        /// and the exception message when a WebException occurs. Any other exception, including one
        /// from Enum.Parse or from the standalone requester, propagates to the caller.
        /// </summary>
        public string GetDispatchLog(OutputManagerDispatchItem dispatchItem)
        {
            try
            {
                // An empty or null F2ServiceRequesterPath selects the in-process StralforsHandler.
                // Any other value runs the external requester program at that path.
                var forsendelseHaendelseList = string.IsNullOrEmpty(OutputManagerAppSettings.F2ServiceRequesterPath)
                                                   ? StralforsHandler.GetDispatchLog(dispatchItem.DispatchId)
                                                   : GetDispatchLogAsStandalone(dispatchItem.DispatchId);

                // Each remote event becomes a stored entry. The type code must be a
                // StralforsEventCode member name, otherwise Enum.Parse throws. When the enum
                // member has no description, the raw code is used as the text.
                var eventLogEntries = forsendelseHaendelseList
                    .Select(e => new OutputManagerEventLogEntry(dispatchItem.Id,
                                                                e.ForsendelseHaendelseDatoTid,
                                                                EnumLocalizer.GetEnumDescription(typeof(StralforsEventCode),
                                                                    (StralforsEventCode)Enum.Parse(typeof(StralforsEventCode), e.ForsendelseHaendelseTypeKode))
                                                                ?? e.ForsendelseHaendelseTypeKode, true))
                    .ToList();

                // Only delete events which are not initiated internally
                OutputManagerEventLogHandler.DeleteExternalEvents(dispatchItem.Id);

                // The old external events are deleted only after the new list is fully built, so a
                // parse failure leaves the previous log intact. Replacing rather than appending
                // keeps repeated refreshes from duplicating entries.
                OutputManagerEventLogHandler.Create(eventLogEntries);
                // Local time, recorded only after the events are stored. GetDispatchLog(args) and
                // GetLatestDispatchLog return it as the acquisition time.
                dispatchItem.EventLogLatestAcquired = DateTime.Now;
                DispatchItemHandler.Save(dispatchItem);
            }
            catch (System.Net.WebException e)
            {
                // Only logged as a warning; callers receive the text through the ErrorMsg of the
                // DTO instead of an exception.
                Logger.Warn(e.Message, e);
                return e.Message;
            }

            // Null signals a successful refresh to the DTO builders above.
            return null;
        }

        /// <summary>
        /// Works the same way as GetDispatchLog(args): refresh first, then read. It returns only
        /// the newest stored event.
        /// </summary>
        public LatestDispatchLogDTO GetLatestDispatchLog(GetLatestDispatchLogArgs args)
        {
            var dispatchItem = DispatchItemHandler.GetFromDossier(args.DossierNodeId);

            var latestDispatchLogDTO = new LatestDispatchLogDTO
                                       {
                                       ErrorMsg = GetDispatchLog(dispatchItem)
                                       };

            // Retrieve latest event
            var latestEventLogEntry = OutputManagerEventLogHandler.ReadLatest(dispatchItem.Id);
            // With no stored events, LatestEvent and LatestEventAcquired stay unset and only
            // ErrorMsg may be filled.
            if (latestEventLogEntry != null && dispatchItem != null)
            {
                latestDispatchLogDTO.LatestEvent = new DispatchEvent
                                                   {
                                                   Date = latestEventLogEntry.Date,
                                                   Description = latestEventLogEntry.Description
                                                   };
                latestDispatchLogDTO.LatestEventAcquired = dispatchItem.EventLogLatestAcquired;
            }

            return latestDispatchLogDTO;
        }

        /// <summary>
        /// Pulls back a sent dossier whose dispatch is still delayed. The dossier is returned to
        /// the outbox state, persisted, moved from the outbox to the current user's inbox, and the
        /// recall is logged in two places.
        /// </summary>
        public void RecallDispatch(RecallDispatchArgs args)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));

            var dossier = DossierHandler.Read(args.DossierNodeId, true);
            // A dossier that was never marked as sent cannot be recalled, whatever its dispatch
            // status.
            if (!dossier.IsSent)
                throw new ValidationException(_("The dossier hasn't been sent."));
            // Delayed is the only listed status that passes. A null status is treated like None.
            // Each rejected case throws a localized ValidationException that names the reason.
            switch (dossier.DispatchStatus)
            {
                case DispatchStatus.Delayed:
                    break;
                case null:
                case DispatchStatus.None:
                    throw new ValidationException(_("The dossier has already been delivered or an error occured."));
                case DispatchStatus.Recalled:
                    throw new ValidationException(_("The dossier has already been recalled."));
                case DispatchStatus.ReadyToSend:
                    throw new ValidationException(_("The dossier is being sent and can therefore not be recalled."));
            }

            // First set dossier to outbox - then it can't be read by anyone else
            dossier.UnmarkAsSent();
            dossier.Status = DossierStatusTypes.Outbox;
            // With Recalled stored, a second RecallDispatch on the same dossier fails with
            // "already been recalled".
            dossier.DispatchStatus = DispatchStatus.Recalled;

            // The status changes are saved before the location changes, so the dossier is already
            // unsent in storage when it leaves the outbox.
            DossierHandler.UpdateInternal(dossier, null, null, null, null, false, false, null);

            // Remove from sender's outbox and add to sender's inbox
            DossierLocationService.RemoveDossierFromOutbox(args.DossierNodeId);
            // CurrentUserId is used, so the dossier lands in the inbox of the user who performs
            // the recall.
            DossierLocationService.AddDossierToInbox(args.DossierNodeId, CurrentUserInformation.CurrentUserId, null);

            // Recorded both in LogDB and as a DossierRecalledEventLog for the dossier's node id.
            LogDB.WriteRecallSentDossier(dossier.NodeId);

            DossierRecalledEventLogHandler.Create(new DossierRecalledEventLog(dossier.NodeId));
        }

        /// <summary>
        /// Stores the postal type and channel chosen before a send. The channel is validated first,
        /// and the dispatch id is built from the dossier's document and version numbers.
        /// </summary>
        public void SaveDispatch(SaveDispatchArgs args)
        {
            OutputManagerUtility.ValidateSelectedChannel(args.Channel).ThrowIfCannot();

            var dossier = DossierHandler.Read(args.DossierNodeId);

            SaveDispatchItem(CreateDispatchId(dossier), dossier.NodeId, dossier.DocumentNumber, dossier.VersionNumber, args.PostalType, args.Channel);
        }

        /// <summary>
        /// Copies the dispatch item
        /// </summary>
        /// <param name="sourceDossierNodeId">What dossier to read from</param>
        /// <param name="targetDossierNodeId">What dossier to write to</param>
        public void Copy(long sourceDossierNodeId, long targetDossierNodeId, long targetDossierDocumentNumber, int targetDossierVersion)
        {
            // Nothing is written when the source dossier has no dispatch item. Only the postal
            // type and channel are carried over. The target gets its own dispatch id built from
            // its document number and version.
            var sourceDispatchItem = DispatchItemHandler.GetFromDossierNullable(sourceDossierNodeId);

            if (sourceDispatchItem != null)
                SaveDispatchItem(CreateDispatchId(targetDossierDocumentNumber, targetDossierVersion), targetDossierNodeId, targetDossierDocumentNumber, targetDossierVersion, sourceDispatchItem.PostalType, sourceDispatchItem.Channel);
        }

        /// <summary>
        /// Save returns the new id, and the item is read back through Get so that the caller
        /// receives the stored item, including the Id used for event log entries.
        /// </summary>
        protected OutputManagerDispatchItem CreateDispatchItem(F2Dossier dossier, PostalType postalType, ChannelSelectionType channel)
        {
            var id = DispatchItemHandler.Save(new OutputManagerDispatchItem(CreateDispatchId(dossier), dossier.NodeId, dossier.DocumentNumber, dossier.VersionNumber, postalType, channel));
            return DispatchItemHandler.Get(id);
        }

        private void SaveDispatchItem(string dispatchId, long dossierNodeId, long dossierDocumentNumber, int dossierVersion, PostalType postalType, ChannelSelectionType channel)
        {
            DispatchItemHandler.Save(new OutputManagerDispatchItem(dispatchId, dossierNodeId, dossierDocumentNumber, dossierVersion, postalType, channel));
        }

        /// <summary>
        /// Convenience overload that takes the document number and version from the dossier.
        /// </summary>
        private string CreateDispatchId(F2Dossier dossier) => CreateDispatchId(dossier.DocumentNumber, dossier.VersionNumber);

        /// <summary>
        /// Builds the dispatch id. For example, with AuthorityId 7, document 1234 and version 2, an
        /// empty prefix gives "7:1234-2" and prefix "X" gives "X-7:1234-2". A whitespace-only
        /// prefix counts as absent. The current user's authority is part of the id.
        /// </summary>
        private string CreateDispatchId(long dossierDocumentNumber, int dossierVersion)
        {
            return string.IsNullOrWhiteSpace(OutputManagerAppSettings.DispatchIdPrefix)
                       ? $"{CurrentUserInfo.AuthorityId}:{dossierDocumentNumber}-{dossierVersion}"
                       : $"{OutputManagerAppSettings.DispatchIdPrefix}-{CurrentUserInfo.AuthorityId}:{dossierDocumentNumber}-{dossierVersion}";
        }

        /// <summary>
        /// Throws AccessDeniedException when the license information does not include the output
        /// manager.
        /// </summary>
        private void VerifyLicense()
        {
            if (!LicenseService.LicenseInformation.OutputManagerLicensed)
                throw new AccessDeniedException("No license to output manager.", true, true);
        }

        /// <summary>
        /// With a delay configured, the message carries OutputManagerAppSettings.DispatchDelay.
        /// This matches UpdateAndSend, which sets the status to Delayed in that case and to None
        /// otherwise.
        /// </summary>
        protected SendToRemotePrintArgs CreateSendToRemotePrintArgs(long dossierNodeId, string dispatchId, global::OutputManager.Messages.ContextType contextType, OutputManagerPostalType postalType, OutputManagerChannelSelectionType channelSelectionType, Guid recallToken)
        {
            return OutputManagerAppSettings.DelayConfigured
                       ? new SendToRemotePrintArgs(dossierNodeId, dispatchId, contextType, postalType, channelSelectionType, OutputManagerAppSettings.DispatchDelay, recallToken)
                       : new SendToRemotePrintArgs(dossierNodeId, dispatchId, contextType, postalType, channelSelectionType, recallToken);
        }

        /// <summary>
        /// Runs the configured requester program with the arguments "operation argument" and
        /// returns its standard output. Standard error is expected to carry a serialized
        /// ExceptionInfo describing a failure.
        /// </summary>
        private string RunStandaloneRequester(RequesterOperationType operation, string argument)
        {
            var startInfo = new ProcessStartInfo
                            {
                            FileName = OutputManagerAppSettings.F2ServiceRequesterPath,
                            Arguments = $"{operation} {argument}",
                            UseShellExecute = false,
                            RedirectStandardError = true,
                            RedirectStandardOutput = true
                            };

            string output = "";
            ExceptionInfo exceptionInfo = null;
            Logger.DebugFormat("Starting standalone program {0} {1}", startInfo.FileName, startInfo.Arguments);
            using (var process = Process.Start(startInfo))
            {
                // Standard output is drained asynchronously while standard error is read, so the
                // child cannot stall on a full output pipe while this thread blocks on the error
                // stream.
                var stdOut = process.StandardOutput.ReadToEndAsync();
                var dataContractSerializer = new System.Runtime.Serialization.DataContractSerializer(typeof(ExceptionInfo));
                exceptionInfo = dataContractSerializer.ReadObject(process.StandardError.BaseStream) as ExceptionInfo;

                // The program has exited before the buffered output is taken, so Result holds the
                // complete text.
                process.WaitForExit();
                output = stdOut.Result;
            }

            // The error is raised after the process has been disposed, so any exception it
            // produces does not leave the process handle open.
            if (exceptionInfo != null)
                ThrowExceptionForStandaloneRequesterError(exceptionInfo);

            return output;
        }

        /// <summary>
        /// A WebException from the requester is rethrown as a WebException, so
        /// GetDispatchLog(OutputManagerDispatchItem) turns it into an ErrorMsg just as it does for
        /// the in-process path. Any other type becomes a UIApplicationException carrying a
        /// localized message for users.
        /// </summary>
        private static void ThrowExceptionForStandaloneRequesterError(ExceptionInfo exceptionInfo)
        {
            Logger.Warn(exceptionInfo);

            if (exceptionInfo.ExceptionTypeName == "System.Net.WebException")
            {
                throw new System.Net.WebException(exceptionInfo.Message);
            }

            var msg = _("An error occured when communicating with Output manager service:") + Environment.NewLine + exceptionInfo.Message;
            throw new UIApplicationException(exceptionInfo.ToString()) { MessageForUsers = msg };
        }

        /// <summary>
        /// The requester's standard output is parsed as a ForsendelseHaendelseSamlingType XML
        /// document, and its event list is returned.
        /// </summary>
        private List<ForsendelseHaendelseType> GetDispatchLogAsStandalone(string dispatchId)
        {
            var xml = RunStandaloneRequester(RequesterOperationType.GetDispatchLog, dispatchId);
            return ForsendelseHaendelseSamlingType.Deserialize(xml).ForsendelseHaendelse;
        }

        private ChannelAvailabilityType GetChannelChoiceAsStandalone(string cxr)
        {
            var kanal = RunStandaloneRequester(RequesterOperationType.GetChannelChoice, cxr);
            // The output is parsed as a KanalValgKodeType name and then cast to
            // ChannelAvailabilityType, which relies on the two enums sharing numeric values.
            return (ChannelAvailabilityType)Enum.Parse(typeof(OutputManagerChannelAvailabilityType), kanal);
        }
    }
}
