/*
 * Common request setup for the senders: subclasses supply the resource template and may add query
 * parameters or switch to JSON, and BuildRequest combines these with the configuration into a
 * ready Ramone request.
 */
using Ramone;
using System.Collections.Generic;
using System.Net;
using PrivaVia.Utility;
using PrivaVia.Ramone;
using Tavis.UriTemplates;
using PrivaVia.Log;

namespace PrivaVia.NgDP.Sending
{
	public abstract partial class SenderBase
	{
		protected static readonly ILog Logger = LogManager.GetLogger(typeof(SenderBase));

		protected abstract UriTemplate ResourceUrl { get; }

		protected ISendConfiguration Config { get; }

		protected virtual IDictionary<string, string> QueryParameters => null;

		protected virtual bool UseXml => true;

		public SenderBase(ISendConfiguration config)
		{
			Config = config;
		}

		protected Request BuildRequest()
		{
			// A new session per request, carrying certificate, request-logging and trace-header
			// interceptors.
			var session = RamoneConfiguration.NewSession(UriFactory.New(Config.HostUrl, "digital mail host URL"));
			session.RequestInterceptors.Add(new CertificateInjector(Config.CertificateThumbprint));
			session.RequestInterceptors.Add(RequestLogger);
			session.ResponseInterceptors.Add(new ResponseIntercepter());
			
			Request request = session.Bind(ResourceUrl);
			Logger.Debug("Using Authorization header.");
			request.Header("Authorization", Config.APIKey);

			// A null dictionary makes this comparison false, so requests without query parameters
			// skip it.
			if (QueryParameters?.Count > 0)
				request.AddQueryParameters(QueryParameters);

			return UseXml ? request.AsXml().AcceptXml() : request.AsJson().AcceptJson();
		}
	}
}
