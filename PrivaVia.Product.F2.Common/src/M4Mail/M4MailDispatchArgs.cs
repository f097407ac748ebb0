using System.Collections.Generic;
using System.Linq;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.M4Mail
{
    /// <summary>
    /// Arguments for dispatching a dossier by M4 Mail, plus the checks that decide whether it may
    /// be sent.
    /// </summary>
    public class M4MailDispatchArgs : SendWithCheckArgs
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// The point at which the checks run.
        /// </summary>
        public enum Context
        {
            Send
        }

        [System.Obsolete("For serialization only!")]
        public M4MailDispatchArgs()
        {
        }

        public M4MailDispatchArgs(long dossierNodeId, bool closeDossier)
        {
            DossierNodeId = dossierNodeId;
            CloseDossier = closeDossier;
        }

        /// <summary>
        /// Checks run in order and the first failure is returned. The message goes to one
        /// recipient, reached by its e-mail address.
        /// </summary>
        public CanResult CanSend(DeliveryTypes deliveryType, bool version, EsdhParty sender, List<EsdhParty> toReceivers, List<EsdhParty> ccReceivers, List<EsdhParty> bccReceivers, Context context)
        {
            if (deliveryType != DeliveryTypes.M4Mail)
                return CanResult.Failure(_("The dossier is not set up to be sent by M4 Mail."));
            if (!version)
                return CanResult.Failure(_("Only the active version can be sent."));
            if (sender == null)
                return CanResult.Failure(_("An M4 Mail dispatch must have a sender."));
            if (toReceivers == null || toReceivers.Count != 1 || (ccReceivers?.Any() ?? false) || (bccReceivers?.Any() ?? false))
                return CanResult.Failure(_("An M4 Mail dispatch must have exactly one recipient."));
            if (string.IsNullOrWhiteSpace(toReceivers[0].EMail))
                return CanResult.Failure(_("The recipient must have an e-mail address."));
            return CanResult.Success;
        }
    }
}
