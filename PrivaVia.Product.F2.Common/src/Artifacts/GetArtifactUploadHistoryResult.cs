/*
 * An artifact's uploads as ArtifactUploadDTO entries, with its active version number and whether
 * it is active.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Artifacts
{
    public class GetArtifactUploadHistoryResult
    {
        public List<ArtifactUploadDTO> ArtifactUploads { get; set; }
        public int ActiveVersion { get; set; }
        public bool ArtifactIsActive { get; set; }
    }
}
