/*
 * Holds the database column name "IsPrivateForMe" as a read-only property.
 */
namespace PrivaVia.Cabinet.Server
{
    public static class DBColumns
    {
        public static string IsPrivateForMe { get => "IsPrivateForMe"; }
    }
}
