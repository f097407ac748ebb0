/*
 * Groups service URIs, user credentials and a maximum attempt count into one object of plain
 * settable properties.
 */
namespace PrivaVia.CPR
{
	public class InitializeCPRFacadeArgs
	{
		public string LoginUri
		{
			get;
			set;
		}

		public string QueryUri
		{
			get;
			set;
		}

		public string NsUri
		{
			get;
			set;
		}

		public string UserId
		{
			get;
			set;
		}

		public string Password
		{
			get;
			set;
		}

		public int MaxAttempts
		{
			get;
			set;
		}
	}
}
