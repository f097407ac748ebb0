/*
 * Enumerates data source kinds: none, an SQL table or an SQL view.
 */
namespace CPort.Domain.Enums
{
    public enum DataSourceType
    {
        None,
        SqlTable,
        SqlView
    }
}
