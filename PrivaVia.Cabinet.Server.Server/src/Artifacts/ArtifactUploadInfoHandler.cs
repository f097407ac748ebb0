/*
 * Reads and writes ArtifactUploadInfo rows through a generic handler. Besides create, update and
 * get by id, it queries by artifact id for the highest version number, the most recently inserted
 * entry, and all entries for a set of artifacts, newest first.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database.Generic;
using PrivaVia.Log;

namespace PrivaVia.Cabinet.Server.Server.Artifacts
{
    public class ArtifactUploadInfoHandler
    {
        protected GenericHandler<ArtifactUploadInfo> Handler { get; set; }
        protected ArtifactFileHandler FileHandler { get; set; }
        public ArtifactUploadInfoHandler()
        {
            Handler = new GenericHandler<ArtifactUploadInfo>(null);
            FileHandler = new ArtifactFileHandler();
        }

        public long Create(ArtifactUploadInfo artifactUploadInfo)
        {
            // The value Create returns is ignored; the id comes back from the instance, so this
            // depends on Create writing the generated key into it.
            Handler.Create(artifactUploadInfo);
            Logger.Debug($"ArtifactInformation with id {artifactUploadInfo.Id} saved to ArtifactUploadInformation");
            return artifactUploadInfo.Id;
        }

        public void Update(ArtifactUploadInfo artifactInfo)
        {
            Logger.Info($"Updating ArtifactInformation with id: {artifactInfo.Id}");
            Handler.Update(artifactInfo);
        }

        public ArtifactUploadInfo Get(long id)
        {
            Logger.Info($"Getting ArtifactUploadInformation with id: {id}");
            ArtifactUploadInfo results = Handler.Get(id);

            return results;
        }

        public int GetHighestVersionNumber(long artifactId)
        {
            Dictionary<string, object> param = new Dictionary<string, object> { { "@artifactId", artifactId } };
            // Sorts by Version descending and takes one row. An artifact with no uploads gives 0.
            ArtifactUploadInfo latestVersion = Handler.Read("Artifact_Id=@artifactId", param, 1, "Version desc").FirstOrDefault();

            return latestVersion?.Version ?? 0;
        }

        public ArtifactUploadInfo GetLatest(long artifactId)
        {
            Dictionary<string, object> param = new Dictionary<string, object> { { "@artifactId", artifactId } };
            // Sorts by Id instead of Version, so it returns the most recently inserted row even
            // when a higher version was inserted earlier. It returns null when there are no rows.
            ArtifactUploadInfo latestEntry = Handler.Read("Artifact_Id=@artifactId", param, 1, "Id desc").FirstOrDefault();
            return latestEntry;
        }

        public List<ArtifactUploadInfo> GetSortedInfoForArtifacts(List<long> ArtifactIds)
        {
            // Returns entries for all the given artifacts in one list, newest Id first, without
            // grouping by artifact.
            var result = Handler.ReadFromIds(ArtifactIds, "Artifact_Id", 0, "Id desc");
            return result;
        }

        private static readonly ILog Logger = LogManager.GetLogger(typeof(ArtifactUploadInfoHandler));
    }
}
