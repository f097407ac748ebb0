using PrivaVia.Cabinet.Server.Server.NgDP;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.NgDP;
using PrivaVia.Product.F2.Common.TaskManagement;
using System.Threading.Tasks;
using PrivaVia.Product.F2.Common.Localization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.Utility
{
    /// <summary>
    /// Maps the send option chosen for a case file onto delivery channel, postal type and the
    /// organization's reply and mandatory defaults for digital sending.
    /// </summary>
    public static class TaskManagementSendDossierUtility
    {
        public const DigitalMailV3MailTypeEnum DefaultDigitalMailV3MailType = DigitalMailV3MailTypeEnum.Normal;

        /// <summary>
        /// Each known send option maps to exactly one delivery type; any other value returns
        /// defaultType, which is DeliveryTypes.Default unless the caller supplies one.
        /// </summary>
        public static DeliveryTypes DetermineDeliveryType(SendViaType sendVia, DeliveryTypes defaultType = DeliveryTypes.Default)
        {
            switch (sendVia)
            {
                case SendViaType.DigitalMail:
                    return DeliveryTypes.DigitalMailV3;
                case SendViaType.DigitalMailSecure:
                    return DeliveryTypes.DigitalMailV3Secure;
                case SendViaType.Mail:
                    return DeliveryTypes.Mail;
                case SendViaType.NgDP:
                    return DeliveryTypes.NgDP;
                default:
                    return defaultType;
            }
        }

        /// <summary>
        /// Only Normal and MailPremium have a postal equivalent; every other mail type becomes
        /// PostType.NotSpecified.
        /// </summary>
        public static PostType ConvertToNgDP(DigitalMailV3MailTypeEnum mailType) => mailType switch
        {
            DigitalMailV3MailTypeEnum.Normal => PostType.SimpleMail,
            DigitalMailV3MailTypeEnum.MailPremium => PostType.RegisteredMail,
            _ => PostType.NotSpecified
        };

        /// <summary>
        /// Ermittelt den <see cref="Replyability"/> Standardwert basierend auf dem aktuellen Client- und Organisationseinstellungen.
        /// </summary>
        /// <param name="dossierNodeId">Die DossierNodeId der Task</param>
        /// <param name="uinf">Die Userinfo des Absenders</param>
        /// <returns>Der ermittelte Standardwert. Falls keine konkreten Standardwerte gefunden werden konnten, wird Replyability.NotSpecified zurück gegeben.</returns>
        public static Replyability GetDefaultNgDPReplyability(long dossierNodeId, EsdhUserInfo uinf)
        {
            var sender = EsdhPartyHandler.GetSender(dossierNodeId, uinf);
            // The sender's membership organization takes precedence; DocId is used only when it is
            // null. The long is narrowed to int, so ids above int.MaxValue would wrap.
            var organizationId = (int)(sender.MembershipOrganizationId ?? sender.DocId);
            return NgDPAppSettings.DefaultReplyability(organizationId);
        }

        /// <summary>
        /// Ermittelt den <see cref="SendAsMandatory"/> Standardwert basierend auf dem aktuellen Client- und Organisationseinstellungen.
        /// </summary>
        /// <param name="dossierNodeId">Die DossierNodeId der Task</param>
        /// <param name="uinf">Die Userinfo des Absenders</param>
        /// <returns>Der ermittelte Standardwert. Falls keine konkreten Standardwerte gefunden werden konnten, wird false zurück gegeben.</returns>
        public static bool GetDefaultNgDPSendAsMandatory(long dossierNodeId, EsdhUserInfo uinf)
        {
            var sender = EsdhPartyHandler.GetSender(dossierNodeId, uinf);
            var organizationId = (int)(sender.MembershipOrganizationId ?? sender.DocId);
            // The first value says whether the setting is configured at all, the second is the
            // configured value.
            var (setClientDefult, clientDefult) = NgDPAppSettings.DefaultSendAsMandatory(organizationId);
            // Returns true only when a default is configured and that default is true; an unset
            // setting yields false whatever the second value holds.
            return setClientDefult && clientDefult;
        }
    }
}
