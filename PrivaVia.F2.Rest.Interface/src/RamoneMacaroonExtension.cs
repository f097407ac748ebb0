/*
 * Request extension overloads that all lead to the string form. The Macaroon overloads serialize
 * the token and each discharge before forwarding. The string form registers an Authorization
 * header shaped like "MACAROON root=t, discharges=a:b".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Macaroons;
using Ramone;

namespace PrivaVia.F2.Rest.Interface
{
	public static class RamoneMacaroonExtension
	{
		public static Request MacaroonAuthentication(this Request r, Macaroon token, Macaroon discharge)
		{
			// A null discharge becomes a null sequence, so the header has no discharges part.
			return MacaroonAuthentication(r, token, discharge != null ? new[] { discharge } : null);
		}

		public static Request MacaroonAuthentication(this Request r, Macaroon token, IEnumerable<Macaroon> discharges)
		{
			return MacaroonAuthentication(r, token.Serialize(), discharges?.Select(d => d.Serialize()));
		}

		public static Request MacaroonAuthentication(this Request r, string token, string discharge)
		{
			return MacaroonAuthentication(r, token, new[] { discharge });
		}

		public static Request MacaroonAuthentication(this Request r, string token, IEnumerable<string> discharges)
		{
			if (token == null)
				throw new ArgumentNullException(nameof(token));

			string value = "MACAROON root=" + token;

			if (discharges != null)
				value += ", discharges=" + string.Join(":", discharges.Select(m => m));

			// The header is added when the request's headers are ready, not now. The same request
			// is returned so calls can be chained.
			r.OnHeadersReady(h => h.Headers.Add("Authorization", value));

			return r;
		}
	}
}
