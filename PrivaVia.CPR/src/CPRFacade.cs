using System;

namespace PrivaVia.CPR
{
	/// <summary>
	/// Holds the settings of the CPR register service once started; a start without a login or
	/// query address, or without a user, is refused.
	/// </summary>
	public class CPRFacade : ICPRFacade
	{
		private InitializeCPRFacadeArgs settings;

		public void Initialize(InitializeCPRFacadeArgs args)
		{
			if (args == null) throw new ArgumentNullException(nameof(args));
			if (string.IsNullOrWhiteSpace(args.LoginUri) || string.IsNullOrWhiteSpace(args.QueryUri) || string.IsNullOrWhiteSpace(args.UserId))
				throw new CPRException(CPRException.Error.Connection, "The CPR service needs a login address, a query address and a user");
			settings = args;
		}
	}
}
