/*
 * Whether the default return-to is a party or a unit.
 */
namespace PrivaVia.Product.F2.Common.Requisitions {
    public enum DefaultReturnToType {
        Party,
        Unit
    }
}
