/*
 * Download arguments: a FromArtifactId flag plus an artifact id and an upload-info id, both
 * optional.
 */
namespace PrivaVia.Product.F2.Common.Artifacts
{
    public class DownloadArtifactArgs
    {
        public bool FromArtifactId { get; set; }
        public long? ArtifactId { get; set; }
        public long? ArtifactUploadInfoId { get; set; }
    }
}
