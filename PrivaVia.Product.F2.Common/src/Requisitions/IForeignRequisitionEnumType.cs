/*
 * Item of a foreign system's type list: a nullable item id and a title.
 */
namespace PrivaVia.Product.F2.Common.Requisitions {
    public interface IForeignRequisitionEnumType {
        int? ForeignSystemEnumTypeItemId { get; }
        string Title { get; }
    }
}
