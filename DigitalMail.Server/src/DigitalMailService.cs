/*
 * Validates and starts the sending of a dossier as digital mail, without delivering it itself.
 * ValidateForSend and UpdateAndSend both resolve the sending system through GetSystemId, which
 * starts from the dossier's sender and walks its unit hierarchy; a failure there becomes a
 * ValidationException in each. UpdateAndSend then derives a dispatch id, carries over the dialog
 * thread of the dossier being replied to, stores a dispatch item and publishes the send message.
 * Delivery and its outcome belong to whatever handles that message.
 */
using System.Linq;
using DigitalMail.Messages;
using DigitalMail.Server.DataObjects;
using DigitalMail.Server.Handlers;
using PrivaVia.Cabinet.Server.Server;
using PrivaVia.Cabinet.Server.Server.DigitalMail;
using PrivaVia.Cabinet.Server.Server.Dossier.DossierSend;
using PrivaVia.Cabinet.Server.Server.NgDP;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.Functional;
using Error = PrivaVia.Functional.Error;
using PrivaVia.Localization;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.DigitalMail;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.Dossiers;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using Rebus.Bus;

namespace DigitalMail.Server
{
    /// <summary>
    /// Sends dossiers as e-Boks digital mail: a dispatch item is stored for the dossier, and a
    /// SendToDigitalMailArgs published on the bus, whose handler delivers it to e-Boks.
    /// </summary>
    public class DigitalMailService : ISendDossierService
    {
        /// <summary>
        /// Localizes a text at once; GetSystemId uses it for its failure messages.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        /// <summary>
        /// Wraps a text as a LazyLocalizedString, the type ExtractErrorCodeText returns.
        /// </summary>
        private static readonly LazyLocalizeFormatDelegate __ = LazyLocalizedString.New;

        private readonly IBus bus;

        /// <summary>
        /// Without a bus the one in the container is used.
        /// </summary>
        public DigitalMailService(IBus bus)
        {
            this.bus = bus;
        }

        /// <summary>
        /// Resolved on each access rather than cached, so the container lookup happens only when
        /// UpdateAndSend publishes.
        /// </summary>
        protected IBus Bus => bus ?? ObjectContainer.PrivaViaInstance.Resolve<IBus>();

        /// <summary>
        /// One handler per service instance; it stores the new dispatch item and reads the item of
        /// a replied-to dossier.
        /// </summary>
        protected DigitalMailDispatchItemHandler DispatchItemHandler { get; } = new DigitalMailDispatchItemHandler();

        /// <summary>
        /// Resolved again on every access; GetSystemId and CreateDispatchId each read it
        /// separately.
        /// </summary>
        private EsdhUserInfo CurrentUserInfo => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;

        public DossierTypes DossierType => DossierTypes.SendDigitalMail;

        public void ValidateForSend(ValidateForSendArgs args)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();
            // Any SendWithCheckArgs other than DigitalMailDispatchArgs fails here, before the
            // dossier is looked at.
            Condition.Requires(args.SendWithCheckArgs, nameof(args.SendWithCheckArgs)).IsNotNull().IsOfType(typeof(DigitalMailDispatchArgs));

            DigitalMailDispatchArgs.CanSend(args.Dossier, args.SenderAndReceivers, args.AttachedDocumentTitles).ThrowIfCannot();

            // A sender without an e-Boks setup fails validation here, before UpdateAndSend would
            // fail in the same way.
            var systemId = GetSystemId(args.Dossier);
            if (systemId.IsFailure)
                throw new ValidationException(systemId.Error.Message);
        }

        public SendDossierResult UpdateAndSend(SendWithCheckArgs args, F2Dossier dossier, SenderAndReceivers senderAndReceivers)
        {
            Condition.Requires(args, nameof(args)).IsNotNull().IsOfType(typeof(DigitalMailDispatchArgs));
            // Set before the system lookup, so the dossier object is already changed when that
            // lookup throws.
            dossier.DossierType = DossierType;

            var systemId = GetSystemId(dossier);
            if (systemId.IsFailure)
                throw new ValidationException(systemId.Error.Message);
            var dispatchId = CreateDispatchId(dossier, new DigitalMailConfiguration(systemId.Value));
            // A reply continues the dialog thread stored with the answered dossier's dispatch
            // item; when the dossier is not a reply, or the answered one has no item, the thread
            // id is null.
            var dialogThreadId = dossier.ReplyToDossier.HasValue
                ? DispatchItemHandler.GetFromDossierNullable(dossier.ReplyToDossier.Value)?.DialogThreadId
                : null;
            // Stored before publishing, so the dispatch id is tied to the dossier before delivery
            // starts.
            DispatchItemHandler.Create(new DigitalMailDispatchItem(dispatchId, dossier.NodeId, systemId.Value, dialogThreadId));

            // Returning means only that the message was published; the e-Boks outcome comes back
            // later as a SendToDigitalMailReply.
            Bus.Advanced.SyncBus.Publish(new SendToDigitalMailArgs(dossier.NodeId, dispatchId, systemId.Value, dialogThreadId));
            return new SendDossierResult();
        }

        /// <summary>
        /// The e-Boks system that sends for the dossier's sender: the first unit, from the sender
        /// up through its organization, with a system in the SystemIds setting, else the global one.
        /// </summary>
        protected Result<int> GetSystemId(F2Dossier dossier)
        {
            var sender = EsdhPartyHandler.GetSender(dossier.NodeId, CurrentUserInfo);
            if (sender == null)
                return Result.Failure<int>(new Error(_("The dossier has no sender.")));
            // The units are found from the sender upward; a failure here is passed on unchanged.
            var units = new UnitHierarchyFinder().Find(sender);
            if (units.IsFailure)
                return Result.Failure<int>(units.Error);
            // A missing setting becomes a failure with its own message rather than a default id.
            var systemId = DigitalMailAppSettings.GetSystemId(units.Value);
            return systemId.HasValue
                ? Result.Ok(systemId.Value)
                : Result.Failure<int>(new Error(_("No e-Boks system is set up for the sender's unit.")));
        }

        protected string CreateDispatchId(F2Dossier dossier, DigitalMailConfiguration configuration)
        {
            var authorityId = CurrentUserInfo.AuthorityId.Value;
            // The API setting decides the form of the id. The English form also needs the first
            // unit of the sender's hierarchy, which is looked up again here rather than reused
            // from GetSystemId.
            return DigitalMailAppSettings.UseEnglishAPI.Value
                ? EboksHandler.CreateEnglishDispatchId(configuration, authorityId, dossier.DocumentNumber, new UnitHierarchyFinder().Find(EsdhPartyHandler.GetSender(dossier.NodeId, CurrentUserInfo)).Value.First())
                : EboksHandler.CreateDanishDispatchId(configuration, authorityId, dossier.DocumentNumber);
        }

        /// <summary>
        /// The text of the e-Boks error code in the reply, or null when it holds none.
        /// </summary>
        public LazyLocalizedString ExtractErrorCodeText(string reply)
        {
            // The reply is first deserialized and then reduced to a code; no code gives null,
            // otherwise the description of that EboksErrorCode member is wrapped lazily.
            var code = EboksHandler.ExtractErrorCode(EboksHandler.DeserializeErrorCode(reply));
            return code == null ? null : __(EnumLocalizer.GetEnumDescription(typeof(EboksErrorCode), code.Value));
        }
    }
}
