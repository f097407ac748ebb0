/*
 * Two field conditions, with implicit values 0 and 1 in declaration order.
 */
namespace PrivaVia.Cabinet.Server.Server.FieldMap
{
    public enum FieldCondtionsEnum
    {
        CPRWebServiceLatest,
        CPRAbonnementLatest
    }
}
