/*
 * Builds the distributed-requisitions service index and exposes its three link URLs through one
 * shared static instance. The index passes the service name "distributed-requisitions" to
 * ServiceIndexBase and creates one ServiceIndexReference per link relation. Each public Url
 * property reads through its reference. The static wrapper holds a single instance, so Initialize
 * must run before any static property or LazyInitialize is used; until then Instance is null and
 * those members throw NullReferenceException.
 */
using System;
using Macaroons;
using Ramone;
using Ramone.OAuth2;
using PrivaVia.F2.Rest.Interface.Cases;

namespace PrivaVia.F2.Rest.Interface
{
	/// <summary>
	/// Provides easy access to the service index
	/// </summary>
	public class DistributedRequisitionsServiceIndexBase : ServiceIndexBase
	{
		private ServiceIndexReference DistributedRequisitionsFeatureSetReference { get; set; }

		public string DistributedRequisitionsFeatureSetUrlTemplate
		{
			get { return DistributedRequisitionsFeatureSetReference.Url; }
		}

		private ServiceIndexReference CreateDistributedRequisitionReference { get; set; }

		public string CreateDistributedRequisitionUrl
		{
			get { return CreateDistributedRequisitionReference.Url; }
		}

		private ServiceIndexReference DistributedRequisitionLookupByIdReference { get; set; }

		public string DistributedRequisitionLookupByIdUrlTemplate
		{
			get { return DistributedRequisitionLookupByIdReference.Url; }
		}

        /// <summary>
		/// Constructor
		/// </summary>
		/// <param name="serviceBaseUrl">Base URL for the service</param>
		public DistributedRequisitionsServiceIndexBase(Uri serviceBaseUrl) : base(serviceBaseUrl, "distributed-requisitions")
		{
			// All three references are created here, bound to this index, so the Url getters never
			// see a null reference once construction finishes.
			DistributedRequisitionsFeatureSetReference = new ServiceIndexReference(this, "http://privavia.com/casefile/rel/distributed-requisitions-featureset");
			CreateDistributedRequisitionReference = new ServiceIndexReference(this, "http://privavia.com/casefile/rel/create-distributed-requisition");
			DistributedRequisitionLookupByIdReference = new ServiceIndexReference(this, "http://privavia.com/casefile/rel/distributed-requisition-by-id");
		}
	}

	public static class DistributedRequisitionsServiceIndex
	{
		private static DistributedRequisitionsServiceIndexBase Instance { get; set; }

		public static string DistributedRequisitionsFeatureSetUrlTemplate
		{
			get
			{
				return Instance.DistributedRequisitionsFeatureSetUrlTemplate;
			}
		}

		public static string CreateDistributedRequisitionUrl
		{
			get { return Instance.CreateDistributedRequisitionUrl; }
		}

		public static string DistributedRequisitionLookupByIdUrlTemplate
		{
			get { return Instance.DistributedRequisitionLookupByIdUrlTemplate; }
		}

		/// <summary>
		/// Intialize the service index
		/// </summary>
		public static void Initialize(Uri serviceBaseUrl)
		{
			// This sets a process-wide RamoneConfiguration value, so it changes array
			// serialization for every Ramone request, not only this service.
			RamoneConfiguration.SerializerSettings.ArrayFormat = "{0}:{1}";
			// A second call replaces the shared instance, and nothing synchronizes this with
			// readers of the static properties.
			Instance = new DistributedRequisitionsServiceIndexBase(serviceBaseUrl);
		}

		internal static void LazyInitialize()
		{
			// Forwards to the shared instance. It is internal, so only this assembly can trigger
			// it.
			Instance.LazyInitialize();
		}
	}
}
