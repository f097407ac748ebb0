using PrivaVia.Security;
using OutputManager.Server;
using Ramone;
using System.Security.Cryptography.X509Certificates;
using static System.Security.Cryptography.X509Certificates.StoreLocation;
using static System.Security.Cryptography.X509Certificates.StoreName;

namespace OutputManager.Server.Utilities
{
    /// <summary>
    /// Ramone does not allow direct access to the request object,
    /// but supports intercepting requests before they are sent.
    /// Used to bypass Ramones encapsulation by injecting certificate in last minute.
    /// <para>
    /// This is not thread safe, so use a new instance for each request.
    /// </para>
    /// </summary>
    public class RamoneCertificateInjector : IRequestInterceptor
    {
        private static X509Certificate2 _certificate;

        private X509Certificate2 Certificate
        {
            get
            {
                // The static field is shared by every instance, so with caching on the first
                // certificate lookup is reused for the process lifetime. With caching off, each
                // access reads the store again using the thumbprint captured when this instance
                // was created.
                if (!OutputManagerAppSettings.CacheCertificate || _certificate == null)
                {
                    _certificate = CertificateManager
                        .GetCertificateByThumbprint(My, LocalMachine, CertificateThumbprint);
                }

                return _certificate;
            }
        }

        /// <summary>
        /// Read once per instance, so a thumbprint change applies only to new injectors.
        /// </summary>
        private readonly string CertificateThumbprint = OutputManagerAppSettings.CertificateThumbprint;


        public void DataSent(RequestContext context)
        {
        }


        public void HeadersReady(RequestContext context)
        {
            // The certificate is added once headers are ready, because Ramone gives no earlier
            // access to the request object.
            context.Request.ClientCertificates.Add(Certificate);
        }
    }
}
