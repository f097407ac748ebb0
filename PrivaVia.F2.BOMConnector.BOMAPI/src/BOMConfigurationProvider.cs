/*
 * Exposes BOM code lists (case phases, status codes and deadline notification profiles) fetched
 * from the configuration web service and then cached. Initialize must run first to supply the
 * certificate location, thumbprint and endpoint, which GetKonfiguration reads when a cache is
 * first filled. All the list caches are built from one cached configuration object, so they share
 * a single service response.
 */
using PrivaVia.F2.BOMConnector.BOMAPI.KonfigurationService;
using PrivaVia.Security;
using CuttingEdge.Conditions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace PrivaVia.F2.BOMConnector.BOMAPI
{
    public static class BOMConfigurationProvider
    {
        /// <summary>
        /// Example: the first read of Sagsstatuskoder fills its cache through GetSagsstatuskoder,
        /// which reads KonfigurationCache.Data and so triggers the service call. A later read of
        /// Sagsfaser then reuses that stored configuration without calling the service.
        /// </summary>
        private static DataCache<KonfigurationDataTransferBasisKonfiguration> KonfigurationCache = new DataCache<KonfigurationDataTransferBasisKonfiguration>(GetKonfiguration);
        private static DataCache<List<KeyValuePair<string, string>>> SagsfaserCache = new DataCache<List<KeyValuePair<string, string>>>(GetSagsfaser);
        private static DataCache<List<KeyValuePair<string, string>>> SagsstatuskoderCache = new DataCache<List<KeyValuePair<string, string>>>(GetSagsstatuskoder);
        private static DataCache<List<KeyValuePair<string, string>>> FristNotifikationProfilerCache = new DataCache<List<KeyValuePair<string, string>>>(GetFristNotifikationProfiler);

        private static StoreLocation? BOMCertificateLocation { get; set; }
        private static string BOMCertificateThumbprint { get; set; }
        private static Uri BOMKonfigurationEndpoint { get; set; }

        /// <summary>
        /// Calling this after a cache is filled replaces the stored settings but not the cached
        /// data. A malformed endpoint string makes the Uri constructor throw.
        /// </summary>
        public static void Initialize(StoreLocation? bomCertificateLocation, string bomCertificateThumbprint, string bomKonfigurationEnpoint)
        {
            Condition.Requires(bomCertificateLocation, "bomCertificateLocation").IsNotNull();
            Condition.Requires(bomCertificateThumbprint, "bomCertificateThumbprint").IsNotNullOrEmpty();
            Condition.Requires(bomKonfigurationEnpoint, "bomKonfigurationEnpoint").IsNotNullOrEmpty();

            BOMCertificateLocation = bomCertificateLocation;
            BOMCertificateThumbprint = bomCertificateThumbprint;
            BOMKonfigurationEndpoint = new Uri(bomKonfigurationEnpoint);
        }

        public static List<KeyValuePair<string, string>> Sagsfaser { get => SagsfaserCache.Data; }
        public static List<KeyValuePair<string, string>> Sagsstatuskoder { get => SagsstatuskoderCache.Data; }
        public static List<KeyValuePair<string, string>> FristNotifikationProfiler { get => FristNotifikationProfilerCache.Data; }

        // Der er aktuelt ingen, initiativtyper, der er udstillet via Basisservicen
        public static List<KeyValuePair<string, string>> Initiativtyper
        {
            // Builds a new fixed list of code and display-name pairs on every read; nothing here
            // is fetched or cached.
            get => new List<KeyValuePair<string, string>> {
                new KeyValuePair<string,string>("Ansoeger", "Ansøger"),
                new KeyValuePair<string,string>("Myndighed", "Myndighed"),
                new KeyValuePair<string,string>("Ingen", "Ingen"),
            };
        }

        #region Cache generation functions

        private static KonfigurationDataTransferBasisKonfiguration GetKonfiguration()
        {
            // These checks throw if Initialize has not run. The cache then stays empty, and the
            // next read retries.
            Condition.Requires(BOMCertificateLocation, "BOMCertificateLocation").IsNotNull();
            Condition.Requires(BOMCertificateThumbprint, "BOMCertificateThumbprint").IsNotNullOrEmpty();
            Condition.Requires(BOMKonfigurationEndpoint, "BOMKonfigurationEndpoint").IsNotNull();

            // The certificate is looked up by thumbprint in the personal (My) store at the
            // configured location. It then becomes the client credential for the service channel.
            var certificate = CertificateManager.GetCertificateByThumbprint(StoreName.My, BOMCertificateLocation.Value, BOMCertificateThumbprint, true, true);

            var basisKonfigurationService = BOMServiceFactory<IKonfiguration>.GetClient(BOMKonfigurationEndpoint, certificate);
            var konfiguration = basisKonfigurationService.GetBasisKonfiguration();

            return konfiguration;
        }

        private static List<KeyValuePair<string, string>> GetSagsfaser()
        {
            // Pairs map Kode to VisningNavn, ordered by ascending Prioritet.
            return KonfigurationCache.Data.SagFaser.OrderBy(s => s.Prioritet).Select(f => new KeyValuePair<string, string>(f.Kode, f.VisningNavn)).ToList();
        }

        private static List<KeyValuePair<string, string>> GetSagsstatuskoder()
        {
            return KonfigurationCache.Data.SagStatusTyper.OrderBy(s => s.Prioritet).Select(s => new KeyValuePair<string, string>(s.Kode, s.VisningNavn)).ToList();
        }

        private static List<KeyValuePair<string, string>> GetFristNotifikationProfiler()
        {
            // Unlike the phase and status lists, profiles keep the order the service returned them
            // in and use Navn as the display value.
            return KonfigurationCache.Data.FristNotifikationProfiler.Select(p => new KeyValuePair<string, string>(p.Kode, p.Navn)).ToList();
        }

        #endregion
    }
}
