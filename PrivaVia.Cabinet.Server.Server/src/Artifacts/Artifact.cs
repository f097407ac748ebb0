/*
 * Stores an artifact's name and type as a row of the Artifact relation and turns it, together with
 * its latest upload record, into a transfer object for callers. The row itself holds only
 * identity, while comment, version, uploader, upload time, report dossier and active state all
 * come from the upload info passed to PopulateDTO.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.Artifacts;
using System;

namespace PrivaVia.Cabinet.Server.Server.Artifacts
{
    [Relation("Artifact")]
    public class Artifact
    {
        /// <summary>
        /// Id has a private setter and is marked auto-increment, so a new artifact keeps 0 until
        /// the database assigns it.
        /// </summary>
        [Mapping(ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; private set; }
        public string Type { get; private set; }
        public string ArtifactName { get; private set; }

        public Artifact()
        {
        }

        public Artifact(string type, string artifactName)
        {
            Type = type;
            ArtifactName = artifactName;
        }

        /// <summary>
        /// Returns null when there is no upload info. An artifact counts as active unless its last
        /// upload action was Inactivate.
        /// </summary>
        public ArtifactDTO PopulateDTO(ArtifactUploadInfo artifactUploadInfo, string typeName)
        {
            if (artifactUploadInfo == null) return null;

            // The DTO's Type comes from the typeName argument, not the stored Type.
            return new ArtifactDTO()
            {
                Id = this.Id,
                Title = this.ArtifactName,
                Type = typeName,
                Comment = artifactUploadInfo.Comment,
                IsActive = (ArtifactAction?)artifactUploadInfo.Action != ArtifactAction.Deactivation,
                LastUploadedByUserName = artifactUploadInfo.UserName,
                UploadTime = artifactUploadInfo.UploadTime,
                Version = artifactUploadInfo.Version,
                ArtifactReportDossier = artifactUploadInfo.ReportDossierNodeId
            };
        }
    }
}
