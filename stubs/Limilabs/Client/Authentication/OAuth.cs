// A small replacement for Limilabs Mail.dll, written from the project's calls: the XOAUTH key, an OAuth 1.0 request signed with HMAC-SHA1 (RFC 5849).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Limilabs.Client.Authentication
{
	public enum SignatureType
	{
		HMACSHA1,
	}

	public class OAuth
	{
		readonly string url;
		string consumerKey, consumerSecret;
		readonly SortedDictionary<string, string> parameters = new SortedDictionary<string, string>(StringComparer.Ordinal);

		OAuth(string url)
		{
			this.url = url;
		}

		public static OAuth ForUrl(string url) => new OAuth(url);

		public OAuth Consumer(string key, string secret)
		{
			consumerKey = key;
			consumerSecret = secret;
			return this;
		}

		public OAuth SignatureMethod(SignatureType type)
		{
			parameters["oauth_signature_method"] = "HMAC-SHA1";
			return this;
		}

		/// <summary>Signs "GET&amp;url&amp;parameters" with the consumer secret and an empty token secret.</summary>
		public OAuth Sign()
		{
			parameters["oauth_consumer_key"] = consumerKey;
			parameters["oauth_nonce"] = Guid.NewGuid().ToString("N");
			parameters["oauth_timestamp"] = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
			parameters["oauth_version"] = "1.0";
			var all = new List<KeyValuePair<string, string>>(parameters);
			var query = BaseUrl.Length < url.Length ? url.Substring(BaseUrl.Length + 1) : "";
			foreach (var pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
			{
				var kv = pair.Split(new[] { '=' }, 2);
				all.Add(new KeyValuePair<string, string>(Uri.UnescapeDataString(kv[0]), kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : ""));
			}
			var normalized = string.Join("&", all.Select(p => Encode(p.Key) + "=" + Encode(p.Value)).OrderBy(s => s, StringComparer.Ordinal));
			var signatureBase = "GET&" + Encode(BaseUrl) + "&" + Encode(normalized);
			using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Encode(consumerSecret) + "&")))
				parameters["oauth_signature"] = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(signatureBase)));
			return this;
		}

		public string GetXOAuthKey() => "GET " + url + " " + string.Join(",", parameters.Select(p => p.Key + "=\"" + Encode(p.Value) + "\""));

		string BaseUrl => url.Split('?')[0];

		static string Encode(string value) => Uri.EscapeDataString(value ?? "");
	}
}
