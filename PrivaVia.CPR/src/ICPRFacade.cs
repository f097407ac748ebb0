namespace PrivaVia.CPR
{
	/// <summary>
	/// The server's access to the CPR register service, started with the login and query
	/// addresses and the credentials of InitializeCPRFacadeArgs.
	/// </summary>
	public interface ICPRFacade
	{
		void Initialize(InitializeCPRFacadeArgs args);
	}
}
