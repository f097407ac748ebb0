using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.NgDP.Interfaces;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.NgDP.Sending;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.NgDP;
using System.Text.RegularExpressions;
using System.Linq;
using PrivaVia.Castle;
using CuttingEdge.Conditions;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.NgDP
{
    /// <summary>
    /// Per-dossier digital post defaults; once the dossier is sent, saves must leave post type,
    /// replyability, mandatory delivery and main document unchanged.
    /// </summary>
    public class NgDPDossierDataService
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        private NgDPDossierDataHandler Handler { get; } = new NgDPDossierDataHandler();
        /// <summary>
        /// A new handler is built on every access, so no handler state lasts between calls.
        /// </summary>
        private F2DossierHandler DossierHandler => new F2DossierHandler();
        private NgDPService NgDPService { get; } = new NgDPService();
        private EsdhUserInfo CurrentUserInfo => ObjectContainer.Resolve<ICurrentUserService>().Context.CurrentUserInfo;

        /// <summary>
        /// Returns null when the dossier has no stored data; forced replyability is applied only to
        /// data that exists.
        /// </summary>
        public NgDPDossierData GetNullable(long dossierNodeId, bool isSent, EsdhParty sender, bool useLock = false)
        {
            // Note: Remember to call the ForceObligatoryReplyability method if you change this method.
            var data = Handler.GetNullable(dossierNodeId, useLock);
            data?.ForceObligatoryReplyability(isSent, sender);
            return data;
        }
        /// <summary>
        /// Reads the stored values without forcing replyability, so a sent dossier is compared
        /// against exactly what was persisted.
        /// </summary>
        private NgDPDossierData GetNullableForSentDossier(long dossierNodeId, bool useLock = false) => Handler.GetNullable(dossierNodeId, useLock);

        /// <summary>
        /// Unlike GetNullable, this relies on Handler.Get for a dossier with no data and
        /// dereferences the result directly.
        /// </summary>
        public NgDPDossierData Get(long dossierNodeId, bool isSent, EsdhParty sender, bool useLock = false)
        {
            // Note: Remember to call the ForceObligatoryReplyability method if you change this method.
            var data = Handler.Get(dossierNodeId, useLock);
            data.ForceObligatoryReplyability(isSent, sender);
            return data;
        }

        public PostType? GetPostType(long dossierNodeId)
        {
            var data = Handler.GetNullable(dossierNodeId, false);
            return data?.PostType;
        }
        public NgDPMainDocumentType GetMainDocument(long dossierNodeId)
        {
            var data = Handler.Get(dossierNodeId, false);
            return data.MainDocument;
        }

        public NgDPDossierDataDTO GetDTO(long dossierNodeId, bool isSent, EsdhParty sender)
        {
            var data = GetNullable(dossierNodeId, isSent, sender);
            if (data == null) return null;
            // Only canSendAs is passed to the DTO; forceSendAs is discarded here.
            var (canSendAs, _) = NgDPService.GetSendAsMandatory(sender);
            return data.ToDTO(canSendAs);
        }

        public NgDPDossierDataDTO SaveDefaultNgDPDataForUnsentDossier(long dossierNodeId, List<EsdhParty> receivers)
        {
            var sender = EsdhPartyHandler.GetSender(dossierNodeId, CurrentUserInfo);
            SaveDefault(sender, dossierNodeId, receivers);
            return GetDTO(dossierNodeId, false, sender);
        }

        public void SaveDefault(EsdhParty sender, long dossierNodeId, List<EsdhParty> receivers, bool onCreateDossier = false)
        {
            var senderUnitDocId = NgDPService.GetSendingUnitDocId(sender);
            SaveDefault(senderUnitDocId, dossierNodeId, receivers, onCreateDossier);
        }

        /// <summary>
        /// With exactly one receiver whose CVRCPR contains a standalone eight-digit run, the CVR
        /// post-type default is used. For example "12345678" matches, while "1234567" and
        /// "123456789" do not. A null or empty list, or several receivers, gets default(PostType).
        /// </summary>
        public void SaveDefault(int? senderUnitDocId, long dossierNodeId, List<EsdhParty> receivers, bool onCreateDossier = false)
        {
            var postType = (receivers?.Count == 1 && !receivers[0].CVRCPR.IsNullOrEmpty() && Regex.IsMatch(receivers[0].CVRCPR, @"\b\d{8}\b"))
                ? NgDPAppSettings.GetDefaultPostTypeForCVRReceiver()
                : default(PostType);
            var replyability = NgDPAppSettings.DefaultReplyability(senderUnitDocId);
            var (canSendAs, forceSendAs) = NgDPAppSettings.DefaultSendAsMandatory(senderUnitDocId);
            // Mandatory delivery is stored as true only when the unit may send as mandatory and
            // the setting also forces it.
            var sendAsMandatory = canSendAs && forceSendAs;
            var mainDocument = NgDPAppSettings.MainDocument.Value;

            // On creation a new row is inserted and the sent-dossier check is skipped. Otherwise
            // Save validates the values and upserts them, falling back to the configured main
            // document.
            if (onCreateDossier)
            {
                Handler.Create(new NgDPDossierData(dossierNodeId, postType, replyability, sendAsMandatory, (NgDPMainDocumentType)mainDocument));
            }
            else
            {
                Save(new NgDPDataSaveArgs(dossierNodeId, postType, replyability, sendAsMandatory));
            }
        }

        /// <summary>
        /// Currently only used for forced-replyability.
        /// </summary>
        public NgDPDossierData SaveObligatoryReplyabilityBeforeSending(long dossierNodeId, EsdhParty sender)
        {
            // Reads with the lock flag set, so the read and the following update use a locked row.
            var data = Handler.Get(dossierNodeId, true);
            // The false isSent flag forces obligatory replyability as for an unsent dossier, just
            // before it is sent.
            data.ForceObligatoryReplyability(false, sender);
            Handler.Update(data);
            return data;
        }

        public void Save(NgDPDataSaveArgs args)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();

            // Must run before the upsert, so a sent dossier's values are never overwritten.
            ValidateNoChangesToSentNgDPData(args);
            // A null MainDocument in the arguments is stored as the configured default.
            Handler.Upsert(new NgDPDossierData(args.DossierNodeId, args.PostType, args.Replyability, args.SendAsMandatory, args.MainDocument ?? (NgDPMainDocumentType)NgDPAppSettings.MainDocument.Value));
        }

        public void ValidateNoChangesToSentNgDPData(NgDPDataSaveArgs args)
        {
            var dossier = DossierHandler.Read(args.DossierNodeId, false);
            // This validation does not apply to unsent dossiers, as we want the sender to be able to change the values freely.
            if (!dossier.IsSent) return;
            
            // A sent dossier with no stored data has nothing to compare against, so any values are
            // accepted.
            var existingData = GetNullableForSentDossier(args.DossierNodeId, false);
            if (existingData == null) return;

            // Important note about DTOs created by NgDP: They are created by a system ("afsendersystemet"), which can change values without the knowledge of the sender
            // (e.g. read-only replyability). Therefore, we cannot just check if the client "isSent". At some point, when the client receives the DTO from the server, the client sets these values on
            // the retained dossier object. At this point, the client has no way of determining if the values have been altered by a sending system, or if they came from the original sender.
            if (existingData.PostType != args.PostType) throw new ValidationException(_("Cannot change post type on sent and received mail."));
            if (existingData.Replyability != args.Replyability) throw new ValidationException(_("Cannot change replyability on sent and received mail."));
            if (existingData.SendAsMandatory != args.SendAsMandatory) throw new ValidationException(_("Cannot change SendAsMandatory on sent and received mail."));
            // A null MainDocument means the value is not being changed, so it is only compared
            // when supplied.
            if (args.MainDocument is not null && existingData.MainDocument != args.MainDocument) throw new ValidationException(_("Cannot change MainDocument on sent and received mail."));
        }

        /// <summary>
        /// Used when duplicating an unsent outgoing or received document
        /// </summary>
        public void CopyToUnsentDossier(long sourceDossierNodeId, long targetDossierNodeId, EsdhParty sender)
        {
            var sourceData = Handler.GetNullable(sourceDossierNodeId, false);
            if (sourceData == null) return;

            // targetData is the same object as sourceData, not a copy. Changing DossierNodeId
            // redirects this instance to the target, and the source row is left as stored.
            var targetData = sourceData;
            targetData.DossierNodeId = targetDossierNodeId;

            // The target is unsent, so replyability is forced for the given sender before storing.
            targetData.ForceObligatoryReplyability(false, sender);

            Handler.Upsert(targetData);
        }

        public void DeleteInternal(long dossierNodeId)
        {
            Handler.Delete(dossierNodeId);
        }

        private static NgDPMainDocumentType DefaultMainDocument => (NgDPMainDocumentType)NgDPAppSettings.MainDocument.Value;
    }
}
