using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.DelayedActions;
using PrivaVia.Cabinet.Server.Server.Impersonation;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling.ApprovalProcess;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Impersonation;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess
{
    /// <summary>
    /// The approval engine's entry point for the other areas of the server.
    /// </summary>
    public partial class ApprovalProcessService
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        private ICurrentUserInformation CurrentUserInformation => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;

        /// <summary>
        /// False when the dossier has no approval process.
        /// </summary>
        public bool HasApprovalProcessBeenStarted(long dossierNodeId)
        {
            return new ApprovalProcessHandler().GetApprovalProcessByNodeId(dossierNodeId)?.Started ?? false;
        }

        /// <summary>
        /// An immutable process (one started by the administrator control) may not have its
        /// dossier's documents changed; a dossier without a process passes.
        /// </summary>
        public void AssertApprovalProcessIsNotImmutableThrows(long dossierNodeId)
        {
            var process = new ApprovalProcessHandler().GetApprovalProcessByNodeId(dossierNodeId);
            if (process != null && process.IsImmutable)
                throw new ApprovalProcessIsImmutableException(_("The approval process cannot be changed"));
        }

        /// <summary>
        /// The process with its responsible, its steps and their approvers and info recipients
        /// loaded.
        /// </summary>
        public Cabinet.Server.Server.ApprovalProcess.ApprovalProcess GetApprovalProcessRecursive(long approvalProcessId)
        {
            var process = new ApprovalProcessHandler().Get(approvalProcessId);
            process.Responsible ??= new ApprovalResponsibleHandler().GetFromProcessId(process.Id);
            foreach (var step in process.ApprovalSteps.Cast<ApprovalStep>())
            {
                step.Approvers ??= new ApproverHandler().GetApprovers(step.Id);
                step.InfoRecipients ??= new ApprovalInfoRecipientHandler().GetRecipients(step.Id);
            }
            return process;
        }

        public Hashtable GetApprovalProcessMergeData(Cabinet.Server.Server.ApprovalProcess.ApprovalProcess process)
        {
            return new ApprovalProcessMergeDataExtractor().ExtractMergeData(process);
        }

        /// <summary>
        /// True when the current user, or a user he handles approvals for, is an approver of the
        /// current step; approvers gets the current step's approvers (empty when no step is
        /// current).
        /// </summary>
        public bool AmIAtCurrentStep(Cabinet.Server.Server.ApprovalProcess.ApprovalProcess process, out List<Approver> approvers)
        {
            process.Steps ??= new ApprovalStepHandler().GetSteps(process.Id);
            var step = process.GetCurrentStep();
            approvers = step == null ? new List<Approver>() : step.StepApprovers.Cast<Approver>().ToList();
            if (approvers.Count == 0)
                return false;

            var ctx = CurrentUserInformation;
            var userIds = new HashSet<int> { ctx.CurrentUserId };
            foreach (var impersonation in new ImpersonationHandler().GetImpersonationsForUser(ctx.CurrentUserInfo.StaffId, ImpersonationScope.Approvals))
                userIds.Add(impersonation.OnBehalfOfUserId);

            return approvers.Any(a => a.ApproverDocId.HasValue && userIds.Contains(a.ApproverDocId.Value));
        }

        /// <summary>
        /// Runs the template deletion that the administrator approval held back, now that it is
        /// approved.
        /// </summary>
        public void DelayedDeleteTemplate(DelayedActionDeleteApprovalTemplateInUseArgs args)
        {
            new ApprovalProcessTemplateHandler().Delete(args.DeleteArgs);
        }

        /// <summary>
        /// One error for each approver that the dossier's access restriction leaves out.
        /// </summary>
        public List<SecurityGroups.Utility.ServerAccessRestrictionError> CheckAccessRestrictionForApprovers(long dossierNodeId, List<Product.F2.Common.EsdhParty> approvers)
        {
            return NodeAccessHandler.CheckAccessRestrictionAccessForUsersAndUnits(approvers, dossierNodeId, CurrentUserInformation.CurrentUserInfo,
                    "Approver {0} is not included in the access restriction.")
                .Select(pair => new SecurityGroups.Utility.ServerAccessRestrictionError(pair, Product.F2.Common.PartyType.Approver))
                .ToList();
        }

        /// <summary>
        /// One error for each approval info recipient that the dossier's access restriction leaves out.
        /// </summary>
        public List<SecurityGroups.Utility.ServerAccessRestrictionError> CheckAccessRestrictionForInfoRecipients(long dossierNodeId, List<Product.F2.Common.EsdhParty> infoRecipients)
        {
            return NodeAccessHandler.CheckAccessRestrictionAccessForUsersAndUnits(infoRecipients, dossierNodeId, CurrentUserInformation.CurrentUserInfo,
                    "Approval info recipient {0} is not included in the access restriction.")
                .Select(pair => new SecurityGroups.Utility.ServerAccessRestrictionError(pair, Product.F2.Common.PartyType.ApprovalInfoRecipient))
                .ToList();
        }

        /// <summary>
        /// The approval processes of the given dossiers in search form, each with its responsible.
        /// </summary>
        public Product.F2.Common.ApprovalProcess.ApprovalProcessesDTO GetDossierApprovalProcesses(Product.F2.Common.ApprovalProcess.GetDossierApprovalProcessesArgs args)
        {
            var processes = new ApprovalProcessHandler().GetApprovalProcessesByNodeId(args.DossierNodeIds);
            var responsibles = new ApprovalResponsibleHandler().GetFromProcessIds(processes.Select(p => p.Id).ToList());
            return new Product.F2.Common.ApprovalProcess.ApprovalProcessesDTO
            {
                ApprovalProcesses = processes.Select(p => p.ToSearchDto(responsibles.FirstOrDefault(r => r.ApprovalProcess_Id == p.Id)
                    ?.ToDto(null, p.FinishedDate == null && p.CurrentStepId == null, false))).ToList()
            };
        }
    }
}
