using PrivaVia.F2.Messages;

namespace PrivaVia.F2.Artifacts.RebusMessages
{
    /// <summary>
    /// Message used for communication of the upload artifact operation
    /// </summary>
    public class UploadArtifactMessage : ArtifactSharedMessageInfo
    {
        /// <summary>
        /// ID of the file that need to be uploaded
        /// </summary>
        public byte[] FileGuid { get; set; }
    }
}
