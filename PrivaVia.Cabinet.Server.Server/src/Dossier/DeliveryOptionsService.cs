/*
 * Reads, saves, copies and changes a dossier's delivery options (the two cleanup flags plus a
 * delivery type), storing them through DeliveryOptionsHandler and reading dossiers and parties
 * through F2DossierHandler and EsdhPartyHandler. The current user is looked up from the object
 * container on each access rather than kept in a field. SetNewDeliveryType is layered: the args
 * overload stamps last-modified after the change, the id overload reads the dossier, and the ref
 * overload checks access, locks, sent state and privacy, adjusts receivers or digital-mail data
 * for the new type, then saves it. Copy carries options from one dossier to another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Windows;
using PrivaVia.F2;
using PrivaVia.ErrorHandling;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.F2UserSettingsService;
using PrivaVia.CMail;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.F2UserSettings;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.NgDP;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.NgDP;
using PrivaVia.Cabinet.Server.Server;
using F2DossierHandler = PrivaVia.Cabinet.Server.Server.F2.F2DossierHandler;
using PrivaVia.Utility;
using PrivaVia.F2.SelfService.Interface;

namespace PrivaVia.Cabinet.Server.Server.Dossier
{
    public class DeliveryOptionsService
    {
        /// <summary>
        /// Localizing format function; every user-facing message below goes through it, with
        /// arguments filled into the translated text.
        /// </summary>
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        private DeliveryOptionsHandler DeliveryOptionsHandler;
        private F2DossierHandler DossierHandler;

        /// <summary>
        /// Resolved on every access, so each call sees the container's current user context rather
        /// than one captured at construction.
        /// </summary>
        public ICurrentUserService CurrentUserService { get { return ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>(); } }
        private ICurrentUserInformation CurrentUserInformation { get { return CurrentUserService.Context; } }
        private EsdhUserInfo CurrentUserInfo { get { return CurrentUserInformation.CurrentUserInfo; } }

        public DeliveryOptionsService()
        {
            DeliveryOptionsHandler = new DeliveryOptionsHandler();
            DossierHandler = new F2DossierHandler();
        }

        /// <summary>
        /// Returns null when no options are stored for the dossier; otherwise converts them, and
        /// the DTO conversion is given HasReceivers.
        /// </summary>
        public DeliveryOptionsDTO GetDeliveryOptions(GetDeliveryOptionsArgs args)
        {
            var rawDeliveryOptions = DeliveryOptionsHandler.GetNullable(args.DossierNodeId);
            if (rawDeliveryOptions != null)
            {
                return rawDeliveryOptions.ToDTO(args.HasReceivers);
            }

            return null;
        }

        /// <summary>
        /// Mutates the passed DTO before saving. Example: DeliveryType Email with one stored
        /// receiver is saved as None; Email with no receivers is saved as Email.
        /// </summary>
        public void UpdateDeliveryOptions(DeliveryOptionsDTO deliveryOptions)
        {
            if (deliveryOptions.DeliveryType == DeliveryTypes.Email && DossierHandler.GetAllReceivers(deliveryOptions.DossierNodeId).Any())
                deliveryOptions.DeliveryType = DeliveryTypes.None;

            DeliveryOptionsHandler.Save(deliveryOptions.DossierNodeId, deliveryOptions.CleanupWhenSending, deliveryOptions.ConfirmCleanupWhenSending, deliveryOptions.DeliveryType);
        }

        /// <summary>
        /// When options already exist only the type changes and the stored cleanup flags are kept;
        /// the DTO's cleanup flags are used only for a first save.
        /// </summary>
        public void UpdateDeliveryType(DeliveryOptionsDTO deliveryOptions)
        {
            var rawDeliveryOptions = DeliveryOptionsHandler.GetNullable(deliveryOptions.DossierNodeId);
            if (rawDeliveryOptions == null)
            {
                DeliveryOptionsHandler.Save(deliveryOptions.DossierNodeId, deliveryOptions.CleanupWhenSending, deliveryOptions.ConfirmCleanupWhenSending, deliveryOptions.DeliveryType);
            }
            else
            {
                DeliveryOptionsHandler.Save(deliveryOptions.DossierNodeId, rawDeliveryOptions.CleanupWhenSending, rawDeliveryOptions.ConfirmCleanupWhenSending, deliveryOptions.DeliveryType);
            }
        }

        /// <summary>
        /// The last-modified stamp runs after the inner call returns, so a thrown validation error
        /// leaves it untouched; an unchanged type (null result) is still stamped.
        /// </summary>
        public SetNewDeliveryTypeResult SetNewDeliveryType(SetNewDeliveryTypeArgs args)
        {
            var res = SetNewDeliveryType(args.DossierNodeId, args.DeliveryType);
            var lastModifiedHandler = new DossierLastModifiedHandler();
            lastModifiedHandler.SetLastModified(CurrentUserInfo, args.DossierNodeId);
            return res;
        }

        /// <summary>
        /// A null read result is passed on, and the ref overload turns it into an
        /// AccessDeniedException.
        /// </summary>
        public SetNewDeliveryTypeResult SetNewDeliveryType(long dossierNodeId, DeliveryTypes deliveryType)
        {
            var dossier = DossierHandler.Read(dossierNodeId);
            return SetNewDeliveryType(ref dossier, deliveryType);
        }

        /// <summary>
        /// Takes the dossier by ref because the Email branch replaces it with a fresh read after
        /// clearing its parties, and the caller receives that reloaded instance.
        /// </summary>
        public SetNewDeliveryTypeResult SetNewDeliveryType(ref F2Dossier dossier, DeliveryTypes deliveryType)
        {
            if (dossier == null)
                throw new AccessDeniedException(_("You do not have access to the dossier or it does not exist"));

            var boolResult = dossier.CanEditWithResult();
            if (boolResult.Cannot)
                throw new AccessDeniedException(boolResult.Message);

            // Any editor returned for the dossier's "doc-{NodeId}" key blocks the change, and the
            // message names that editor and their start time.
            var concurrentEditorInfo = DocumentEditorsHandler.GetDocumentEditors($"doc-{dossier.NodeId}", CurrentUserInfo).FirstOrDefault();
            if (concurrentEditorInfo != null)
            {
                var lockedErrorMessage = _("{0} put a lock on {1} at {2}.", concurrentEditorInfo.UserName, _("this dossier"), concurrentEditorInfo.StartTime.ToDefaultDateTimeString());
                throw new DocumentLockTakenByAnotherUserException(lockedErrorMessage);
            }

            // A set MailSendDate marks the delivery as sent or received, after which the type is
            // fixed.
            if (dossier.MailSendDate != null)
                throw new ValidationException(_("Cannot change delivery type on a sent or received delivery"));

            if (dossier.IsPrivate)
                throw new ValidationException(_("Cannot change delivery type on a private dossier"));

            var currentDeliveryType = DeliveryOptionsHandler.GetNullable(dossier.NodeId);
            // With no stored row the null-conditional yields null, which never equals the
            // requested type, so a first save always proceeds; an identical type returns null
            // without saving anything.
            if (currentDeliveryType?.DeliveryType == deliveryType)
                return null;

            var dossierNodeId = dossier.NodeId;
            // Lazy so receivers are fetched only for the types that check them, and only once even
            // though those branches read the list up to three times.
            var lazyReceivers = new Lazy<List<EsdhParty>>(() => EsdhPartyHandler.GetReceivers(dossierNodeId, CurrentUserInfo));
            NgDPDossierDataDTO updatedData = null;

            switch (deliveryType)
            {
                case DeliveryTypes.NgDP:
                    // The distribution-list check only fires for exactly one recipient; more than
                    // one is rejected by the next check, and an empty list passes both.
                    EnsureRecipientIsntADistributionList(lazyReceivers.Value, _("A digital mail dispatch cannot be sent to a distribution list."));
                    EnsureAtMostOneRecipient(lazyReceivers.Value, _("A digital mail dispatch can have at most one recipient."));
                    // NgDP is the only type that produces updatedData for the result; the other
                    // branches leave it null.
                    updatedData = new NgDPDossierDataService().SaveDefaultNgDPDataForUnsentDossier(dossierNodeId, lazyReceivers.Value);
                    break;
                case DeliveryTypes.DigitalMail:
                    EnsureRecipientIsntADistributionList(lazyReceivers.Value, _("An e-Boks dispatch cannot be sent to a distribution list."));
                    EnsureAtMostOneRecipient(lazyReceivers.Value, _("An e-Boks dispatch must have a recipient."));
                    break;
                case DeliveryTypes.OutputManager:
                    EnsureRecipientIsntADistributionList(lazyReceivers.Value, _("An output manager dispatch cannot be sent to a distribution list. Select a single recipient and try again."));
                    EnsureAtMostOneRecipient(lazyReceivers.Value, _("An output manager dispatch can have at most one recipient. Please remove the extras and select output manger view again."));
                    break;
                case DeliveryTypes.Email:
                    // Switching to Email clears receivers, CC and BCC, updates the dossier with
                    // empty lists, then rereads it so the rest of the method uses the stored
                    // state.
                    var allReceivers = EsdhPartyHandler.GetAllReceivers(dossier.NodeId, CurrentUserInfo);
                    if (allReceivers.Any())
                    {
                        EsdhPartyHandler.SetReceivers(dossier, new List<EsdhParty>(), EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo);
                        EsdhPartyHandler.SetCCList(dossier, new List<EsdhParty>(), EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo);
                        EsdhPartyHandler.SetBccList(dossier, new List<EsdhParty>(), EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo);

                        DossierHandler.Update(dossier, new List<EsdhParty>(), new List<EsdhParty>(), new List<EsdhParty>());
                        dossier = DossierHandler.Read(dossier.NodeId, false);
                    }
                    break;
                case DeliveryTypes.None: break;
            }

            // Leaving NgDP deletes its stored NgDP data; NgDP to NgDP never reaches here because
            // an unchanged type returned earlier.
            if (currentDeliveryType?.DeliveryType == DeliveryTypes.NgDP)
                new NgDPDossierDataService().DeleteInternal(dossier.NodeId);

            // A first save takes the cleanup flags from the current user's settings; later saves
            // keep the dossier's existing flags.
            if (currentDeliveryType == null)
            {
                var f2UserSettings = new F2UserSettingsService.F2UserSettingsService().GetSettingsForUser(new GetF2UserSettingsArgs());
                DeliveryOptionsHandler.Save(dossier.NodeId, f2UserSettings.CleanupWhenSending, f2UserSettings.ConfirmCleanupWhenSending, deliveryType);
            }
            else
            {
                DeliveryOptionsHandler.Save(dossier.NodeId, currentDeliveryType.CleanupWhenSending, currentDeliveryType.ConfirmCleanupWhenSending, deliveryType);
            }

            // The result carries last-update info, with the user name filled from the party
            // registry only when an updater id exists; it stays null if no party is found.
            var lastUpdated = DossierHandler.GetLastUpdated(dossier.NodeId);
            var lastUpdatedByInfo = new F2Dossier.LastUpdatedByInfoWithUserName(lastUpdated);
            if (lastUpdated.LastUpdateById.HasValue)
                lastUpdatedByInfo.LastUpdatedByUserName = EsdhPartyHandler.GetPartyFromPartyRegistry(lastUpdated.LastUpdateById.Value, CurrentUserInfo)?.Name;
            return new SetNewDeliveryTypeResult(lastUpdatedByInfo, updatedData);
        }

        /// <summary>
        /// Does nothing when the source has no stored options; otherwise copies the flags and the
        /// type, resolved through GetNonNullDeliveryType with hasReceivers.
        /// </summary>
        public void Copy(long sourceDossierNodeId, long targetDossierNodeId, bool hasReceivers)
        {
            var dossierDeliveryOptions = DeliveryOptionsHandler.GetNullable(sourceDossierNodeId);
            if (dossierDeliveryOptions != null)
            {
                DeliveryOptionsHandler.Save(targetDossierNodeId, dossierDeliveryOptions.CleanupWhenSending, dossierDeliveryOptions.ConfirmCleanupWhenSending, dossierDeliveryOptions.GetNonNullDeliveryType(hasReceivers));
            }
        }

        /// <summary>
        /// Only a single-recipient list is inspected; an empty list or several recipients pass this
        /// check.
        /// </summary>
        private void EnsureRecipientIsntADistributionList(ICollection<EsdhParty> recipients, string translatedErrorMessage)
        {
            if (recipients.Count == 1 && recipients.First().IsDistributionList)
                throw new ValidationException(translatedErrorMessage);
        }

        /// <summary>
        /// Zero or one recipient passes; two or more throw with the given message.
        /// </summary>
        private void EnsureAtMostOneRecipient(ICollection<EsdhParty> recipients, string translatedErrorMessage)
        {
            if (recipients.Count > 1)
                throw new ValidationException(translatedErrorMessage);
        }
    }
}
