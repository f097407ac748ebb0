/*
 * Lets a DBHandler start a fluent DBCommand via db.Command(sql).
 */
namespace PrivaVia.Database
{
    public static class DBCommandExtensions
    {
        public static DBCommand Command(this DBHandler db, string sql) => new DBCommand(db, sql);
    }
}
