using System.Collections.Generic;
using System.Linq;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.OutputManager
{
    /// <summary>
    /// Arguments for dispatching a dossier through the output manager, with the chosen channel and
    /// postal type.
    /// </summary>
    public class DispatchArgs : SendWithCheckArgs
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public ChannelSelectionType SelectedChannel { get; set; }

        public PostalType SelectedPostalType { get; set; }

        [System.Obsolete("For serialization only!")]
        public DispatchArgs()
        {
        }

        public DispatchArgs(long dossierNodeId, bool closeDossier, ChannelSelectionType selectedChannel, PostalType selectedPostalType)
        {
            DossierNodeId = dossierNodeId;
            CloseDossier = closeDossier;
            SelectedChannel = selectedChannel;
            SelectedPostalType = selectedPostalType;
        }

        /// <summary>
        /// The checks run in order and the first failure is returned: the active version, one
        /// recipient that is no distribution list, a sender, an allowed channel and postal type,
        /// and attachment titles that differ.
        /// </summary>
        public CanResult CanSend(bool activeVersion, string title, SenderAndReceivers senderAndReceivers, ChannelSelectionType channel, PostalType postalType,
            IEnumerable<string> documentTitles)
        {
            if (!activeVersion) return CanResult.Failure(_("Only the active version can be sent."));
            var receivers = senderAndReceivers.AllReceivers;
            if (receivers.Count == 0) return CanResult.Failure(_("A remote print dispatch must have a recipient."));
            if (receivers.Count == 1 && receivers[0].IsDistributionList) return CanResult.Failure(_("A remote print dispatch cannot be sent to a distribution list."));
            if (receivers.Count > 1) return CanResult.Failure(_("A remote print dispatch can have at most one recipient."));
            if (senderAndReceivers.Sender == null) return CanResult.Failure(_("A remote print dispatch must have a sender."));

            var channelResult = OutputManagerUtility.ValidateSelectedChannel(channel);
            if (!channelResult.Can) return channelResult;
            var postalTypeResult = OutputManagerUtility.ValidateSelectedPostalType(postalType);
            if (!postalTypeResult.Can) return postalTypeResult;

            if (documentTitles != null && !documentTitles.ElementsDistinct()) return CanResult.Failure(_("A remote print dispatch cannot have multiple attachments with the same title."));
            return CanResult.Success;
        }
    }
}
