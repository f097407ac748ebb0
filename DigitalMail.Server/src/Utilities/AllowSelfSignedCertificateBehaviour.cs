using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Ramone;

namespace DigitalMail.Server.Utilities;

/// <summary>
/// Request interceptor to allow the use of self-signed certificates
/// </summary>
public class AllowSelfSignedCertificateBehaviour : IRequestInterceptor
  {
    /// <summary>
    /// Noop handler when data is sent
    /// </summary>
    /// <param name="context">The context.</param>
    public void DataSent(RequestContext context)
    {
    }

    /// <summary>
    /// Handler when the headers from the response is available
    /// </summary>
    /// <param name="context">The context.</param>
    public void HeadersReady(RequestContext context)
    {
      // Accepts a certificate with no policy errors, or with chain errors alone where every chain
      // status is UntrustedRoot or NoError. Name mismatches, expired certificates and other chain
      // problems are still rejected.
      context.Request.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
        sslPolicyErrors == SslPolicyErrors.None ||
        (sslPolicyErrors == SslPolicyErrors.RemoteCertificateChainErrors && chain != null &&
         chain.ChainStatus.All(status => status.Status == X509ChainStatusFlags.UntrustedRoot || status.Status == X509ChainStatusFlags.NoError));
    }
  }
