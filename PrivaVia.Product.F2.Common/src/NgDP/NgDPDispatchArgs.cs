/*
 * Dispatch arguments for a dossier, plus the rules that decide whether it may be sent. CanSend
 * runs a fixed series of checks and returns the first failure as a localized CanResult, or Success
 * when every check passes. The dossier overload only unpacks the dossier and its sender and
 * receiver data into the detailed overload. An optional recipient whitelist comes from
 * ISharedSettingsService, which is resolved from the container each time the property is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.CPR;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.NgDP
{
    public class NgDPDispatchArgs : SendWithCheckArgs
    {
        /// <summary>
        /// Localization delegate that builds every failure message, including formatted ones with
        /// arguments.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        private static ISharedSettingsService SharedSettingsService => ObjectContainer.PrivaViaInstance.Resolve<ISharedSettingsService>();

        [System.Obsolete("For serialization only!")]
        public NgDPDispatchArgs()
        {
            // Needed for serialization! Do not use...
        }

        public NgDPDispatchArgs(long dossierNodeId, bool dossierWasJustCreated)
        {
            DossierNodeId = dossierNodeId;
            DossierWasJustCreated = dossierWasJustCreated;
        }

        /// <summary>
        /// Passes dossier.ActiveVersion, dossier.Title, AllReceivers and Sender on to the detailed
        /// overload; this method checks nothing itself.
        /// </summary>
        public static CanResult CanSend(F2Dossier dossier, SenderAndReceivers sendersAndReceivers, IEnumerable<string> documentTitles)
        {
            return CanSend(
                dossier.ActiveVersion,
                dossier.Title,
                sendersAndReceivers.AllReceivers,
                sendersAndReceivers.Sender,
                documentTitles
            );
        }


        public static CanResult CanSend(bool activeVersion, string title, List<EsdhParty> receivers, EsdhParty sender, IEnumerable<string> documentTitles)
        {
            if (!activeVersion)
                return CanResult.Failure(_("Only the active version can be sent."));

            // Only a length above 256 fails, so a 256-character title passes and a 257-character
            // title is rejected.
            const int maxTitleLength = 256;
            if (title.Length > maxTitleLength)
                return CanResult.Failure(_("The title must be less than {0} characters.", maxTitleLength));

            // The receiver count checks run in order: no receivers fails, a single distribution
            // list fails, and more than one fails. Only a single ordinary receiver reaches
            // receivers[0].
            if (receivers.Count == 0)
                return CanResult.Failure(_("A digital mail dispatch must have a recipient."));

            if (receivers.Count == 1 && receivers[0].IsDistributionList)
                return CanResult.Failure(_("A digital mail dispatch cannot be sent to a distribution list."));

            if (receivers.Count > 1)
                return CanResult.Failure(_("A digital mail dispatch can have at most one recipient."));

            var receiver = receivers[0];

            if (string.IsNullOrWhiteSpace(receiver.CVRCPR))
                return CanResult.Failure(_("The recipient must have a CPR or CVR number."));

            // If a set of allowed recipients is defined in the settings,
            // we additionally require that the recipient is included in this set.
            if (SharedSettingsService.AllowedCxrRecipients != null)
            {
                // A null setting skips this check entirely, while a non-null but empty list
                // rejects every recipient. Both the list and the receiver's number go through
                // CPRUtility.StripCPRHyphen before comparing, so both are compared in the same
                // form.
                var allowedRecipientCPRs = SharedSettingsService
                    .AllowedCxrRecipients
                    .Select(CPRUtility.StripCPRHyphen)
                    .ToArray();

                var receiverCPR = CPRUtility.StripCPRHyphen(receiver.CVRCPR);
                if (!allowedRecipientCPRs.Contains(receiverCPR))
                    return CanResult.Failure(_("The recipient is not part of the set of whitelisted recipients. See configuration setting {0} or ask the person responsible for F2.", "AllowedCxrRecipients"));
            }

            if (receiver.IsPrivate)
                return CanResult.Failure(_("Digital mail cannot be sent to a private party."));

            if (sender == null)
                return CanResult.Failure(_("Digital mail must have a sender."));

            if (!documentTitles.ElementsDistinct())
                return CanResult.Failure(_("Digital mail cannot have multiple attachments with the same title."));

            return CanResult.Success;
        }
    }
}
