/*
 * Keeps the standard JWT claims as entries of the dictionary itself, so extra claims can sit
 * beside iss, sub, aud, iat and exp and all serialize as one flat object. Each claim property
 * reads through Get and writes straight to its key.
 */
using System.Collections.Generic;

namespace PrivaVia.JWT
{
	public class BasicJwtDictPayload :
		Dictionary<string, object>,
		IBasicJwtPayload
	{
		public string iss
		{
			get { return Get<string>("iss"); }
			set { this["iss"] = value; }
		}

		public string sub
		{
			get { return Get<string>("sub"); }
			set { this["sub"] = value; }
		}

		public string aud
		{
			get { return Get<string>("aud"); }
			set { this["aud"] = value; }
		}

		public long iat
		{
			get { return Get<long>("iat"); }
			set { this["iat"] = value; }
		}

		public long exp
		{
			get { return Get<long>("exp"); }
			set { this["exp"] = value; }
		}

		public BasicJwtDictPayload()
		{
		}

		public BasicJwtDictPayload(string issuer, string subject, string audience, long issuedAt, long expires)
		{
			iss = issuer;
			sub = subject;
			aud = audience;
			iat = issuedAt;
			exp = expires;
		}

		/// <summary>
		/// Returns default(T) when the key is missing or holds another type. For example, a boxed
		/// int 5 stored under iat fails the "is long" test, so Get&lt;long&gt;("iat") returns 0.
		/// </summary>
		public T Get<T>(string key)
		{
			return (ContainsKey(key) && (this[key] is T) ? (T) this[key] : default(T));
		}
	}
}
