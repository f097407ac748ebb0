/*
 * Database row for an uploaded file in the ArtifactUploadFile relation. It holds the bytes, the
 * file extension and the MD5 hash, and the store assigns the auto-increment Id.
 */
using AngleSharp.Common;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.Artifacts;

namespace PrivaVia.Cabinet.Server.Server.Artifacts
{
    [Relation("ArtifactUploadFile")]
    public class ArtifactFile
    {
        [Mapping(ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; private set; }
        public byte[] Content { get; private set; }
        public string FileExtension { get; private set; }
        public string Md5 { get; private set; }


        public ArtifactFile()
        {
        }

        /// <summary>
        /// Id is left unset here. ArtifactFileHandler.Create gets a populated Id by reloading the
        /// row after insert.
        /// </summary>
        public ArtifactFile(string md5, string fileExtension, byte[] content)
        {
            Md5 = md5;
            FileExtension = fileExtension;
            Content = content;
        }
    }
}
