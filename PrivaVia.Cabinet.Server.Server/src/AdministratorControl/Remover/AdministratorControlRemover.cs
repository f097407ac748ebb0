/*
 * Base class for removing the administrator-approval template from items; subclasses supply the
 * delayed action type, the dialog texts and the serialized arguments. Both public methods keep
 * only the items whose ids are in args.Ids, and stop if none match. If no approval process exists
 * for AdministratorControlChanges, the matched items are deleted at once. Otherwise the template
 * must exist with an approver document on every step, and all matched ids must be confirmed. The
 * delayed variant then deletes the items. The other starts an approval process on a new dossier,
 * logs a started event per item and saves the removal as a delayed action keyed to that process.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PrivaVia.Cabinet.Server.Server.AdministratorControl.EventLog;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess;
using PrivaVia.Cabinet.Server.Server.DelayedActions;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.Functional;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Utility;
using PrivaVia.Linq;
using static System.String;
using static PrivaVia.Utility.HtmlUtil;

namespace PrivaVia.Cabinet.Server.Server.AdministratorControl.Remover;

internal abstract class AdministratorControlRemover<ItemDelayedActionArgs>(IAdministrationControlHandler handler)
    where ItemDelayedActionArgs : DelayedActionArgs
{
    /// <summary>
    /// The delayed action type for the item.
    /// </summary>
    protected abstract DelayedActionType DelayedActionType { get; }

    /// <summary>
    /// The caption of the popup window when removing a single selected item.
    /// </summary>
    protected abstract string SingleSelectRemoveCaption { get; }

    /// <summary>
    /// The message of the popup window when removing a single selected item.
    /// </summary>
    protected abstract string SingleSelectRemoveMessage { get; }

    /// <summary>
    /// The caption of the popup window when removing multiple selected items.
    /// </summary>
    protected abstract string MultiSelectRemoveCaption { get; }

    /// <summary>
    /// The message of the popup window when removing multiple selected items.
    /// </summary>
    protected abstract string MultiSelectRemoveMessage { get; }

    /// <summary>
    /// Builds the subclass-specific arguments that SaveDelayedAction serializes and stores against
    /// the new approval process.
    /// </summary>
    protected abstract ItemDelayedActionArgs CreatedDelayedActionRemoveActionArgs(IRemoveAdministratorApprovalTemplateForIdsArgs args);

    /// <summary>
    /// Localizes a text and fills its {0}-style placeholders with the extra arguments, as used for
    /// the dialog texts below.
    /// </summary>
    protected static LocalizeFormatDelegate _ { get; } = FileLocalizer.Default.Localize;

    private static ILog Logger => LogManager.GetLogger(typeof(AdministratorControlRemover<ItemDelayedActionArgs>));

    protected ApprovalProcessTemplateHandler ApprovalProcessTemplateHandler { get; } = new();

    protected AdministratorControlApprovalProcessHandler AdministratorControlApprovalProcessHandler { get; } = new();

    /// <summary>
    /// Resolved from the container on every access rather than cached.
    /// </summary>
    public static ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();

    protected static ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;

    protected static EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;

    /// <summary>
    /// A new service instance is created on each access, so the create and start calls in
    /// StartApprovalProcessFromTemplate use separate instances.
    /// </summary>
    protected ApprovalProcessService ApprovalProcessService => new();

    protected IAdministrationControlHandler Handler { get; } = handler;

    /// <summary>
    /// Remove items under administration control. The removal will only be performed if the administration control approval process changes.
    /// </summary>
    /// <param name="args"></param>
    public void DelayedRemoveItemsUnderAdministrationControlTemplateControl(IRemoveAdministratorApprovalTemplateForIdsArgs args, IEnumerable<IUnderAdministratorControl> items)
    {
        // Items outside args.Ids are ignored, and ids in args.Ids with no matching item are
        // dropped silently.
        var affectedItems = items.Where(item => args.Ids.Contains(item.Id)).ToList();

        if (affectedItems.None())
        {
            return;
        }

        // A null result means no approval is required for administrator control changes.
        var adminControlApprovalProcess = AdministratorControlApprovalProcessHandler.GetFromControlArea(ControlAreaType.AdministratorControlChanges);

        if (adminControlApprovalProcess == null)
        {
            // Remove directly since there are no integrity steps set.
            Handler.Delete(affectedItems.Select(u => u.Id));
        }
        else
        {
            // This means the entire set of integrity rule are approved or confirmed, then remove the ones set in args.Ids
            var template = ValidateApprovalProcessTemplateThrows(adminControlApprovalProcess.ApprovalProcessTemplateId);
            // Throws if any matched id is missing from args.ConfirmedIds, so nothing is deleted
            // until the caller confirms every affected id.
            ValidateNoUnconfirmedIds(args, template.Name, items.Select(item => item.Id), affectedItems.Select(item => item.Id).ToList());

            // Deletes only the matched ids, as in the branch above.
            Handler.Delete(affectedItems.Select(u => u.Id));
        }
    }

    /// <summary>
    /// This will start a new admin approval process if any item or any selected item is under administration control.
    /// </summary>
    /// <param name="args"></param>
    public void RemoveItemsUnderAdministrationTemplateControl(IRemoveAdministratorApprovalTemplateForIdsArgs args, IEnumerable<IUnderAdministratorControl> items)
    {
        var affectedItems = items.Where(item => args.Ids.Contains(item.Id)).ToList();

        if (affectedItems.None())
        {
            Logger.Info("No affected items");

            return;
        }

        var adminControlApprovalProcess = AdministratorControlApprovalProcessHandler.GetFromControlArea(ControlAreaType.AdministratorControlChanges);

        if (adminControlApprovalProcess == null)
        {
            Logger.Info("No existing aprpoval found");

            // Remove directly since there are no integrity steps set.
            Handler.Delete(affectedItems.Select(u => u.Id));

            return;
        }

        // Throws before any dossier, process or log is created when the template is missing or has
        // a step without an approver document.
        var template = ValidateApprovalProcessTemplateThrows(adminControlApprovalProcess.ApprovalProcessTemplateId);
        ValidateNoUnconfirmedIds(args, template.Name, items.Select(item => item.Id), affectedItems.Select(item => item.Id).ToList());

        var (dossierTitle, approvalDocumentText) = CreateRemoveItemsAdministrationTemplateApprovalTexts(affectedItems);

        // The new process id is needed for both the event logs and the delayed action, so the
        // process must be started before either is written.
        var (newApprovalProcessId, dossierNodeId) = StartApprovalProcessFromTemplate(adminControlApprovalProcess.ApprovalProcessTemplateId, dossierTitle, approvalDocumentText, args.StartApprovalWithInactiveConfirmed);

        foreach (var item in affectedItems)
        {
            // One started event per affected item records the item's current template alongside
            // the admin process that must approve its removal.
            var log = new EntityAndTemplateActionApprovalTemplateStartedEventLog(item.GetRemoveEventLogType(), item.GetItemId(), item.GetItemName(), item.ApprovalProcessTemplateId, item.ApprovalTemplateName, CurrentUserInformation.CurrentUserId, CurrentUserInfo.Username, newApprovalProcessId, dossierNodeId, dossierTitle, adminControlApprovalProcess.ApprovalProcessTemplateId, adminControlApprovalProcess.ApprovalProcessTemplateName);
            log.CreateInDatabase();
        }

        // Nothing is deleted in this method; the removal is stored as a delayed action tied to the
        // new process.
        var delayedAction = CreatedDelayedActionRemoveActionArgs(args);

        SaveDelayedAction(delayedAction, newApprovalProcessId);
    }

    private ApprovalProcessTemplate ValidateApprovalProcessTemplateThrows(long approvalTemplateId)
    {
        // A null result is logged with the id and reported as a missing resource.
        var approvalTemplate = ApprovalProcessTemplateHandler.GetRecursiveNullable(approvalTemplateId);

        if (approvalTemplate.IsNull())
        {
            Logger.Warn($"Cannot find approval process template with id '{approvalTemplateId}'.");

            throw new MissingResourceException(@_("The approval process template could not be found."));
        }

        // The template is invalid if it has no steps, if a step has no approver templates, or if
        // any approver template has no Doc_Id value.
        if (ApprovalProcessTemplateStepsIsInvalid(approvalTemplate))
        {
            throw new ValidationException(@_("The approval process template must have an approver at each step."));
        }

        return approvalTemplate;
    }

    // we must have a coAproove at place to start the apprvoal process from a administrative approval
    private bool ApprovalProcessTemplateStepsIsInvalid(ApprovalProcessTemplate approvalTemplate) => approvalTemplate.StepTemplates.IsNullOrEmpty() || approvalTemplate.StepTemplates.Any(st => st.ApproverTemplates.IsNullOrEmpty() || st.ApproverTemplates.Any(at => !at.Doc_Id.HasValue));

    /// <summary>
    /// With one affected item, the caption names that item, and the message names the admin user,
    /// the item's current template and the item. With several items, the caption takes no arguments
    /// and the message lists all item names joined by ', ', e.g. 'Unit A, Unit B'.
    /// </summary>
    protected (string DossierTitle, string ApprovalDocumentText) CreateRemoveItemsAdministrationTemplateApprovalTexts(IEnumerable<IUnderAdministratorControl> affectedItems)
    {
        var singleSelect = affectedItems.One();
        var userName = CurrentUserInfo.Username;

        string dossierTitle;
        var approvalDocumentText = Empty;

        if (singleSelect)
        {
            var affectedItem = affectedItems.First();
            dossierTitle = @_(SingleSelectRemoveCaption, affectedItem.GetItemName());
            approvalDocumentText = @_(SingleSelectRemoveMessage, userName, affectedItem.ApprovalTemplateName, affectedItem.GetItemName());
        }
        else
        {
            dossierTitle = @_(MultiSelectRemoveCaption);
            approvalDocumentText = @_(MultiSelectRemoveMessage, userName, Join(", ", affectedItems.Select(item => item.GetItemName())));
        }

        return (dossierTitle, approvalDocumentText);
    }

    /// <summary>
    /// Example: items {1,2,3}, args.Ids {2,3} and ConfirmedIds {2} give affected ids {2,3} and
    /// unconfirmed ids {3}. The exception then carries all of args.Ids plus [3] for the caller to
    /// confirm.
    /// </summary>
    private void ValidateNoUnconfirmedIds(IRemoveAdministratorApprovalTemplateForIdsArgs args, string ExistingTemplateName, IEnumerable<int> ids, List<int> affectedIds)
    {
        // The query is deferred, so it is evaluated once by None and again by ToList when the
        // exception is built.
        var unconfirmedIds = ids.Where(id => !args.ConfirmedIds.Contains(id) && affectedIds.Exists(aId => id == aId));

        if (unconfirmedIds.None())
        {
            return;
        }

        var exceptionUserMessage = @_("The action requires administrator approval");
        var exceptionUserDescription = @_("This action requires administrator approval. This means that it will only come into force once it has been finally approved. The admin approval will follow the template {0}", ExistingTemplateName);

        throw new RemoveAdministratorApprovalTemplateForIdsException(exceptionUserDescription, exceptionUserMessage, args.Ids, unconfirmedIds.ToList());
    }

    private (long approvalProcessId, long dossierNodeId) StartApprovalProcessFromTemplate(long approvalProcessTemplateId, string dossierTitle, string approvalDocumentText, bool startWithInactiveConfirmed)
    {
        // The dossier is created first because its node id is part of the process creation
        // arguments.
        var dossierNodeId = new F2DossierHandler().CreateBasicDossier(CurrentUserInfo, dossierTitle, Empty, true);
        // The process is created as immutable, and the approval document text is passed after
        // conversion to HTML.
        var approvalProcessDTO = ApprovalProcessService.CreateApprovalProcess(new CreateApprovalProcessArgs
        {
            ApprovalProcessTemplate_Id = approvalProcessTemplateId,
            DossierNodeId = dossierNodeId,
            IsImmutable = true
        }, false, ConvertTextToHtml(approvalDocumentText));
        // Starting needs the id returned by creation, so the two calls must stay in this order.
        ApprovalProcessService.StartApprovalProcess(new StartApprovalProcessArgs { ApprovalProcessId = approvalProcessDTO.ApprovalProcessId, Confirmed = startWithInactiveConfirmed });

        return (approvalProcessDTO.ApprovalProcessId, dossierNodeId);
    }

    // we do it this way rather than serializing before, because we don't have the approvalProcessId at the time when we do the other serialization.
    private void SaveDelayedAction(ItemDelayedActionArgs delayedAction, long approvalProcessId)
    {
        var builder = new StringBuilder();
        using (TextWriter writer = new StringWriter(builder))
        {
            // The XML text written to builder is read while the writer is still in scope, then
            // stored with the process id and the subclass's DelayedActionType.
            XmlSerializerSingleton<ItemDelayedActionArgs>.Serialize(writer, delayedAction);
            var delayedActionString = builder.ToString();

            var delayedActionToBeApprovedHandler = new DelayedActionToBeApprovedHandler();
            delayedActionToBeApprovedHandler.Create(new DelayedActionToBeApproved(approvalProcessId, DelayedActionType, delayedActionString));
        }
    }
}
