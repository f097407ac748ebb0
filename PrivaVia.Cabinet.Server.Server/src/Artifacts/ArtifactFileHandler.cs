/*
 * Stores uploaded file contents through a generic database handler, deduplicated by MD5 hash
 * together with file extension. Create hashes the bytes and returns an existing row with the same
 * hash and extension when there is one. Otherwise it inserts a new row and reads it back by the Id
 * the insert returns. Both hash lookups read at most one row.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Log;
using PrivaVia.Utility;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.Artifacts
{
    public class ArtifactFileHandler
    {
        private static ILog Logger = LogManager.GetLogger(typeof(ArtifactFileHandler));
        protected GenericHandler<ArtifactFile> Handler { get; set; }
        public ArtifactFileHandler()
        {
            Handler = new GenericHandler<ArtifactFile>();
        }

        public ArtifactFile Create(string fileExtension, byte[] content)
        {
            var md5 = MD5.CalculateByteArrayHash(content);
            // The lookup matches hash and extension together. Identical bytes uploaded with a
            // different extension get their own row.
            var existingFile = GetFromMd5(md5, fileExtension);
            if (existingFile != null)
            {
                return existingFile;
            }
            var artifactUploadFile = new ArtifactFile(md5, fileExtension, content);

            var newId = (long)Handler.Create(artifactUploadFile);
            Logger.Debug($"File with id {newId} saved to ArtifactUploadFile");
            // The row is reloaded because the object built above has no Id. The caller receives
            // the stored copy with its Id set.
            return Handler.Get<long>(newId);
        }

        public void Update(ArtifactFile artifactUploadFile)
        {
            Logger.Debug($"Updating file with id: {artifactUploadFile.Id}");
            Handler.Update(artifactUploadFile);
        }

        public ArtifactFile Get(long id)
        {
            return Handler.Get<long>(id);
        }

        public ArtifactFile GetFromMd5(string md5, string fileExtension)
        {
            var para = new Dictionary<string, object>();
            para["@md5"] = md5;
            para["@fileExtension"] = fileExtension;
            return Handler.Read("Md5=@md5 AND FileExtension=@fileExtension", para, 1).FirstOrDefault();
        }

        public ArtifactFile GetFromMd5(string md5)
        {
            var para = new Dictionary<string, object>();
            para["@md5"] = md5;
            // Hash-only lookup: when the same bytes are stored under several extensions, whichever
            // row the read yields first is returned.
            return Handler.Read(whereClause: "Md5=@md5", parameters: para, maxResults: 1).FirstOrDefault();
        }
    }
}
