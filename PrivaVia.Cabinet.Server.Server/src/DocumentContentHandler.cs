using System.Collections.Generic;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;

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
            return new GenericHandler<DocumentContent>().ExistsWhere("Md5 = @md5 AND FileExtension = @fileExtension",
                new Dictionary<string, object> { { "@md5", md5 }, { "@fileExtension", fileExtension } }) > 0;
        }
    }
}
