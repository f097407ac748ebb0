using System.Linq;
using Tavis.UriTemplates;

namespace PrivaVia.NgDP.Sending
{
	public class ContactGetter : GetterBase<ContactSearchResult>
	{
		/// <summary>
		/// A length of exactly 10 is read as a CPR number, and any other length as a CVR number.
		/// </summary>
		private bool IsCPR => CXR.Length == 10;

		protected override UriTemplate ResourceUrl
		{
			get
			{
				UriTemplate template = new UriTemplate("apis/v1/contacts/{?cprNumber,cvrNumber}");
				// Only one of the two template parameters is set, so the query carries either
				// cprNumber or cvrNumber, never both.
				template.SetParameter(IsCPR ? "cprNumber" : "cvrNumber", CXR);
				return template;
			}
		}

		public string CXR { get; }

		public ContactGetter(string cxrWithoutHyphen, ISendConfiguration config) : base(config)
		{
			CXR = cxrWithoutHyphen;
		}

		/// <summary>
		/// Sends a request to NgDP to retrieve the first available recipient from the cpr or cvr given.
		/// </summary>
		/// <returns>null or a single <see cref="Contact"/>.</returns>
		public Contact GetContact()
		{
			// Returns null when there is no result, no contact list, or an empty list.
			var contactSearchResult = Get();
			return contactSearchResult?.Contacts?.FirstOrDefault();
		}
	}
}
