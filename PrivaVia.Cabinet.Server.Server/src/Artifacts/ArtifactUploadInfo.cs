/*
 * Records one upload action on an artifact: upload time, acting user's doc id, comment, MD5,
 * action, version, an optional report dossier node, and four nullable feature flags. The
 * constructor sets the core values. SetServiceBuilderInfo and UpdateReportDossierId fill in the
 * rest afterwards, and PopulateDTO copies part of the record, including the user name derived from
 * the doc table, into an ArtifactUploadDTO. The private setters mean this class itself changes
 * values only through these methods.
 */
using System;
using PrivaVia.Product.F2.Common.Artifacts;
using PrivaVia.Database.Generic;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.Artifacts
{
    [Relation("ArtifactUploadInformation")]
    public class ArtifactUploadInfo
    {
        [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; private set; }
        public DateTime UploadTime { get; private set; }
        public int ActingUserDocId { get; private set; }
        public string Comment { get; private set; }
        public long? ReportDossierNodeId { get; private set; }
        public long Artifact_Id { get; private set; }
        public string Md5 { get; private set; }
        public ArtifactAction Action { get; private set; }
        public int Version { get; private set; }

        /// <summary>
        /// These flags stay null until SetServiceBuilderInfo is called, so null means "not set"
        /// rather than false.
        /// </summary>
        public bool? TG_HasDTS { get; private set; }
        public bool? TG_HasManagementCabinet { get; private set; }
        public bool? TG_HasSelfService { get; private set; }
        public bool? TG_HasTaskFields { get; private set; }




        /// <summary>
        /// Not stored: taken from the title of the doc row for ActingUserDocId.
        /// </summary>
        [Mapping(Field.Derived, Sql = "select docTitle from doc where doc.Id = ActingUserDocId")]
        public string UserName { get; set; }

        public void UpdateReportDossierId(long id)
        {
            ReportDossierNodeId = id;
        }

        public ArtifactUploadInfo()
        {

        }

        /// <summary>
        /// Id stays 0 and ReportDossierNodeId stays null until the row is created or the dossier id
        /// is set.
        /// </summary>
        public ArtifactUploadInfo(DateTime uploadTime, int actingUserDocId, string comment, long artifact_Id, string md5, ArtifactAction action, int version)
        {
            UploadTime = uploadTime;
            ActingUserDocId = actingUserDocId;
            Comment = comment;
            Artifact_Id = artifact_Id;
            Md5 = md5;
            Action = action;
            Version = version;
        }

        public void SetServiceBuilderInfo(bool? hasDTS, bool? hasManagementCabinet, bool? hasSelfService, bool? hasTaskFields)
        {
            TG_HasDTS = hasDTS;
            TG_HasManagementCabinet = hasManagementCabinet;
            TG_HasSelfService = hasSelfService;
            TG_HasTaskFields = hasTaskFields;
        }

        public ArtifactUploadDTO PopulateDTO()
        {
            // The DTO leaves out Md5, Artifact_Id, ActingUserDocId and the four feature flags.
            return new ArtifactUploadDTO()
            {
                Id = Id,
                ArtifactVersion = Version,
                UploadComment = Comment,
                UploaderUserName = UserName,
                UploadTime = UploadTime,
                Action = Action,
                ReportDossierNodeId = ReportDossierNodeId
            };
        }
    }
}
