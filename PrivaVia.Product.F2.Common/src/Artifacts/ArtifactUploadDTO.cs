/*
 * One upload entry in GetArtifactUploadHistoryResult: version, comment, uploader, time, the
 * ArtifactAction taken and an optional report dossier node id.
 */
using System;

namespace PrivaVia.Product.F2.Common.Artifacts
{
    public class ArtifactUploadDTO
    {
        public long Id { get; set; }
        public int ArtifactVersion { get; set; }
        public string UploadComment { get; set; }
        public string UploaderUserName { get; set; }
        public DateTime UploadTime { get; set; }
        public ArtifactAction Action { get; set; }
        public long? ReportDossierNodeId { get; set; }
    }
}
