/*
 * Builds a WCF client channel for contract T at a given address, authenticating with an X.509
 * client certificate.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;

namespace PrivaVia.F2.BOMConnector.BOMAPI
{
    public static class BOMServiceFactory<T>
    {
        public static T GetClient(Uri uri, X509Certificate2 certificate)
        {
            // An https address gets transport security; any other scheme falls back to message
            // security.
            var securityMode = uri.Scheme == Uri.UriSchemeHttps ? SecurityMode.Transport : SecurityMode.Message;

            var binding = new WSHttpBinding(securityMode);
            // Replies of up to 52,428,800 bytes (50 MiB) are accepted.
            binding.MaxReceivedMessageSize = 1024 * 1024 * 50;
            binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;

            var factory = new ChannelFactory<T>(binding, new EndpointAddress(uri));
            factory.Credentials.ClientCertificate.Certificate = certificate;

            return factory.CreateChannel();
        }
    }
}
