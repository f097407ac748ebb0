/*
 * Implements the approval process operations on a dossier. It reads a process with its
 * responsible, its steps and their approvers and info recipients, and creates a process empty or
 * from a template. It saves design-mode edits by matching the given steps, approvers and
 * recipients against the stored rows. It also starts a process, renders it to PDF, and applies
 * template changes that the administrator approval held back. Each call makes new handler
 * instances and resolves the current user from the container. GetApprovalProcessRecursive is the
 * loader that fills in the children. Creating, saving and starting all end by returning
 * GetApprovalProcess, so callers receive the stored state as a DTO.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess.v2;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess;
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
        /// <summary>
        /// Localizes its text and fills in format arguments, as in the "Step {0}" heading of the
        /// PDF.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Resolved again on each access, so it gives the user context that is current at the time
        /// of the call.
        /// </summary>
        private ICurrentUserInformation CurrentUserInformation => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;

        /// <summary>
        /// False when the dossier has no approval process.
        /// </summary>
        public bool HasApprovalProcessBeenStarted(long dossierNodeId)
        {
            // Both a missing process and one not yet started give false.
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
            // The ??= loads only collections that are still null, so children already on the
            // object are kept as they are.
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
            // Steps are loaded only when the process does not have them yet.
            process.Steps ??= new ApprovalStepHandler().GetSteps(process.Id);
            var step = process.GetCurrentStep();
            approvers = step == null ? new List<Approver>() : step.StepApprovers.Cast<Approver>().ToList();
            if (approvers.Count == 0)
                return false;

            var ctx = CurrentUserInformation;
            // Holds the current user and every user he approves on behalf of. For example, user 7
            // acting for user 12 gives {7, 12}, and an approver with ApproverDocId 12 makes the
            // result true. An empty approver, one with no doc id, never matches.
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
            // Each user or unit that the check returns becomes one error of party type Approver.
            // The format text is passed on with {0} for the party.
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
            // Responsibles are read in one batch for all the processes and matched to each process
            // by its process id. A process without a responsible is given null. The flag passed to
            // the responsible DTO is true when the process is neither finished nor at a step.
            var responsibles = new ApprovalResponsibleHandler().GetFromProcessIds(processes.Select(p => p.Id).ToList());
            return new Product.F2.Common.ApprovalProcess.ApprovalProcessesDTO
            {
                ApprovalProcesses = processes.Select(p => p.ToSearchDto(responsibles.FirstOrDefault(r => r.ApprovalProcess_Id == p.Id)
                    ?.ToDto(null, p.FinishedDate == null && p.CurrentStepId == null, false))).ToList()
            };
        }

        /// <summary>
        /// Creates the process on the dossier: from the template when one is given (its deadline,
        /// urgency, type, responsible subscription, steps with their approvers and info
        /// recipients), else empty. The given deadline wins over the template's when
        /// RespectApprovalDeadline is set or the template has none. approvalDocumentHtml, when
        /// given, becomes the dossier's approval process document. A dossier holds one process: a
        /// second one is refused, unless it is recreated from a message, which replaces the old.
        /// skipAccessCheck lets a process be put on a dossier the user cannot edit.
        /// </summary>
        public ApprovalProcessDTO CreateApprovalProcess(CreateApprovalProcessArgs args, bool recreateFromMessage, string approvalDocumentHtml = null, bool skipAccessCheck = false)
        {
            var userInfo = CurrentUserInformation.CurrentUserInfo;
            var dossier = new F2DossierHandler().Read(args.DossierNodeId);
            if (dossier == null)
                throw new MissingResourceException(_("The dossier does not exist or you do not have access to it"));
            if (!skipAccessCheck && !dossier.CanEdit())
                throw new AccessDeniedException(_("You do not have write access to the dossier"));

            var handler = new ApprovalProcessHandler();
            var existing = handler.GetApprovalProcessByNodeId(args.DossierNodeId);
            if (existing != null)
            {
                // Without recreateFromMessage an existing process stops the call. With it, the old
                // process is removed children first: each step's approvers and recipients, then
                // the steps, the responsible and at last the process.
                if (!recreateFromMessage)
                    throw new UIApplicationException(_("The dossier already has an approval process"), _("The dossier already has an approval process"));
                foreach (var step in new ApprovalStepHandler().GetSteps(existing.Id))
                {
                    new ApproverHandler().DeleteApproversOnStep(step.Id);
                    new ApprovalInfoRecipientHandler().DeleteRecipientsOnStep(step.Id);
                }
                new ApprovalStepHandler().DeleteStepsOnApprovalProcess(existing.Id);
                var oldResponsible = new ApprovalResponsibleHandler().GetFromProcessId(existing.Id);
                if (oldResponsible != null)
                    new ApprovalResponsibleHandler().DeleteResponsible(oldResponsible);
                handler.Delete(existing);
            }

            // The template is loaded with its step, approver and recipient templates.
            var template = args.ApprovalProcessTemplate_Id.HasValue ? new ApprovalProcessTemplateHandler().GetRecursive(args.ApprovalProcessTemplate_Id.Value) : null;
            var process = handler.CreateApprovalProcess(args.DossierNodeId, args.IsImmutable);

            var templateDeadline = template?.CalculateDeadline();
            // For example, if the template gives 14 days from now and the args give a date with
            // RespectApprovalDeadline false, the template's date wins. With the flag set, the
            // args' date wins, or the template's when the args have none. Without a template,
            // templateDeadline is null and the args' date is used.
            var deadline = args.RespectApprovalDeadline || templateDeadline == null ? args.Deadline ?? templateDeadline : templateDeadline;
            if (template != null)
            {
                process.ApplyChangesToApprovalProcess(new SaveDesignModeChangesToProcessArgs
                {
                    Deadline = deadline,
                    Urgent = template.Urgent,
                    CreateAnswerAutomatically = template.CreateAnswerAutomatically,
                    ApprovalType = template.ApprovalType.HasValue ? DynamicEnums.Impl.GetApprovalProcessType(template.ApprovalType.Value) : null
                });
            }
            else
            {
                process.Deadline = deadline;
            }
            // The process is saved before its responsible and steps are created, because they take
            // its id.
            handler.UpdateApprovalProcess(process);

            // A responsible is created for every new process, even one made without a template.
            // Its subscription comes from the template when the template has one.
            var responsible = new ApprovalResponsible(process.Id);
            if (template?.ResponsibleTemplate != null)
                responsible.SubscribedToActions = template.ResponsibleTemplate.SubscribedToActions;
            new ApprovalResponsibleHandler().CreateNewApprovalResponsible(responsible);

            // Steps are numbered from 1 in the template's step order.
            var sequenceNumber = 1;
            foreach (var stepTemplate in template?.StepTemplates ?? new List<ApprovalStepTemplate>())
            {
                var stepArgs = new SaveDesignModeChangesToProcessArgs.Step
                {
                    StepTemplateId = stepTemplate.Id,
                    Deadline = stepTemplate.CalculateDeadline(),
                    VisibilityProfile = stepTemplate.VisibilityProfile,
                    CaseAccess = stepTemplate.CaseAccess,
                    SubscribedToActions = stepTemplate.SubscribedToActions
                };
                // The new step's id links the approvers and recipients created below.
                var stepId = new ApprovalStepHandler().CreateNewStep(new ApprovalStep(process.Id, sequenceNumber++, stepArgs));

                foreach (var approverTemplate in stepTemplate.ApproverTemplates)
                {
                    // An approver template without a party gives an empty approver, to be filled
                    // in before the process can start.
                    var party = approverTemplate.Doc_Id.HasValue ? EsdhPartyHandler.GetPartyFromPartyRegistry(approverTemplate.Doc_Id.Value, approverTemplate.Membership_Id, userInfo) : null;
                    var nodePartyId = party == null ? null : AddActorNodeParty(dossier, party, PartyType.Approver, userInfo);
                    new ApproverHandler().CreateNewApprover(new Approver(stepId, new SaveDesignModeChangesToProcessArgs.Approver { Person = party },
                        nodePartyId == null ? null : Tuple.Create(nodePartyId, (long?)null)));
                }

                foreach (var recipientTemplate in stepTemplate.RecipientTemplates)
                {
                    // Unlike approvers, a recipient template whose party or node party cannot be
                    // found is skipped, and no empty recipient is made.
                    var party = EsdhPartyHandler.GetPartyFromPartyRegistry(recipientTemplate.Doc_Id, recipientTemplate.Membership_Id, userInfo);
                    var nodePartyId = party == null ? null : AddActorNodeParty(dossier, party, PartyType.ApprovalInfoRecipient, userInfo);
                    if (nodePartyId.HasValue)
                        new ApprovalInfoRecipientHandler().CreateNewRecipient(new ApprovalInfoRecipient(stepId, nodePartyId.Value));
                }
            }

            if (approvalDocumentHtml != null)
            {
                // The HTML is stored as UTF-8 bytes, which GetApprovalProcessPdfForDossier decodes
                // the same way. Its name and title are the template's document title, or a
                // localized default.
                var content = Encoding.UTF8.GetBytes(approvalDocumentHtml);
                var document = new Document(userInfo.Login, userInfo.StaffId)
                {
                    Name = template?.DocumentTitle ?? _("Approval process"),
                    Title = template?.DocumentTitle ?? _("Approval process"),
                    FileExtension = ".html",
                    F2DocumentType = F2DocumentType.ApprovalProcessDocument,
                };
                DocHandler.CreateDocument(document, content, Document.ContentMd5(content), args.DossierNodeId, userInfo, skipAccessCheck, 0, true, false, NodeHandler.DocumentInsertPosition.Bottom);
            }
            // The language is set on the dossier's approval process document, even when no
            // document was created in this call.
            if (!string.IsNullOrEmpty(args.Language))
                DocHandler.SetLanguageForDocument(args.DossierNodeId, args.Language, F2DocumentType.ApprovalProcessDocument, userInfo);

            return GetApprovalProcess(new GetApprovalProcessArgs { DossierNodeId = args.DossierNodeId, ApprovalProcessId = process.Id });
        }

        /// <summary>
        /// Puts a process on a dossier that already exists (a task guide's case dossier); as
        /// CreateApprovalProcess, never replacing one.
        /// </summary>
        public ApprovalProcessDTO CreateApprovalProcessOnExistingDossier(CreateApprovalProcessArgs args)
        {
            return CreateApprovalProcess(args, recreateFromMessage: false);
        }

        /// <summary>
        /// Saves the design-mode changes to a dossier's process: its own fields, the responsible's
        /// subscription, and its steps in the given order with their approvers and info recipients.
        /// Steps, approvers and recipients that carry an id are updated, those without one are
        /// created, and those left out are deleted. An immutable process is refused, and so is a
        /// dossier the user cannot edit, unless skipAccessCheck is set.
        /// </summary>
        public ApprovalProcessDTO SaveDesignModeChangesToProcess(SaveDesignModeChangesToProcessArgs args, bool skipAccessCheck)
        {
            var userInfo = CurrentUserInformation.CurrentUserInfo;
            var handler = new ApprovalProcessHandler();
            // ApprovalProcessId must have a value, because .Value throws on null.
            var process = GetApprovalProcessRecursive(args.ApprovalProcessId.Value);
            var dossier = new F2DossierHandler().Read(process.DossierNodeId);
            if (dossier == null)
                throw new MissingResourceException(_("The dossier does not exist or you do not have access to it"));
            if (!skipAccessCheck && !dossier.CanEdit())
                throw new AccessDeniedException(_("You do not have write access to the dossier"));
            if (process.IsImmutable)
                throw new ApprovalProcessIsImmutableException(_("The approval process cannot be changed"));

            process.ApplyChangesToApprovalProcess(args);
            handler.UpdateApprovalProcess(process);
            // The responsible's subscription is saved only when the process has a responsible.
            if (process.Responsible != null)
            {
                process.Responsible.SubscribedToActions = args.ResponsibleSubscribedToActions;
                new ApprovalResponsibleHandler().UpdateResponsible(process.Responsible);
            }

            var stepHandler = new ApprovalStepHandler();
            var approverHandler = new ApproverHandler();
            var recipientHandler = new ApprovalInfoRecipientHandler();
            var existingSteps = process.ApprovalSteps.Cast<ApprovalStep>().ToList();
            var keptStepIds = new HashSet<long>();
            var sequenceNumber = 1;
            // Sequence numbers follow the order of args.Steps, not the old numbers. For example,
            // with stored steps 5 and 6 and args [6, new], step 6 becomes 1, the new step becomes
            // 2, and step 5 is deleted after the loop.
            foreach (var stepArgs in args.Steps)
            {
                // An id that is not one of this process's steps is treated as absent, and a new
                // step is created.
                var step = stepArgs.Id.HasValue ? existingSteps.FirstOrDefault(s => s.Id == stepArgs.Id.Value) : null;
                long stepId;
                if (step == null)
                    stepId = stepHandler.CreateNewStep(new ApprovalStep(process.Id, sequenceNumber++, stepArgs));
                else
                {
                    step.UpdateStep(sequenceNumber++, stepArgs);
                    stepHandler.Update(step);
                    stepId = step.Id;
                }
                keptStepIds.Add(stepId);

                // A new step has no stored approvers, so each approver in its args is created.
                var existingApprovers = step?.Approvers ?? new List<Approver>();
                var keptApproverIds = new HashSet<long>();
                foreach (var approverArgs in stepArgs.Approvers)
                {
                    var approver = approverArgs.ApproverId.HasValue ? existingApprovers.FirstOrDefault(a => a.Id == approverArgs.ApproverId.Value) : null;
                    // An approver keeps its node party while its person stays the same; an
                    // approver without a person is left empty, to be filled in before the start.
                    var samePerson = approver?.ApproverNodePartyId != null && approverArgs.Person != null &&
                                     EsdhPartyHandler.GetNodeParty(approver.ApproverNodePartyId.Value, userInfo)?.DocId == approverArgs.Person.DocId;
                    // Three outcomes follow: the same person keeps the old node party, another
                    // person gets a new node party on the dossier, and no person leaves the
                    // approver without one. For example, stored DocId 42 with args DocId 42 writes
                    // nothing, while args DocId 50 adds a node party and updates the approver.
                    var nodePartyId = samePerson ? approver.ApproverNodePartyId
                        : approverArgs.Person == null ? null : AddActorNodeParty(dossier, approverArgs.Person, PartyType.Approver, userInfo);
                    var nodePartyIds = nodePartyId == null ? null : Tuple.Create(nodePartyId, (long?)null);
                    if (approver == null)
                        keptApproverIds.Add(approverHandler.CreateNewApprover(new Approver(stepId, approverArgs, nodePartyIds)));
                    else
                    {
                        if (!samePerson)
                        {
                            approver.UpdateExistingApprover(nodePartyIds);
                            approverHandler.UpdateApprover(approver);
                        }
                        keptApproverIds.Add(approver.Id);
                    }
                }
                // Stored approvers whose ids were not kept above are removed.
                foreach (var removed in existingApprovers.Where(a => !keptApproverIds.Contains(a.Id)))
                    approverHandler.RemoveApprover(removed);

                var existingRecipients = step?.InfoRecipients ?? new List<ApprovalInfoRecipient>();
                var keptRecipientIds = new HashSet<long>();
                foreach (var recipientArgs in stepArgs.InfoRecipients)
                {
                    var recipient = recipientArgs.RecipientId.HasValue ? existingRecipients.FirstOrDefault(r => r.Id == recipientArgs.RecipientId.Value) : null;
                    // A stored recipient is kept unchanged when the args give no person or give
                    // the same DocId.
                    if (recipient != null && (recipientArgs.Person == null || recipient.RecipientDocId == recipientArgs.Person.DocId))
                    {
                        keptRecipientIds.Add(recipient.Id);
                        continue;
                    }
                    var nodePartyId = recipientArgs.Person == null ? null : AddActorNodeParty(dossier, recipientArgs.Person, PartyType.ApprovalInfoRecipient, userInfo);
                    // A recipient that gets no node party is not kept. If it matched a stored
                    // recipient, the removal below deletes that recipient.
                    if (!nodePartyId.HasValue)
                        continue;
                    if (recipient == null)
                        keptRecipientIds.Add(recipientHandler.CreateNewRecipient(new ApprovalInfoRecipient(stepId, nodePartyId.Value)));
                    else
                    {
                        recipient.UpdateExistingRecipient(nodePartyId.Value);
                        recipientHandler.UpdateRecipient(recipient);
                        keptRecipientIds.Add(recipient.Id);
                    }
                }
                foreach (var removed in existingRecipients.Where(r => !keptRecipientIds.Contains(r.Id)))
                    recipientHandler.RemoveRecipient(removed);
            }

            // Steps missing from the args lose their approvers and recipients before the step
            // itself is removed.
            foreach (var removedStep in existingSteps.Where(s => !keptStepIds.Contains(s.Id)))
            {
                approverHandler.DeleteApproversOnStep(removedStep.Id);
                recipientHandler.DeleteRecipientsOnStep(removedStep.Id);
                stepHandler.RemoveStep(removedStep.Id);
            }

            return GetApprovalProcess(new GetApprovalProcessArgs { DossierNodeId = process.DossierNodeId, ApprovalProcessId = process.Id });
        }

        private static long? AddActorNodeParty(F2Dossier dossier, EsdhParty party, PartyType partyType, EsdhUserInfo userInfo)
        {
            // The given party object is changed in place: its Id is cleared and its type set, then
            // it is created as a node party on the dossier.
            party.Id = null;
            party.Type = partyType;
            return EsdhPartyHandler.CreateNodeParty(dossier, party, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess, userInfo, false);
        }

        /// <summary>
        /// Starts the process at its first step, once StartApprovalProcessArgs.CanStart lets it
        /// (inactive approvers need Confirmed), saves the start's comment and instruction on the
        /// responsible and puts the first step's approvers' inbox date.
        /// </summary>
        public ApprovalProcessDTO StartApprovalProcess(StartApprovalProcessArgs args)
        {
            var handler = new ApprovalProcessHandler();
            var process = GetApprovalProcessRecursive(args.ApprovalProcessId);
            var hasDossierResponsible = EsdhPartyHandler.GetResponsible(process.DossierNodeId, CurrentUserInformation.CurrentUserInfo) != null;
            // ThrowIfCannot throws when CanStart refuses the start, and nothing is saved in that
            // case.
            args.CanStart(process, hasDossierResponsible, true).ThrowIfCannot();

            // The first step is the one with the lowest sequence number; First throws if the
            // process has no steps.
            var firstStep = process.Steps.OrderBy(s => s.SequenceNumber).First();
            process.StartProcess(firstStep.Id);
            handler.UpdateApprovalProcess(process);
            process.Responsible.StartApproval(args);
            new ApprovalResponsibleHandler().UpdateResponsible(process.Responsible);
            // Only the first step's approvers get an inbox entry at the start.
            foreach (var approver in firstStep.Approvers)
                new ApproverHandler().AddToInbox(approver);
            // The domain event is raised only after the process and responsible are saved.
            PrivaVia.Utility.DomainEvents.Raise(new DomainEvents.ApprovalProcessActionDomainEvent(CurrentUserInformation.CurrentUserInfo, process.DossierNodeId));

            return GetApprovalProcess(new GetApprovalProcessArgs { DossierNodeId = process.DossierNodeId, ApprovalProcessId = process.Id });
        }

        /// <summary>
        /// The process (by its id, else by the dossier) with its responsible and steps, each with
        /// its approvers and info recipients; null when the dossier has none.
        /// </summary>
        public ApprovalProcessDTO GetApprovalProcess(GetApprovalProcessArgs args)
        {
            var handler = new ApprovalProcessHandler();
            // A given process id wins, and the dossier id is used only without one.
            var found = args.ApprovalProcessId.HasValue ? handler.Get(args.ApprovalProcessId.Value) : handler.GetApprovalProcessByNodeId(args.DossierNodeId);
            if (found == null)
                return null;

            var process = GetApprovalProcessRecursive(found.Id);
            var userInfo = CurrentUserInformation.CurrentUserInfo;
            var dossier = new F2DossierHandler().Read(process.DossierNodeId);
            var finished = process.FinishedDate != null;
            var responsibleParty = EsdhPartyHandler.GetResponsible(process.DossierNodeId, userInfo);
            // The responsible DTO flag is true when the process has started, is at no step and is
            // not finished.
            var dto = process.ToDto(process.Responsible?.ToDto(responsibleParty, process.Started && process.CurrentStepId == null && !finished, dossier.CanEdit()), dossier);

            var currentStep = process.GetCurrentStep();
            foreach (var step in process.Steps.OrderBy(s => s.SequenceNumber))
            {
                var isActive = currentStep != null && step.Id == currentStep.Id;
                // The flag marks steps after the current one; with no current step, no step is
                // marked.
                var stepDto = step.ToDto(process.CurrentStepId, currentStep != null && step.SequenceNumber > currentStep.SequenceNumber);
                stepDto.DossierNodeId = process.DossierNodeId;
                // An approver without a node party is passed a null party.
                stepDto.Approvers = step.Approvers
                    .Select(a => (ApprovalActorBaseDTO)a.ToDto(a.ApproverNodePartyId.HasValue ? EsdhPartyHandler.GetNodeParty(a.ApproverNodePartyId.Value, userInfo) : null, isActive, null, finished))
                    .ToList();
                // The recipient flag is true for steps up to and including the current one, and
                // for all steps when none is current.
                stepDto.Recipients = step.InfoRecipients
                    .Select(r => r.ToDto(EsdhPartyHandler.GetNodeParty(r.RecipientNodePartyId, userInfo), null, currentStep == null || step.SequenceNumber <= currentStep.SequenceNumber, finished, process.Started))
                    .ToList();
                dto.Steps.Add(stepDto);
            }
            return dto;
        }

        /// <summary>
        /// The approval page of the dossier's process as PDF: the approval process document
        /// followed by each step's approvers and their status. No content when the dossier has no
        /// process.
        /// </summary>
        public ApprovalProcessPdf GetApprovalProcessPdfForDossier(GetApprovalProcessPdfForDossierArgs args)
        {
            var result = new ApprovalProcessPdf();
            var process = GetApprovalProcess(new GetApprovalProcessArgs { DossierNodeId = args.DossierNodeId });
            if (process == null)
                return result;

            var html = new StringBuilder("<html><body>");
            DocHandler.GetApprovalProcessDocument(args.DossierNodeId, out var content, out var fileExtension, CurrentUserInformation.CurrentUserInfo);
            // The stored document is included only when its extension, with or without a dot and
            // in any case, is html. For example, ".HTML" passes and ".pdf" is left out.
            if (content != null && string.Equals(fileExtension?.TrimStart('.'), "html", StringComparison.OrdinalIgnoreCase))
                html.Append(Encoding.UTF8.GetString(content));
            // Every text written into the HTML is encoded, including the localized headings and
            // the approver names.
            html.Append("<h2>").Append(WebUtility.HtmlEncode(_("Approval process"))).Append("</h2>");
            // Steps come in GetApprovalProcess's order, sorted by sequence number.
            foreach (var step in process.Steps)
            {
                html.Append("<h3>").Append(WebUtility.HtmlEncode(_("Step {0}", step.SequenceNumber))).Append("</h3><table>");
                // Only approvers that are ApprovalActorDTO get a row; any other actor type is
                // skipped.
                foreach (var approver in step.Approvers.OfType<ApprovalActorDTO>())
                    html.Append("<tr><td>").Append(WebUtility.HtmlEncode(approver.ActorName)).Append("</td><td>")
                        .Append(WebUtility.HtmlEncode(approver.ApprovalStatus.ToString())).Append("</td></tr>");
                html.Append("</table>");
            }
            html.Append("</body></html>");
            result.ApprovalProcessPdfContent = F2HtmlTemplateHandler.ByteArrayFromStringPdf(html.ToString());
            return result;
        }

        /// <summary>
        /// Saves the design-mode changes to a template in use, held back until the administrator
        /// approval let them through: the template's own fields, its responsible's subscription,
        /// and its steps with their approvers and info recipients (steps left out are deleted).
        /// </summary>
        public void DelayedUpdateApprovalProcessTemplate(DelayedActionUpdateApprovalTemplateInUseArgs args)
        {
            var saveArgs = args.SaveArgs;
            var handler = new ApprovalProcessTemplateHandler();
            // ApprovalTemplateId must have a value.
            var template = handler.GetRecursive(saveArgs.ApprovalTemplateId.Value);
            // A null owner, name or document title keeps the template's current value. The type,
            // urgency, automatic answer and relative deadline are passed as given, nulls included.
            template.UpdateApprovalTemplate(saveArgs.TemplateOwner_DocId ?? template.Owner_DocId, saveArgs.TemplateName ?? template.Name, saveArgs.ApprovalType?.Id,
                saveArgs.Urgent, saveArgs.CreateAnswerAutomatically, saveArgs.ApprovalProcessDocumentTemplateName ?? template.DocumentTitle, saveArgs.RelativeDeadline?.Days);
            // A template without a responsible template gets one before the subscription is set.
            template.ResponsibleTemplate ??= new ApprovalResponsibleTemplate(saveArgs.ResponsibleSubscribedToActions);
            template.ResponsibleTemplate.SubscribedToActions = saveArgs.ResponsibleSubscribedToActions;

            var approverTemplateHandler = new ApproverTemplateHandler();
            var stepTemplates = new List<ApprovalStepTemplate>();
            foreach (var step in saveArgs.Steps)
            {
                // Steps are matched by StepTemplateId; one with no match becomes a new step
                // template, with its relative deadline set by the constructor.
                var stepTemplate = template.StepTemplates.FirstOrDefault(s => s.Id == step.StepTemplateId);
                if (stepTemplate == null)
                    stepTemplate = new ApprovalStepTemplate(step.SubscribedToActions, step.VisibilityProfile, step.CaseAccess, step.RelativeDeadline?.Days);
                else
                {
                    stepTemplate.UpdateStepTemplate(step.SubscribedToActions, step.VisibilityProfile, step.CaseAccess);
                    stepTemplate.RelativeDeadline = step.RelativeDeadline?.Days;
                }

                stepTemplate.ApproverTemplates = step.Approvers.Select(a =>
                {
                    // Approver templates are looked up by id through the handler, across all
                    // templates. Recipient templates are matched only within this step template's
                    // current list, so a recipient id from another step is created anew.
                    var approverTemplate = a.ApproverTemplateId.HasValue ? approverTemplateHandler.Get(a.ApproverTemplateId.Value) : null;
                    if (approverTemplate == null)
                        return new ApproverTemplate(a.Person);
                    approverTemplate.UpdateApproverTemplate(a.Person);
                    return approverTemplate;
                }).ToList();
                stepTemplate.RecipientTemplates = step.InfoRecipients.Select(r =>
                {
                    // The lookup reads the old RecipientTemplates list; ToList finishes before the
                    // assignment replaces that list.
                    var recipientTemplate = stepTemplate.RecipientTemplates.FirstOrDefault(t => r.RecipientTemplateId.HasValue && t.Id == r.RecipientTemplateId.Value);
                    if (recipientTemplate == null)
                        return new ApprovalInfoRecipientTemplate(r.Person);
                    recipientTemplate.UpdateRecipientTemplate(r.Person);
                    return recipientTemplate;
                }).ToList();
                stepTemplates.Add(stepTemplate);
            }
            // The step list is replaced, so steps left out of the args drop out of the template
            // that SaveRecursive writes.
            template.StepTemplates = stepTemplates;
            handler.SaveRecursive(template);
        }
    }
}
