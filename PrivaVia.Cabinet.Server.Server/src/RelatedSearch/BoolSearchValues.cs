/*
 * Three-state search value with implicit values: Yes 0, No 1, Undefined 2.
 */
namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{
    public enum BoolSearchValues
    {
        Yes,
        No,
        Undefined
    }
}
