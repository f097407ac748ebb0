/*
 * Minimal base contract: a nullable long Id shared by requisition view models.
 */
namespace PrivaVia.Product.F2.Common.Requisitions
{
	public interface IRequisitionViewModelBase
	{
        long? Id { get; }
	}
}
