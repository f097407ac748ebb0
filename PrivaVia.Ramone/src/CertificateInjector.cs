using System;
using System.Security.Cryptography.X509Certificates;
using PrivaVia.Security;
using Ramone;

namespace PrivaVia.Ramone
{
	public class CertificateInjector : IRequestInterceptor
	{
		private X509Certificate2 _certificate;

		private string CertificateThumbprint { get; }

		/// <summary>
		/// Looks up the certificate by thumbprint in the LocalMachine personal store on first
		/// access and caches it in _certificate, so only the first request pays for the store
		/// lookup.
		/// </summary>
		private X509Certificate2 Certificate => _certificate ?? (_certificate = CertificateManager.GetCertificateByThumbprint(StoreName.My, StoreLocation.LocalMachine, CertificateThumbprint, true, true));

		public CertificateInjector(string certificateThumbprint)
		{
			// A null thumbprint is rejected here, at construction, instead of failing later at the
			// first request.
			CertificateThumbprint = certificateThumbprint ?? throw new ArgumentNullException(nameof(certificateThumbprint));
		}

		public void DataSent(RequestContext context)
		{
		}

		public void HeadersReady(RequestContext context)
		{
			// Attaches the client certificate to each request once its headers are ready.
			context.Request.ClientCertificates.Add(Certificate);
		}
	}
}
