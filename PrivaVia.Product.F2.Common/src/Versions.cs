/*
 * Holds the code version both sides require; raising CodeVersion raises both requirements.
 */
namespace PrivaVia.Product.F2.Common
{
	public class Versions
	{
		public const int CodeVersion = 5;

		public const int ServerRequiresClientVersion = CodeVersion;
		public const int ClientRequiresServerVersion = CodeVersion;
	}
}
