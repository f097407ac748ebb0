/*
 * One artifact as listed in GetArtifactsOverviewResult: title, type, comment, active flag,
 * uploader name, upload time, version and an optional report dossier id.
 */
using System;

namespace PrivaVia.Product.F2.Common.Artifacts
{
    public class ArtifactDTO
    {
        public long Id { get; set; }
        public string Title { get; set; }
        public string Type { get; set; }
        public string Comment { get; set; }
        public bool IsActive { get; set; }
        public string LastUploadedByUserName { get; set; }
        public DateTime UploadTime { get; set; }
        public int Version { get; set; }
        public long? ArtifactReportDossier { get; set; }
    }
}
