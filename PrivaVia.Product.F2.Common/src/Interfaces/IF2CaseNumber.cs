/*
 * Lets a type expose its F2 case number as a read-only string.
 */
namespace PrivaVia.Product.F2.Common.Interfaces
{
	public interface IF2CaseNumber
	{
		string F2CaseNumber { get; }
	}
}
