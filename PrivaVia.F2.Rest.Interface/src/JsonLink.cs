/*
 * Models a JSON link with href and title, plus a string-keyed dictionary of links.
 */
using System.Collections.Generic;

namespace PrivaVia.F2.Rest.Interface
{
	public class JsonLink
	{
		public string href { get; set; }

		public string title { get; set; }
	}

	public class JsonLinkDict : Dictionary<string, JsonLink>
	{
	}
}
