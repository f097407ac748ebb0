using PrivaVia.Cabinet.Server.Server.DigitalMail;
using PrivaVia.Cabinet.Server.Server.NgDP;
using PrivaVia.Cabinet.Server.Server.OutputManager;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.Dossier.DossierSend
{
    /// <summary>
    /// Picks the stepwise dispatch service for a dossier's delivery type.
    /// </summary>
    public static class SendDossierServiceResolver
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Delivery types without a stepwise dispatch service cannot be sent this way.
        /// </summary>
        public static IStepwiseDispatchService Resolve(DeliveryTypes deliveryType)
        {
            switch (deliveryType)
            {
                case DeliveryTypes.Email:
                    return new EmailStepwiseDispatchService();
                case DeliveryTypes.DigitalMail:
                    return new DigitalMailStepwiseDispatchService();
                case DeliveryTypes.NgDP:
                    return new NgDPStepwiseDispatchService();
                case DeliveryTypes.OutputManager:
                    return new OutputManagerStepwiseDispatchService();
                default:
                    throw new UIApplicationException(_("The dossier cannot be sent by the delivery type {0}.", deliveryType));
            }
        }
    }
}
