using PrivaVia.F2.Messages;

namespace PrivaVia.F2.Artifacts.RebusMessages
{
    /// <summary>
    /// Message into the rebus fabric for a change of the artifact state
    /// </summary>
    public class ArtifactStateChangeMessage : ArtifactSharedMessageInfo
    {
        /// <summary>
        /// ArtifactId  which state has been modified. See Artifact.ArtifactId
        /// </summary>
        public long ArtifactId { get; set; }

        /// <summary>
        /// ID of the artifact upload informatin that contains the artifact name and the uploader data. See ArtifactUploadInfo.ArtifactUploadInfoId
        /// </summary>
        public long ArtifactUploadInfoId { get; set; }
        
        /// <summary>
        /// ID of the file that was uploaded with the artifact. See File.FileId
        /// </summary>
        public long FileId { get; set; }
    }
}
