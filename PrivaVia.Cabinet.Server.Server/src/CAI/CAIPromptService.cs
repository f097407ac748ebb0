/*
 * Serves the AI prompt list to users and administrators and applies administrator changes to it.
 * GetPrompts, the admin getters and the edit methods check access through the authentication
 * service before they read or write prompts through Handler. Each change ends by returning the
 * refreshed admin list from GetAdminPrompts. Creates, updates and deletes of custom prompts also
 * write an event log entry through LogHandler. Changes that can alter what users see raise
 * CAIPromptsUpdatedDomainEvent. Standard prompts are refused by the custom edit paths and are
 * replaced in bulk by UpdateStandardPrompts and DeleteStandardPrompts, which run no access check
 * here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.CAI.Models;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CAI;
using PrivaVia.Product.F2.Common.CAI.Parameters;
using PrivaVia.Utility;
using Newtonsoft.Json;

namespace PrivaVia.Cabinet.Server.Server.CAI
{
    public class CAIPromptService : ICAIPromptService, ICAIPromptAdminService, ICAIPromptAdminEditService
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(CAIPromptService));
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        private CAIPromptHandler Handler { get; } = new CAIPromptHandler();

        private CAIPromptEventLogHandler LogHandler { get; } = new CAIPromptEventLogHandler();

        /// <summary>
        /// This is resolved from the container on every read, so each use gets whatever instance
        /// the container returns at that moment.
        /// </summary>
        private ICAIAuthenticationService CAIAuthenticationService => ObjectContainer.PrivaViaInstance.Resolve<ICAIAuthenticationService>();

        public AIPromptsDTO GetPrompts()
        {
            CAIAuthenticationService.ValidateAccessToCAI();

            // When CanAdminUserUseAI is true the cap is Visible, so prompts marked Hidden are left
            // out. Otherwise the cap is Hidden, which takes in every visibility.
            var maximumVisibility = CAIAuthenticationService.CanAdminUserUseAI ? AIVisibilityType.Visible : AIVisibilityType.Hidden;
            // Without the admin edit license only predetermined prompts are fetched.
            var onlyPredeterminedPrompts = !CAIAuthenticationService.HasAdminEditLicense;
            var models = Handler.GetAll(maximumVisibility, onlyPredeterminedPrompts);

            return new AIPromptsDTO
            {
                Prompts = models.Select(p => p.ToDTO()).ToList()
            };
        }

        public AIPromptsDTO GetAdminPrompts()
        {
            CAIAuthenticationService.ValidateAdminAccessToCAI();

            // Hidden, the highest level, returns prompts of every visibility to administrators.
            var models = Handler.GetAll(AIVisibilityType.Hidden, !CAIAuthenticationService.CanAdminUserEditPrompts);

            return new AIPromptsDTO
            {
                Prompts = models.Select(p => p.ToDTO()).ToList()
            };
        }

        public AIPromptsDTO CreatePrompt(CAICreatePromptArgs args)
        {
            CAIAuthenticationService.ValidateAdminEditAccessToCAI();
            // Validation runs before the model is built, so a missing or duplicate external id, a
            // duplicate title or prompt text the merger rejects throws before anything is stored
            // or logged.
            ValidateArgs(args);

            var model = new CAIPrompt(args);
            Handler.Create(model);

            // The log entry is built from args after Handler.Create, so if Create throws, no log
            // is written.
            var eventLogArgs = new CAIPromptEventLogArgs(args.Prompt, args.ExternalId, args.ContextType, CAIPromptEventType.Created);
            LogHandler.Create(new CAIPromptEventLog(eventLogArgs));

            // Returns the whole refreshed admin list, not just the new prompt.
            return GetAdminPrompts();
        }

        public AIPromptsDTO UpdatePrompt(CAIUpdatePromptArgs args)
        {
            CAIAuthenticationService.ValidateAdminEditAccessToCAI();
            ValidateArgs(args);
            // Unknown ids and standard prompts throw here, so only custom prompts reach Update.
            var model = ValidateExistingCustomPrompt(args.Id);
            var oldPrompt = model.Prompt;

            model.Update(args);
            Handler.Update(model);

            // The old text is read from the model before Update, so the log holds both the
            // previous and the new values.
            var eventLogArgs = new CAIPromptEventUpdatedLogArgs(oldPrompt, args.Prompt, args.ExternalId, args.ContextType);
            LogHandler.Create(new CAIPromptEventLog(eventLogArgs));

            // Visibility is read after model.Update(args), so the event depends on the prompt's
            // state after the change.
            if (model.Visibility.IsVisible())
            {
                PrivaVia.Utility.DomainEvents.Raise(new CAIPromptsUpdatedDomainEvent());
            }

            return GetAdminPrompts();
        }

        public AIPromptsDTO DeletePrompts(AIDeletePromptsArgs deleteArgs)
        {
            CAIAuthenticationService.ValidateAdminEditAccessToCAI();
            // This flag is gathered across the loop so that at most one domain event is raised for
            // the batch. For example, deleting three prompts of which one is visible raises one
            // event.
            var anyPromptVisible = false;

            foreach (var deleteArg in deleteArgs.Prompts)
            {
                // Each id is checked inside the loop, so a missing or standard prompt throws after
                // the earlier prompts in the batch were already deleted and logged.
                var model = ValidateExistingCustomPrompt(deleteArg.Id);

                anyPromptVisible |= model.Visibility.IsVisible();

                Handler.Delete(model.Id);

                // The log takes its values from the model, read before Delete, because the delete
                // args carry only the id.
                var eventLogArgs = new CAIPromptEventLogArgs(model.Prompt, model.ExternalId, model.ContextType, CAIPromptEventType.Deleted);
                LogHandler.Create(new CAIPromptEventLog(eventLogArgs));
            }

            if (anyPromptVisible)
            {
                PrivaVia.Utility.DomainEvents.Raise(new CAIPromptsUpdatedDomainEvent());
            }

            return GetAdminPrompts();
        }

        /// <summary>
        /// A new prompt has no id yet, so -1 is passed to the uniqueness checks, while updates pass
        /// args.Id.
        /// </summary>
        private void ValidateArgs(CAICreatePromptArgs args) => ValidateArgs(args, -1);

        /// <summary>
        /// CAIUpdatePromptArgs is passed where CAICreatePromptArgs is expected, so it derives from
        /// that type.
        /// </summary>
        private void ValidateArgs(CAIUpdatePromptArgs args) => ValidateArgs(args, args.Id);
        
        private void ValidateArgs(CAICreatePromptArgs args, long id)
        {
            // A null or empty external id fails before any database lookup.
            if (string.IsNullOrEmpty(args.ExternalId))
            {
                throw new ValidationException(_("Prompts must have an external id"));
            }

            if (Handler.IsExternalIdInUse(id, args.ExternalId))
            {
                throw new ValidationException(_("The external id '{0}' is already in use", args.ExternalId));
            }

            // Title uniqueness is checked together with the context type and group, as the message
            // states.
            if (Handler.IsTitleInUse(id, args.Title, args.ContextType, args.Group))
            {
                throw new ValidationException(_("The title '{0}' is already in use with the type '{1}' and the group '{2}'", args.Title, args.ContextType, args.Group));
            }

            // The merger checks the prompt text against the context type, and its error text
            // becomes the exception message.
            if (!new CAIPromptMerger(args.Prompt).Validate(args.ContextType, out var error))
            {
                throw new ValidationException(error);
            }
        }

        /// <summary>
        /// Update and delete both use this, so neither can change a standard prompt.
        /// </summary>
        private CAIPrompt ValidateExistingCustomPrompt(long id)
        {
            var model = Handler.Get(id);

            if (model == null)
            {
                throw new ValidationException(_("Cannot find the requested prompt"));
            }

            if (model.IsStandard)
            {
                throw new ValidationException(_("Cannot make changes to a standard prompt"));
            }

            return model;
        }

        public AIPromptsDTO SetPromptsVisibility(AIPromptsVisibilityArgs args)
        {
            CAIAuthenticationService.ValidateAdminAccessToCAI();

            UpdatePromptsVisibility(args);

            return GetAdminPrompts();
        }

        /// <summary>
        /// Each prompt that is found is saved at once, and missing external ids are collected. With
        /// ids A (found) and B (missing), A is saved and then one ValidationException listing B is
        /// thrown. The domain event is raised only when every id was found.
        /// </summary>
        internal void UpdatePromptsVisibility(AIPromptsVisibilityArgs visibilityArgs)
        {
            var errors = new List<string>();

            foreach (var a in visibilityArgs.Prompts)
            {
                var model = Handler.Get(a.ExternalId);

                if (model == null)
                {
                    errors.Add(_("Cannot find prompt with the external id {0}", a.ExternalId));
                    continue;
                }

                model.UpdateVisibility(a);
                Handler.Update(model);
            }

            if (errors.Any())
            {
                var error = _("Could not update visibility for prompts due to the following errors:") + Environment.NewLine + string.Join(Environment.NewLine, errors);
                throw new ValidationException(error);
            }

            PrivaVia.Utility.DomainEvents.Raise(new CAIPromptsUpdatedDomainEvent());
        }

        public AIPromptsDTO ImportPrompts(CAIImportPromptsArgs args)
        {
            CAIAuthenticationService.ValidateAdminAccessToCAI();

            // Standard prompt visibility is always imported. Custom prompts are imported only when
            // the admin may edit prompts.
            ImportStandardPrompts(args.StandardPrompts);

            if (CAIAuthenticationService.CanAdminUserEditPrompts) 
            {
                ImportCustomPrompts(args.Prompts);
            }

            // The event is raised even when the import changed nothing.
            PrivaVia.Utility.DomainEvents.Raise(new CAIPromptsUpdatedDomainEvent());

            return GetAdminPrompts();
        }

        /// <summary>
        /// Unknown ids and ids that point to custom prompts are logged and skipped rather than
        /// thrown, so one bad entry does not stop the rest.
        /// </summary>
        private void ImportStandardPrompts(List<AIPromptVisibilityArgs> standardArgs)
        {
            foreach (var a in standardArgs)
            {
                var model = Handler.Get(a.ExternalId);

                if (model == null)
                {
                    Logger.Warn("Skipping import of standard prompt with externalId " + a.ExternalId + ", as it could not be found");
                    continue;
                }

                if (!model.IsStandard)
                {
                    Logger.Warn("Skipping import of standard prompt with externalId " + a.ExternalId + ", as the id refers to a non-standard prompt");
                    continue;
                }

                model.UpdateVisibility(a);
                Handler.Update(model);
            }
        }

        private void ImportCustomPrompts(List<CAICreatePromptArgs> customArgs)
        {
            // Custom import also needs the admin edit license on top of CanAdminUserEditPrompts.
            // Without it the list is ignored silently.
            if (!CAIAuthenticationService.HasAdminEditLicense) return;
            
            var errors = new List<string>();
            foreach (var a in customArgs)
            {
                // The external id decides the path: an id not yet stored is created, and a stored
                // one is updated under its existing Id.
                var model = Handler.Get(a.ExternalId);

                try
                {
                    if (model == null)
                    {
                        // CreatePrompt and UpdatePrompt repeat the edit-access check and
                        // validation for each entry. The admin list each one returns is discarded.
                        CreatePrompt(a);
                        continue;
                    }
                    
                    UpdatePrompt(new CAIUpdatePromptArgs(model.Id, a.ExternalId, a.Prompt, a.Title, a.Group, a.ContextType));
                }
                catch (Exception ex)
                {
                    // Errors are collected per entry so the rest of the batch still runs. An id
                    // that names a standard prompt ends up here, because UpdatePrompt rejects it.
                    // ex is formatted whole, so the exception type and stack trace are included.
                    errors.Add($"{a.ExternalId}: {ex}");
                }
            }

            if (errors.Any())
            {
                var error = _("Could not import prompts due to the following errors:") + Environment.NewLine + string.Join(Environment.NewLine, errors);
                throw new ValidationException(error);
            }
        }

        /// <summary>
        /// Brings the stored standard prompts of one context in line with the parsed list. Matches
        /// by external id are updated, parsed prompts with no match are created, and stored prompts
        /// left over are deleted. For example, stored A and B with parsed B and C give A deleted, B
        /// updated and C new.
        /// </summary>
        public void UpdateStandardPrompts(AIContextType contextType, List<CAIParsedPrompt> prompts, bool notify)
        {
            var existingPrompts = Handler.GetAllStandard(contextType);
            var newPrompts = new List<CAIPrompt>();
            var updatePrompts = new List<CAIPrompt>();

            foreach (var prompt in prompts)
            {
                var existingPrompt = existingPrompts.FirstOrDefault(e => e.ExternalId == prompt.ExternalId);
                if (existingPrompt == null)
                {
                    newPrompts.Add(new CAIPrompt(prompt, contextType));
                    continue;
                }

                // Removing the match here leaves in existingPrompts only the prompts that are
                // missing from the parsed list, and those are the ones deleted below.
                updatePrompts.Add(existingPrompt.Update(prompt));
                existingPrompts.Remove(existingPrompt);
            }

            Logger.Info($"Standard prompts updated for {contextType} with {existingPrompts.Count} deleted, {updatePrompts.Count} updated and {newPrompts.Count} new prompts");

            Handler.Delete(existingPrompts.Select(p => p.ExternalId).ToList());
            newPrompts.ForEach(p => Handler.Create(p));
            updatePrompts.ForEach(p => Handler.Update(p));

            if (notify)
            {
                PrivaVia.Utility.DomainEvents.Raise(new CAIPromptsUpdatedDomainEvent());
            }
        }

        /// <summary>
        /// Deletes by external id alone, with no context type, and raises the event every time.
        /// </summary>
        public void DeleteStandardPrompts(List<CAIParsedPrompt> prompts)
        {
            Handler.Delete(prompts.Select(p => p.ExternalId).ToList());
            PrivaVia.Utility.DomainEvents.Raise(new CAIPromptsUpdatedDomainEvent());
        }
    }
}
