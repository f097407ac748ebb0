using PrivaVia.Product.F2.Common.CPR;
using PrivaVia.Database;
using PrivaVia.Utility;
using PrivaVia;

namespace PrivaVia.Cabinet.Server.Server.CPR
{
	/// <summary>
	/// interface class for F2OrganizationCPRService
	/// </summary>
	public interface IF2OrganizationCPRService
	{
		/// <summary>
		/// Gets data from CPR
		/// </summary>
		/// <param name="args">GetDataFromCPRArgs</param>
		/// <returns>GetDataFromCPRDTO</returns>
		GetDataFromCPRDTO GetDataFromCPR(GetDataFromCPRArgs args);
	}
}
