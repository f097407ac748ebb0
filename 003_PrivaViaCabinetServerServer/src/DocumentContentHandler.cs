using System.Data;
using PrivaVia.Database;

namespace PrivaVia.Cabinet.Server.Server
{
    /// <summary>
    /// Looks up the stored document content, which is shared by every document version with the
    /// same MD5 and file extension.
    /// </summary>
    public class DocumentContentHandler
    {
        public bool ContentExistsInDocumentContent(string md5, string fileExtension)
        {
            var db = new DBHandler();
            var command = db.BuildCommand(@"SELECT COUNT(*) FROM DocumentContent dc
JOIN Documents d ON d.DocumentId = dc.DocumentId
WHERE d.Md5 = @md5 AND d.FileExtension = @fileExtension");
            command.Parameters.Add("@md5", SqlDbType.NVarChar, 50).Value = md5;
            command.Parameters.Add("@fileExtension", SqlDbType.NVarChar, 50).Value = fileExtension;
            return System.Convert.ToInt32(db.ExecuteScalar(command)) > 0;
        }
    }
}
