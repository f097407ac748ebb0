/*
 * Saves approval step templates through a generic database handler and cascades each save to the
 * step's approver templates and info-recipient templates. SaveRecursive first creates or updates
 * the step row, which yields the step id. For each child collection it then deletes the stored
 * children that are no longer on the step, points the remaining children at that id and saves
 * them. The read methods look up steps by their own id or by one or more process template ids.
 */
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.CurrentUser;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess.v2;

namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess
{
    public class ApprovalStepTemplateHandler
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ApprovalStepTemplateHandler));

        private readonly ICurrentUserInformation CurrentUserInformation;
        private readonly GenericHandler<ApprovalStepTemplate> Handler;

        private readonly ApproverTemplateHandler ApproverTemplateHandler;
        private readonly ApprovalInfoRecipientTemplateHandler RecipientTemplateHandler;

        public ApprovalStepTemplateHandler()
        {
            // The current user context is resolved from the container once, when the handler is
            // constructed.
            CurrentUserInformation = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;
            Handler = new GenericHandler<ApprovalStepTemplate>();

            ApproverTemplateHandler = new ApproverTemplateHandler();
            RecipientTemplateHandler = new ApprovalInfoRecipientTemplateHandler();
        }

        public ApprovalStepTemplate Get(long id)
        {
            return Handler.Get(id);
        }

        public List<ApprovalStepTemplate> GetFromProcessTemplateId(long id)
        {
            // The process template id is bound to @param1, so this returns every step row whose
            // ProcessTemplate_Id equals it, or an empty list when none match.
            return Handler.Read("ProcessTemplate_Id = @param1", id);
        }

        public List<ApprovalStepTemplate> GetFromProcessTemplateIds(List<long> ids)
        {
            return Handler.ReadFromIds(ids, "ProcessTemplate_Id", 20);
        }

        /// <summary>
        /// Create is private, so new step rows come only from SaveRecursive; the new key is cast to
        /// long and becomes the id its children are registered under.
        /// </summary>
        private long Create(ApprovalStepTemplate step)
        {
            return (long)Handler.Create(step);
        }

        private void Update(ApprovalStepTemplate step)
        {
            Handler.Update(step);
        }

        public void Delete(List<ApprovalStepTemplate> steps)
        {
            foreach (var step in steps)
            {
                Handler.Delete(step);
            }
        }

        /// <summary>
        /// Returns the id the step is stored under. For example, a step with Id 0 is inserted and
        /// its new key is returned, and a step with Id 7 that has no stored row is also inserted,
        /// so the returned id can differ from step.Id. Only a step whose row exists is updated in
        /// place.
        /// </summary>
        public long SaveRecursive(ApprovalStepTemplate step)
        {
            var stepTemplateId = step.Id;

            // step
            if (stepTemplateId == 0)
            {
                stepTemplateId = Create(step);
            }
            else
            {
                var existingStep = Get(step.Id);

                if (existingStep == null)
                {
                    stepTemplateId = Create(step);
                }
                else
                {
                    Update(step);
                }
            }

            // Approvers
            var existingStepApproverTemplates = ApproverTemplateHandler.GetFromStepTemplateIds(new List<long> { step.Id });
            // Any stored approver template whose id is not among the step's current approver
            // templates is collected here and deleted on the next line, so removing an approver
            // from the step removes its row.
            var approverTemplatesToBeDeleted = existingStepApproverTemplates.Where(at => !step.ApproverTemplates.Select(a => a.Id).Contains(at.Id)).ToList();
            ApproverTemplateHandler.Delete(approverTemplatesToBeDeleted);

            if (step.ApproverTemplates != null && step.ApproverTemplates.Any())
            {
                foreach (var approverTemplate in step.ApproverTemplates)
                {
                    // Each child is stamped with the id resolved above before it is saved, so
                    // children of a newly inserted step point at the new row.
                    approverTemplate.RegisterStepTemplate(stepTemplateId);
                    ApproverTemplateHandler.Save(approverTemplate);
                }
            }

            // Recipients
            var existingRecipients = RecipientTemplateHandler.GetFromStepTemplateIds(new List<long> { step.Id });
            // Stored recipient templates whose ids are no longer on the step are collected and
            // deleted, in the same way as the approvers above.
            var recipientsToBeDeleted = existingRecipients.Where(it => !step.RecipientTemplates.Select(i => i.Id).Contains(it.Id)).ToList();
            RecipientTemplateHandler.Delete(recipientsToBeDeleted);

            if (step.RecipientTemplates != null && step.RecipientTemplates.Any())
            {
                foreach (var recipient in step.RecipientTemplates)
                {
                    recipient.RegisterStepTemplate(stepTemplateId);
                    RecipientTemplateHandler.Save(recipient);
                }
            }

            return stepTemplateId;
        }
    }

}
