/*
 * Loads, lists, saves and deletes approval process templates together with their child records.
 * Each template has one responsible template and a set of step templates, and each step has its
 * approver and info recipient templates. Reads fetch the template row through a generic handler
 * and then query each child handler once for a whole list of ids; the results are matched back to
 * each step in memory by StepTemplate_Id. Saving writes the template first so its id can be
 * registered on the responsible and step children, removes stored steps that are missing from the
 * incoming template, then saves each remaining step. Deletion removes child rows before the
 * template row.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database.Generic;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.ErrorHandling;
using PrivaVia.Product.F2.Common.F2Subscriptions.ApprovalProcess;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Utility;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess.v2;


namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess
{
    
    
    public class ApprovalProcessTemplateHandler
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ApprovalProcessTemplateHandler));
        /// <summary>
        /// Localizer delegate, used here to translate the message of the privilege exception thrown
        /// by Delete.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        /// <summary>
        /// Current user context, resolved once at construction and kept for the handler's lifetime;
        /// it drives the ownership check and the user and organization scoped queries.
        /// </summary>
        private readonly ICurrentUserInformation CurrentUserInformation;
        private readonly GenericHandler<ApprovalProcessTemplate> Handler;
        private readonly ApprovalResponsibleTemplateHandler ResponsibleTemplateHandler;
        private readonly ApprovalStepTemplateHandler StepTemplateHandler;
        private readonly ApproverTemplateHandler ApproverTemplateHandler;
        private readonly ApprovalInfoRecipientTemplateHandler RecipientTemplateHandler;
        
        public ApprovalProcessTemplateHandler()
        {
            this.CurrentUserInformation = PrivaVia.Castle.ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;
            this.Handler = new GenericHandler<ApprovalProcessTemplate>();
            this.ResponsibleTemplateHandler = new ApprovalResponsibleTemplateHandler();
            this.StepTemplateHandler = new ApprovalStepTemplateHandler();
            this.ApproverTemplateHandler = new ApproverTemplateHandler();
            this.RecipientTemplateHandler = new ApprovalInfoRecipientTemplateHandler();
        }

        
        public ApprovalProcessTemplate Get(long id)
        {
            return this.Handler.Get(id);
        }
        
        public ApprovalProcessTemplate GetNullable(long id, bool useLock = false)
        {
            return this.Handler.GetNullable(id, useLock);
        }

        
        /// <summary>
        /// Unlike GetRecursiveNullable, this passes the fetched template straight to the loader
        /// without a null check.
        /// </summary>
        public ApprovalProcessTemplate GetRecursive(long id)
        {
            ApprovalProcessTemplate template = this.Get(id);
            return this.GetRecursive(template);
        }

        
        /// <summary>
        /// When no row exists it returns null without touching the child handlers; useLock is only
        /// forwarded to the read of the template row itself.
        /// </summary>
        public ApprovalProcessTemplate GetRecursiveNullable(long id, bool useLock = false)
        {
            ApprovalProcessTemplate template = this.GetNullable(id, useLock);
            if (template == null)
            {
                return null;
            }

            return this.GetRecursive(template);
        }

        
        /// <summary>
        /// Fills the child collections on the given instance and returns that same instance, so
        /// callers holding the object see the changes.
        /// </summary>
        private ApprovalProcessTemplate GetRecursive(ApprovalProcessTemplate template)
        {
            template.ResponsibleTemplate = this.ResponsibleTemplateHandler.GetFromTemplateId(template.Id);
            var stepTemplates = this.StepTemplateHandler.GetFromProcessTemplateId(template.Id);
            template.StepTemplates = stepTemplates;

            // A template without steps returns with only its responsible template loaded, and the
            // approver and recipient queries are skipped.
            if (stepTemplates == null || !stepTemplates.Any()) return template;

            // One query per child type covers all step ids, rather than one query per step.
            var approverTemplates = this.ApproverTemplateHandler.GetFromStepTemplateIds(stepTemplates.Select(s => s.Id).ToList());
            var recipientTemplates = this.RecipientTemplateHandler.GetFromStepTemplateIds(stepTemplates.Select(s => s.Id).ToList());
            foreach (ApprovalStepTemplate step in stepTemplates)
            {
                // A null result from a child handler becomes an empty list, so every step leaves
                // here with non-null approver and recipient collections.
                step.ApproverTemplates = approverTemplates?.Where(a => a.StepTemplate_Id == step.Id).ToList() ?? new List<ApproverTemplate>();
                step.RecipientTemplates = recipientTemplates?.Where(a => a.StepTemplate_Id == step.Id).ToList() ?? new List<ApprovalInfoRecipientTemplate>();
            }

            return template;
        }
        
        private List<ApprovalProcessTemplate> GetFromUserId(int userId)
        {            
            return this.Handler.Read("Owner_DocId = @param1", userId);            
        }
        

        /// <summary>
        /// Returns null, not an empty list, when there is no user info or no authority id.
        /// Otherwise it returns templates owned by any organization that ChildOrganizations yields
        /// for the authority.
        /// </summary>
        public List<ApprovalProcessTemplate> GetAllAuthorityTemplates()
        {
            if (this.CurrentUserInformation?.CurrentUserInfo == null || !this.CurrentUserInformation.CurrentUserInfo.AuthorityId.HasValue)
                return null;

            var condition = "Owner_DocId in (select id from ChildOrganizations(@param1, 1, 1))";
            return this.Handler.Read(condition, this.CurrentUserInformation.CurrentUserInfo.AuthorityId.Value);
        }
        
        public List<ApprovalProcessTemplate> GetMyTemplatesIncludingUnits()
        {
            string condition = @"Owner_DocId in 
  (select distinct path.id from dbo.PathToOrganization(@param1) path
    JOIN Organization    on organization.organizationId=path.id
    JOIN organizationType on organizationType.Name = Organization.organizationType 
      AND organizationType.isTopOrganizationType = 0
  ) 
OR Owner_DocId = @param2";
            return this.Handler.Read(condition, this.CurrentUserInformation.CurrentOrganizationId, this.CurrentUserInformation.CurrentUserId);
        }
        
        /// <summary>
        /// Personal templates only, that is, those whose Owner_DocId equals the current user id;
        /// unit-owned templates are not included.
        /// </summary>
        public List<ApprovalProcessTemplate> GetMyTemplates()
        {
            return this.GetFromUserId(this.CurrentUserInformation.CurrentUserId);
        }

        
        /// <summary>
        /// Builds the same step tree as GetRecursive for every template from
        /// GetMyTemplatesIncludingUnits, but never loads ResponsibleTemplate. Steps for all
        /// templates come from a single query.
        /// </summary>
        public List<ApprovalProcessTemplate> GetMyTemplatesRecursive()
        {
            List<ApprovalProcessTemplate> templates = this.GetMyTemplatesIncludingUnits();
            var templateSteps = this.StepTemplateHandler.GetFromProcessTemplateIds(templates.Select(t => t.Id).ToList());

            if (templateSteps != null && templateSteps.Any())
            {
                var approverTemplates = this.ApproverTemplateHandler.GetFromStepTemplateIds(templateSteps.Select(s => s.Id).ToList());
                var infoRecipientTemplates = this.RecipientTemplateHandler.GetFromStepTemplateIds(templateSteps.Select(s => s.Id).ToList());
                foreach (ApprovalProcessTemplate template in templates)
                {
                    // Each template's StepTemplates is replaced; a template with no matching steps
                    // gets an empty list.
                    var steps = templateSteps.Where(s => s.ProcessTemplate_Id == template.Id).ToList();
                    template.StepTemplates = steps;
                    if (steps != null && steps.Any())
                    {
                        foreach (ApprovalStepTemplate templateStep in steps)
                        {
                            // Approvers and recipients are assigned only when the step has at
                            // least one approver. A step with recipients but no approvers keeps
                            // whatever collections it already had.
                            if (approverTemplates != null && approverTemplates.Any())
                            {
                                var approvers = approverTemplates.Where(a => a.StepTemplate_Id == templateStep.Id).ToList();
                                var infoRecipients = infoRecipientTemplates.Where(a => a.StepTemplate_Id == templateStep.Id).ToList();
                                if (approvers != null && approvers.Any())
                                {
                                    templateStep.ApproverTemplates = approvers;
                                    templateStep.RecipientTemplates = infoRecipients;
                                }
                            }
                        }
                    }
                }
            }
            
            return templates;
        }


        /// <summary>
        /// Reads with the same Owner_DocId condition as GetMyTemplates, but for a caller-given
        /// owner.
        /// </summary>
        public List<ApprovalProcessTemplate> GetTemplatesWithOwnerDocId(int ownerDocId)
        {
            return GetFromUserId(ownerDocId);
        }

        
        /// <summary>
        /// Returns the first match or null. If several rows share an external id, which one comes
        /// back depends on the order Read returns.
        /// </summary>
        public ApprovalProcessTemplate GetTemplateByExternalId(string externalId)
        {
            return this.Handler.Read("ExternalId = @param1", externalId).FirstOrDefault();
        }

        private long Create(ApprovalProcessTemplate template)
        {
            return (long)this.Handler.Create(template);
        }

        private void Update(ApprovalProcessTemplate template)
        {
            this.Handler.Update(template);
        }

        

        /// <summary>
        /// Only the owner, or a user with the TemplateAdministrator privilege, may delete; anyone
        /// else gets MissingPrivilegeException. When the lookup gives null, only a warning is
        /// logged and nothing is thrown.
        /// </summary>
        public void Delete(DeleteTemplateArgs args)
        {
            ApprovalProcessTemplate template = this.Handler.Get(args.Template_Id);
            if (template != null)
            {
                if (template.Owner_DocId != CurrentUserInformation.CurrentUserId && !CurrentUserInformation.HasPrivilege(PrivilegeTypeType.TemplateAdministrator))
                    throw new MissingPrivilegeException(
                        _("Only template administrators can delete non-personal approval process templates"), PrivilegeTypeType.TemplateAdministrator);
                // Child rows are removed before the template row itself.
                this.DeleteTemplateItems(template.Id);
                this.Handler.DeleteById(args.Template_Id);
            }
            else
            {
                Logger.Warn($"No template found with id {args.Template_Id}");
            }
        }
        
        /// <summary>
        /// Order matters: the responsible template goes first, then the approvers and recipients of
        /// each step, and the steps last, so no approver or recipient row is left pointing at a
        /// removed step. This method does no privilege check of its own.
        /// </summary>
        public void DeleteTemplateItems(long templateId)
        {
            this.ResponsibleTemplateHandler.Delete(templateId);
            var stepTemplates = this.StepTemplateHandler.GetFromProcessTemplateId(templateId);
            var approverTemplates = this.ApproverTemplateHandler.GetFromStepTemplateIds(stepTemplates.Select(s => s.Id).ToList());
            this.ApproverTemplateHandler.Delete(approverTemplates);
            var recipientTemplates = this.RecipientTemplateHandler.GetFromStepTemplateIds(stepTemplates.Select(s => s.Id).ToList());
            this.RecipientTemplateHandler.Delete(recipientTemplates);
            this.StepTemplateHandler.Delete(stepTemplates);
        }
        
        public void DeleteStepsFromTemplateRecursive(long templateId, List<long> stepTemplateIds)
        {
            // Filtering the template's own steps means that ids of steps belonging to other
            // templates are ignored.
            var stepTemplates = this.StepTemplateHandler.GetFromProcessTemplateId(templateId).Where(s => stepTemplateIds.Contains(s.Id)).ToList();
            var approverTemplates = this.ApproverTemplateHandler.GetFromStepTemplateIds(stepTemplates.Select(s => s.Id).ToList());
            this.ApproverTemplateHandler.Delete(approverTemplates);
            var recipientTemplates = this.RecipientTemplateHandler.GetFromStepTemplateIds(stepTemplates.Select(s => s.Id).ToList());
            this.RecipientTemplateHandler.Delete(recipientTemplates);
            this.StepTemplateHandler.Delete(stepTemplates);
        }
        
        public void DeleteApproversFromStepTemplate(long stepTemplateId, List<long> approverTemplateIds)
        {
            // Only approvers of the given step are candidates, so listed ids from other steps are
            // left alone.
            var approverTemplates = this.ApproverTemplateHandler.GetFromStepTemplateIds(new List<long> { stepTemplateId }).Where(a => approverTemplateIds.Contains(a.Id)).ToList();
            this.ApproverTemplateHandler.Delete(approverTemplates);
        }
        
        public void DeleteInfoRecipientsFromStepTemplate(long stepTemplateId, List<long> recipientTemplateIds)
        {
            // Scoped like DeleteApproversFromStepTemplate: recipient ids not under this step are
            // ignored.
            var recipientTemplates = this.RecipientTemplateHandler.GetFromStepTemplateIds(new List<long> { stepTemplateId }).Where(i => recipientTemplateIds.Contains(i.Id)).ToList();
            this.RecipientTemplateHandler.Delete(recipientTemplates);
        }

            
        /// <summary>
        /// Upsert that returns the id actually used. Id 0 creates a new row. A nonzero id with no
        /// stored row also creates one, getting a new id. Otherwise the row is updated.
        /// </summary>
        public long SaveRecursive(ApprovalProcessTemplate template)
        {
            var templateId = template.Id;
            if (templateId == 0)
            {
                templateId = this.Create(template);
            }
            else
            {
                ApprovalProcessTemplate item = this.Handler.Get(templateId, true);
                if (item == null)
                {
                    templateId = this.Create(template);
                }
                else
                {
                    this.Update(template);
                }
            }

            // ResponsibleTemplate must be set. It is linked to the resulting id, then
            // CreateOrUpdate matches an existing row on that ProcessTemplateId.
            template.ResponsibleTemplate.RegisterProcessTemplate(templateId);
            this.ResponsibleTemplateHandler.CreateOrUpdate(template.ResponsibleTemplate);

            // delete steps no longer in the template
            var existingStepTemplates = this.StepTemplateHandler.GetFromProcessTemplateId(template.Id);
            // Stored steps whose id is absent from the incoming list are removed with their
            // approvers and recipients. Example: stored ids 5, 6 and 7 with incoming 5, 7 and 0
            // delete step 6; a new step with id 0 never matches a stored one.
            var stepsToDelete = existingStepTemplates.Where(st => !template.StepTemplates.Select(s => s.Id).Contains(st.Id)).ToList();
            this.DeleteStepsFromTemplateRecursive(template.Id, stepsToDelete.Select(s => s.Id).ToList());
                    
            // Save the steps.
            if (template.StepTemplates != null && template.StepTemplates.Any())
            {
                foreach (var templateStep in template.StepTemplates)
                {
                    // Each step is linked to the resulting template id before its own recursive
                    // save.
                    templateStep.RegisterProcessTemplate(templateId);
                    this.StepTemplateHandler.SaveRecursive(templateStep);
                }
            }

            return templateId;
        }
    }
}
