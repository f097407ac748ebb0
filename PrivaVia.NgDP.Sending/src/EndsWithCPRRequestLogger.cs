using System;
using PrivaVia.CPR;
using PrivaVia.Ramone;

namespace PrivaVia.NgDP.Sending
{
	/// <summary>
	/// Inspired by the RequestLogger from PrivaVia.Ramone. Modifies the requested Uri to ensure censorship of any CPR number found in the uri.
	/// </summary>
	public class EndsWithCPRRequestLogger : RequestLogger
	{
		public EndsWithCPRRequestLogger(Action<string> logger) : base(logger) { }

		/// <summary>
		/// Only the last 10 characters are checked, so a CPR number placed earlier in the URI is
		/// logged as it stands.
		/// </summary>
		protected override string GetRequestUriLogString(Uri requestUri)
		{
			string uriString = requestUri.ToString();
			// A URI shorter than 10 characters cannot end in a CPR number and is logged unchanged.
			if (uriString.Length < 10) return uriString;

			string potentialCPRNumber = uriString.Substring(uriString.Length - 10, 10);
			string censored = CPRUtility.CensorIfCPR(potentialCPRNumber);

			return uriString.Remove(uriString.Length - 10) + censored;
		}
	}
}
