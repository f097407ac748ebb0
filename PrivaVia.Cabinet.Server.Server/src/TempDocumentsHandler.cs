using System;
using PrivaVia.Database;

namespace PrivaVia.Cabinet.Server.Server
{
    /// <summary>
    /// Temporary documents (generated PDFs and the like) kept in the TempDocuments table, where the
    /// client fetches them by the Guid that CreateTempDocument gives.
    /// </summary>
    public static class TempDocumentsHandler
    {
        /// <summary> Stores the content as a new temporary document and gives its id. </summary>
        public static Guid CreateTempDocument(byte[] content)
        {
            var id = Guid.NewGuid();
            var db = new DBHandler();
            var cmd = db.BuildCommand("insert into TempDocuments (Id, Contents, Created) values (@Id, @Contents, getdate())");
            cmd.Parameters.AddWithValue("@Id", id);
            cmd.Parameters.AddWithValue("@Contents", content);
            db.ExecuteNonQuery(cmd);
            return id;
        }
    }
}
