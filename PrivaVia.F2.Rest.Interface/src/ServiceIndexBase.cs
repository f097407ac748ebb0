using System;
using System.Linq;
using System.Xml.Serialization;
using Ramone;
using Ramone.MediaTypes.Atom;

namespace PrivaVia.F2.Rest.Interface
{
	/// <summary>
	/// The index document of a service: a list of links, one per relation.
	/// </summary>
	[XmlRoot("ServiceIndex", Namespace = "http://privavia.com/casefile/schema/")]
	public class ServiceIndex : IContextContainer
	{
		[XmlElement("Link")]
		public AtomLinkList Links { get; set; } = new AtomLinkList();
	}

	/// <summary>
	/// A service whose index is read, on first use, from the service's name under the base URL.
	/// </summary>
	public abstract class ServiceIndexBase
	{
		private readonly object indexLock = new object();
		private ServiceIndex index;

		public Uri ServiceBaseUrl { get; }
		public string ServiceName { get; }

		protected ServiceIndexBase(Uri serviceBaseUrl, string serviceName)
		{
			ServiceBaseUrl = serviceBaseUrl ?? throw new ArgumentNullException(nameof(serviceBaseUrl));
			ServiceName = serviceName;
		}

		/// <summary>
		/// Reads the index unless it has been read; a failed read is tried again on the next call.
		/// </summary>
		public void LazyInitialize()
		{
			lock (indexLock)
			{
				if (index != null)
					return;
				using (var response = RamoneConfiguration.NewSession(ServiceBaseUrl).Bind(ServiceName).Accept(RestConstants.CaseFileMediaType).Get<ServiceIndex>())
					index = response.Body;
			}
		}

		/// <summary>
		/// The href of the link with the given relation, as the index gives it.
		/// </summary>
		public string GetLinkUrl(string relationType)
		{
			LazyInitialize();
			var link = index.Links.FirstOrDefault(l => l.RelationType == relationType);
			if (link == null)
				throw new InvalidOperationException($"The service index of '{ServiceName}' has no link '{relationType}'.");
			return link.HRef;
		}
	}

	/// <summary>
	/// One relation of a service index, looked up when its URL is first asked for.
	/// </summary>
	public class ServiceIndexReference
	{
		private readonly ServiceIndexBase index;

		public string RelationType { get; }

		public ServiceIndexReference(ServiceIndexBase index, string relationType)
		{
			this.index = index;
			RelationType = relationType;
		}

		public string Url => index.GetLinkUrl(RelationType);
	}
}
