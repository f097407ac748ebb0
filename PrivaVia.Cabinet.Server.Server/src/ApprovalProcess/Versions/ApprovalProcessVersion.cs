using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess;
using PrivaVia.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.ApprovalProcess.Versions;

namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess.Versions
{
    [Relation("ApprovalProcessVersion")]
    public class ApprovalProcessVersion
    {
        [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement=true)]
        public long Id { get; protected set; }

        public long ApprovalProcess_Id { get; protected set; }
        public long? Actor_Id { get; protected set; }

        public DateTime VersionCreatedDate { get; protected set; }
        public ApprovalVersionActionTypes? VersionCreatedActionType { get; protected set; }
        /// <summary>
        /// The actor is kept as a long Actor_Id, while the user and impersonator ids are stored as
        /// int.
        /// </summary>
        public int? VersionCreatedActorUserId { get; protected set; }
        public int? VersionCreatedActorImpersonatorStaffId { get; protected set; }
        public int? VersionCreatedAtStep { get; protected set; }
        public string VersionComment { get; protected set; }

        public int? ApprovalType { get; protected set; }
        public bool InReturn { get; protected set; }
        public string Comment { get; protected set; }
        public DateTime? Deadline { get; protected set; }
        public bool Urgent { get; protected set; }
        public bool CreateAnswerAutomatically { get; protected set; }
        public bool Approved { get; protected set; }
        public DateTime? FinishedDate { get; protected set; }
        public DateTime? CancelledDate { get; protected set; }
        public int DossierVersion { get; protected set; }
        /// <summary>
        /// The constructor never sets CurrentStepId, so it stays null until it is assigned from
        /// outside. The process's own current step id is kept in OriginalCurrentStepId instead.
        /// </summary>
        public long? CurrentStepId { get; set; }
        /// <summary>
        /// Steps, Responsible and Documents are not columns of this row. Document snapshots point
        /// back to it through their own ApprovalProcessVersion_Id.
        /// </summary>
        [Mapping(Field.Ignored)]
        public List<ApprovalStepVersion> Steps { get; set; }
        [Mapping(Field.Ignored)]
        public ApprovalResponsibleVersion Responsible { get; set; }

        [Mapping(Field.Ignored)]
        public List<ApprovalProcessDocumentVersion> Documents { get; set; }

        /// <summary>
        /// NoAccess is not stored and is only set from outside. It is copied into both DTOs.
        /// </summary>
        [Mapping(Field.Ignored)]
        public bool NoAccess { get; set; }

        /// <summary>
        /// This is set only by the snapshot constructor. It is not mapped, so a version that was
        /// loaded without that constructor has null here.
        /// </summary>
        [Mapping(Field.Ignored)]
        public long? OriginalCurrentStepId { get; protected set; }

        public ApprovalProcessVersion()
        {

        }

        public ApprovalProcessVersion(ApprovalProcess process,List<DossierSubNode> subnodes, long? responsibleNodePartyId, int dossierVersion, ApprovalVersionActionTypes? versionCreatedActionType, long? actorId, int? versionCreatedActorUserId, int? versionCreatedActorImpersonatorStaffId, int? versionCreatedAtStep, string versionComment)
        {
            ApprovalProcess_Id = process.Id;
            // DateTime.Now uses the local time of the application server.
            VersionCreatedDate = DateTime.Now;
            VersionCreatedActionType = versionCreatedActionType;
            Actor_Id = actorId;
            VersionCreatedActorUserId = versionCreatedActorUserId;
            VersionCreatedActorImpersonatorStaffId = versionCreatedActorImpersonatorStaffId;
            VersionCreatedAtStep = versionCreatedAtStep;
            VersionComment = versionComment;
            ApprovalType = process.ApprovalType;
            InReturn = process.InReturn;
            Comment = process.Comment;
            Deadline = process.Deadline;
            Urgent = process.Urgent;
            CreateAnswerAutomatically = process.CreateAnswerAutomatically;
            Approved = process.Approved;
            CancelledDate = process.CancelledDate;
            FinishedDate = process.FinishedDate;
            DossierVersion = dossierVersion;
            Steps = new List<ApprovalStepVersion>();
            foreach (var step in process.Steps)
            {
                // Each step snapshot also receives the action type that triggered this version.
                Steps.Add(new ApprovalStepVersion(step,versionCreatedActionType));
            }
            // The responsible party's node party id is passed in separately, not read from the
            // process.
            Responsible = new ApprovalResponsibleVersion(process.Responsible, responsibleNodePartyId);
            Documents = new List<ApprovalProcessDocumentVersion>();
            // A null subnodes list throws here. An empty list gives an empty Documents list.
            foreach (var subnode in subnodes)
            {
                Documents.Add(new ApprovalProcessDocumentVersion(subnode));
            }

            OriginalCurrentStepId = process.CurrentStepId;
        }

        /// <summary>
        /// The dossier node id is not stored on the version, so the caller must supply it.
        /// Responsible and Steps must be non-null, or this throws NullReferenceException.
        /// </summary>
        public ApprovalProcessVersionDTO ToDto(long dossierNodeId)
        {
            var versionDto = new ApprovalProcessVersionDTO
                                 {
                                     Id=Id,
                                     ApprovalProcessId = ApprovalProcess_Id,
                                     DossierNodeId = dossierNodeId,
                                     VersionCreatedDate = VersionCreatedDate,
                                     VersionCreatedActionType = VersionCreatedActionType,
                                     VersionCreatedAtStep = VersionCreatedAtStep,
                                     VersionCreatedActorId = Actor_Id,
                                     VersionCreatedActorUserId = VersionCreatedActorUserId,
                                     VersionComment = VersionComment,
                                     CurrentStepId = CurrentStepId,
                                     ApprovalType = ApprovalType.HasValue ? DynamicEnums.Impl.GetApprovalProcessType(ApprovalType.Value, true) : null,
                                     Approved = Approved,
                                     Description = Comment ?? VersionComment,
                                     Deadline = Deadline,
                                     FinishedDate = FinishedDate,
                                     CancelledDate = CancelledDate,
                                     Urgent = Urgent,
                                     CreateAnswerAutomatically = CreateAnswerAutomatically,
                                     DossierVersion = this.DossierVersion,
                                     NoAccess = NoAccess,
                                     Responsible = Responsible.ToDto()
                                 };
            versionDto.Steps.AddRange(Steps.Select(s => s.ToDto()));
            
            return versionDto;
        }

        /// <summary>
        /// Documents must be non-null. It is set by the snapshot constructor but not by the
        /// parameterless one.
        /// </summary>
        public ApprovalProcessVersionDocumentsDTO ToDocDTO()
        {
            var docs =  new ApprovalProcessVersionDocumentsDTO
            {
                Id = Id,
                DossierVersion = this.DossierVersion,
                NoAccess = this.NoAccess
            };
            docs.Documents.AddRange(this.Documents.Select(d => d.ToDto()));
            return docs;
        }
    }
}
