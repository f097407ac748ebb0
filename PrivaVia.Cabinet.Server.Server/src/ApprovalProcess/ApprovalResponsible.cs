/*
 * An approval actor stored in the ApprovalResponsible table, joined to its base ApprovalActor row
 * through ApprovalActor_Id and tied to one approval process. Its name, initials and doc id are not
 * stored; they are derived by SQL from the active node party of type 2 on the process's dossier
 * node. The methods stamp decision text and times, move the actor into approval, build the DTO,
 * and check whether a responsible party exists on the process's dossier node, or exists but is
 * inactive.
 */
using System;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.F2Subscriptions.ApprovalProcess;
using CuttingEdge.Conditions;
using PrivaVia.Utility;


namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess
{
    
    [Relation("ApprovalResponsible", BaseTypeRelationColumn = "ApprovalActor_Id")]
    public class ApprovalResponsible : ApprovalActor
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        
        /// <summary>
        /// Set only through the constructor or by the mapper, since the setter is protected.
        /// </summary>
        public long ApprovalProcess_Id { get; protected set; }
        
        public SubscribedToApprovalProcessActions SubscribedToActions { get; set; }

        [Mapping(Field.Derived, Sql = "Select Name from NodeParty where PartyType=2 and Active=1 and nodeId=(select dossiernodeid from ApprovalProcess where ApprovalProcess.Id=ApprovalResponsible.ApprovalProcess_Id)")]
        public string ApprovalResponsibleName { get; set; }
        
        [Mapping(Field.Derived, Sql = "Select initials from UserDetails where userId=(select docId from NodeParty where PartyType=2 and Active=1 and nodeId=(select dossiernodeid from ApprovalProcess where ApprovalProcess.Id=ApprovalResponsible.ApprovalProcess_Id))")]
        public string ApprovalResponsibleInitials { get; set; }
        
        [Mapping(Field.Derived, Sql = "Select docId from NodeParty where PartyType=2 and Active=1 and nodeId=(select dossiernodeid from ApprovalProcess where ApprovalProcess.Id=ApprovalResponsible.ApprovalProcess_Id)")]
        public int? ApprovalResponsibleDocId { get; set; }
        
        /// <summary>
        /// Not mapped to a column; exposes the derived doc id as the approver doc id of the base
        /// actor.
        /// </summary>
        [Mapping(Field.Ignored)]
        public override int? IApproverDocId => this.ApprovalResponsibleDocId;

        public ApprovalResponsible()
        {
        }

        /// <summary>
        /// The subscription defaults to the cached app setting value; the parameterless constructor
        /// leaves it unset for the mapper.
        /// </summary>
        public ApprovalResponsible(long approvalProcess_Id)
        {
            ApprovalProcess_Id = approvalProcess_Id;
            SubscribedToActions = ApprovalProcessAppSettings.DefaultResponsibleSubscribedToAction.CachedValue;
        }
        
        /// <summary>
        /// Null args fail the Condition check with an exception. LastUpdated uses the local server
        /// clock.
        /// </summary>
        public void UpdateApprovalDecision(SaveApprovalDecisionArgs args)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();
            Comment = args.Comment;
            Instruction = args.Instruction;
            LowerFwdReturnProgress = args.LowerFwdReturnProgress;
            LastUpdated = DateTime.Now;
        }

        public void SaveCommentAndInstruction(StartApprovalProcessArgs args)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();
            Comment = args.Comment;
            Instruction = args.Instruction;
            LastUpdated = DateTime.Now;
        }

        /// <summary>
        /// Comment, instruction and LastUpdated are saved before the status becomes ToBeApproved.
        /// </summary>
        public void StartApproval(StartApprovalProcessArgs args)
        {
            this.SaveCommentAndInstruction(args);
            ApprovalStatus = ApprovalStatus.ToBeApproved;
        }

        #region To Dto

        public ApprovalResponsibleDTO ToDto(EsdhParty responsibleNodeParty, bool isAtActiveStep, bool writeAccessToDossier)
        {
            var dto = new ApprovalResponsibleDTO();
            dto.Id = Id;
            dto.SubscribedToActions = SubscribedToActions;
            dto.Actor = responsibleNodeParty;
            dto.ActorName = ApprovalResponsibleName;
            dto.Initials = ApprovalProcessHelper.FormatInitials(ApprovalResponsibleInitials, ApprovalResponsibleName);
            dto.ApprovalStatus = ApprovalStatus;
            dto.ReturnersId = ReturnersId;
            dto.ReturnersReturnProgress = ReturnersReturnProgress;
            dto.Instruction = Instruction;
            dto.Comment = Comment;

            // While this step is active and the caller lacks write access to the dossier, the real
            // instruction and comment are hidden behind a localized placeholder.
            if (isAtActiveStep && !writeAccessToDossier)
            {
                dto.Instruction =  _(" * Currently Approving * ");
                dto.Comment = _(" * Currently Approving * ");
            }
            
            dto.InboxDate = InboxDate;
            dto.LowerFwdReturnProgress = LowerFwdReturnProgress;
            dto.LastUpdated = LastUpdated;
            return dto;
        }

        #endregion
        
        /// <summary>
        /// Loads the process again on every call. A missing process yields false instead of an
        /// exception.
        /// </summary>
        public override bool HasApprover()
        {
            var currentUserService = ObjectContainer.Instance.Resolve<ICurrentUserService>();
            var processHandler = new ApprovalProcessHandler();
            var process = processHandler.Get(this.ApprovalProcess_Id, false);
            if (process == null)
            {
                return false;
            }

            var responsibleNodeParty = EsdhPartyHandler.GetResponsible(process.DossierNodeId, currentUserService.Context.CurrentUserInfo);
            return responsibleNodeParty != null;
        }

        public override bool HasInactiveApprover()
        {            
            var currentUserService = ObjectContainer.Instance.Resolve<ICurrentUserService>();
            var processHandler = new ApprovalProcessHandler();
            var process = processHandler.Get(this.ApprovalProcess_Id, false);
            if (process == null)
            {
                return false;
            }

            var responsibleNodeParty = EsdhPartyHandler.GetResponsible(process.DossierNodeId, currentUserService.Context.CurrentUserInfo);
            // True only when a responsible party exists and is not active; a missing party gives
            // false, the same as an active one.
            return responsibleNodeParty != null && !responsibleNodeParty.PartyActive;
        }
        
    }
}
