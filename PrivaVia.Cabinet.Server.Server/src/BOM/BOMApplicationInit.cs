/*
 * Runs once at application startup as an event-bus listener. It skips BOM setup when the license
 * does not include BOM or no certificate thumbprint is configured. Otherwise it passes the
 * certificate location, thumbprint and endpoint settings to the configuration provider.
 */
using System.Security.Cryptography.X509Certificates;
using PrivaVia.F2.BOMConnector.BOMAPI;
using static PrivaVia.Utility.ApplicationEventBus;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.BOM
{
    public class BOMApplicationInit : IListener
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(BOMApplicationInit));

        public void ApplicationInit(IArgs args)
        {
            var licenseInformation = new Cabinet.Server.Server.License.LicenseService().LicenseInformation;

            if (!licenseInformation.BOMLicensed)
            {
                Logger.Debug($"Ignoring BOM (not licensed)");
                return;
            }

            // Only a null thumbprint stops setup; an empty string still reaches Initialize.
            if (BOMSettings.CertificateThumbprint.Value == null)
            {
                Logger.Debug($"Ignoring BOM (no certificate thumbprint assigned to BOM.CertificateThumbprint in configuration file)");
                return;
            }

            Logger.Debug($"Initialize BOM integration");
            BOMConfigurationProvider.Initialize(BOMSettings.CertificateLocation, BOMSettings.CertificateThumbprint, BOMSettings.KonfigurationEndpoint);
        }

        public int ApplicationInitLevel => 3;
    }
}
