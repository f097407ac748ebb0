/*
 * Organization data with a name and Atom links, serialized as XML in a fixed namespace.
 */
using System.Xml.Serialization;

using Ramone.MediaTypes.Atom;
using Ramone;

namespace PrivaVia.F2.Rest.Interface.Parties
{
	[XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
	public class OrganizationDetails: IContextContainer
	{
		public string Name
		{
			get;
			set;
		}

		[XmlElement("Link")]
		public AtomLinkList Links
		{
			get;
			set;
		}

		public OrganizationDetails()
		{
			// A new instance starts with an empty link list rather than null.
			Links = new AtomLinkList();
		}
	}
}
