namespace PrivaVia.F2.Artifacts.RebusMessages
{
    /// <summary>
    /// Message used for communication of a downoad artifact operation
    /// </summary>
    public class DownloadArtifactMessage : ArtifactSharedMessageInfo
    {        
        /// <summary>
        /// ID of the file that need to be downloaded
        /// </summary>
        public long FileId { get; set; }
        
        /// <summary>
        /// Artifact id of the file that need to be downloaded
        /// </summary>
        public long ArtifactId { get; set; }
    }
}
