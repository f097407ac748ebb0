/*
 * Factory that creates a new NoCache for each requested name.
 */
namespace PrivaVia.Caching
{
	public class NoCacheFactory : ICacheFactory
	{
		public ICache GetCache(string name)
		{
			return new NoCache(name);
		}
	}
}
