/*
 * Routes administrator changes that fall under approval control through approval processes, and
 * maintains which units, roles, privileges and control areas are under that control. Each
 * ...ThroughApproval method validates the governing template, creates a dossier, and starts an
 * approval process on it. It then writes a 'started' event log and stores its arguments,
 * serialized to XML, as a delayed action keyed by the approval process id. When an approval
 * process is approved, Handle finds that delayed action by the id and executes it. The
 * configuration and query methods first check the license and the administrator privilege, and
 * control state is read again from the handlers on each property access rather than cached.
 */
using Castle.Windsor;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess.DomainEvents;
using PrivaVia.Cabinet.Server.Server.AdministratorControl.EventLog;
using PrivaVia.Cabinet.Server.Server.DelayedActions;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.Impersonation;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Cabinet.Server.Server.SecurityGroups;
using PrivaVia.Cabinet.Server.Server.Users;
using PrivaVia.Cabinet.Server.Server.AdministratorControl.Remover;
using PrivaVia.ErrorHandling;
using PrivaVia.Functional;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.EventLog;
using PrivaVia.Product.F2.Common.ErrorHandling;
using PrivaVia.Product.F2.Common.Impersonation;
using PrivaVia.Product.F2.Common.License;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Product.F2.Common.SecurityGroups;
using PrivaVia.Product.F2.Common.UserInteraction;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PrivaVia.Linq;

namespace PrivaVia.Cabinet.Server.Server.AdministratorControl {

    public sealed partial class AdministratorControlService : IDomainEventHandler<ApprovalProcessApprovedDomainEvent> {

        /// <summary>
        /// Localizer shorthand, called as _(text, args...). Every user-facing message, exception
        /// text and dossier text below goes through it, with {0}-style placeholders filled from the
        /// extra arguments in order.
        /// </summary>
        private static LocalizeFormatDelegate _ => FileLocalizer.Default.Localize;

        /// <summary>
        /// The logger is fetched from LogManager on every access rather than held in a field. The
        /// methods below use it to record the offending id in the server log before throwing a
        /// user-facing exception.
        /// </summary>
        private static ILog Logger => LogManager.GetLogger(typeof(AdministratorControlService));

        /// <summary>
        /// Resolved from the container on each access, so every check reads the license as it
        /// stands at that moment rather than when this service was built.
        /// </summary>
        private static ILicenseService LicenseService => ObjectContainer.PrivaViaInstance.Resolve<ILicenseService>();
        /// <summary>
        /// True only when the user administration control part of the license is active.
        /// ValidateLicense throws AccessDeniedException when it is false.
        /// </summary>
        private static bool HasLicense => LicenseService.LicenseInformation.UserAdministrationControlLicensed;
        /// <summary>
        /// CurrentUserInformation and CurrentUserInfo below are derived from this service on every
        /// access. They supply the acting user's id and username, which are written into every
        /// event log and approval text, and the authority id used to list templates.
        /// </summary>
        public ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
        ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
        EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;
        IEsdhOrganizationHandler EsdhOrganizationHandler => ObjectContainer.PrivaViaInstance.Resolve<IEsdhOrganizationHandler>();
        /// <summary>
        /// Expression-bodied, so each access constructs a new ApprovalProcessService. In
        /// StartApprovalProcessFromTemplate, creating and starting a process therefore go through
        /// two separate instances, linked only by the process id passed between them.
        /// </summary>
        ApprovalProcessService ApprovalProcessService => new ApprovalProcessService();
        /// <summary>
        /// The handlers from here on are get-only auto-properties with initializers. Each service
        /// instance creates them once and reuses them for all its calls, unlike
        /// ApprovalProcessService just above.
        /// </summary>
        ApprovalProcessTemplateHandler ApprovalProcessTemplateHandler { get; } = new ApprovalProcessTemplateHandler();
        AdministratorControlApprovalProcessHandler AdministratorControlApprovalProcessHandler { get; } = new AdministratorControlApprovalProcessHandler();
        UnitUnderAdministratorControlHandler UnitUnderAdministratorControlHandler { get; } = new UnitUnderAdministratorControlHandler();
        RoleUnderAdministratorControlHandler RoleUnderAdministratorControlHandler { get; } = new RoleUnderAdministratorControlHandler();
        PrivilegeUnderAdministratorControlHandler PrivilegeUnderAdministratorControlHandler { get; } = new PrivilegeUnderAdministratorControlHandler();
        /// <summary>
        /// Stores the serialized action for an approval process and looks it up by process id.
        /// Handle depends on this link to execute the action once the process is approved.
        /// </summary>
        DelayedActionToBeApprovedHandler DelayedActionToBeApprovedHandler { get; } = new DelayedActionToBeApprovedHandler();
        /// <summary>
        /// Finds the 'started' event log of an approval process, so that cancel, resume and delete
        /// logs can refer back to the original request.
        /// </summary>
        AdministratorApprovalActionEventLogHandler AdministratorApprovalActionEventLogHandler { get; } = new AdministratorApprovalActionEventLogHandler();

        #region CreateImpersonationThroughApproval
        /// <summary>
        /// Requests that one user may act on behalf of another, gated by the on-behalf-of control
        /// template. Both users are resolved to a doc id and a display name, and then the approval
        /// is started and its start is logged. The request is stored as a CreateOnBehalfOf delayed
        /// action. Returns the new approval process id so the caller can follow the approval.
        /// </summary>
        public long CreateImpersonationThroughApproval(CreateImpersonationArgs args) {
            int? userDocId;
            string userDocName;
            // A user given by UserId is looked up in the party registry as the acting user sees
            // it. Any other id type is treated as a staff id and read through UserHandler. Both
            // branches yield the doc id and the title shown in logs and approval texts.
            if (args.User.IdType == UserIdentification.IdEnumType.UserId) {
                var party = EsdhPartyHandler.GetPartyFromPartyRegistry(args.User.UserId, CurrentUserInfo);
                userDocId = party.DocId;
                userDocName = party.DisplayTitle;
            } else {
                var user = UserHandler.GetUser(args.User.StaffId);
                userDocId = user.Id;
                userDocName = user.DocTitle;
            }

            int? onBehalfOfDocId;
            string onBehalfOfDocName;
            // Same resolution as above, for the user being acted on behalf of. The two names reach
            // the dossier title and approval text in the order user, then on-behalf-of user.
            if (args.OnBehalfOfUser.IdType == UserIdentification.IdEnumType.UserId) {
                var party = EsdhPartyHandler.GetPartyFromPartyRegistry(args.OnBehalfOfUser.UserId, CurrentUserInfo);
                onBehalfOfDocId = party.DocId;
                onBehalfOfDocName = party.DisplayTitle;
            } else {
                var user = UserHandler.GetUser(args.OnBehalfOfUser.StaffId);
                onBehalfOfDocId = user.Id;
                onBehalfOfDocName = user.DocTitle;
            }




            // The approval is started before anything is logged or stored, so that the approval
            // process id and dossier id it returns can go into the event log and serve as the
            // delayed action key.
            var (templateId, templateName, approvalProcessId, dossierId, documentText) = ValidateAndStartApprovalForOnBehalfOfCreation(userDocName, onBehalfOfDocName, args.StartApprovalWithInactiveConfirmed);

            // Records the request with both users, the acting user, the dossier, the dossier title
            // and the governing template. The cancel, resume and delete logs later look this entry
            // up by approval process id.
            new UserToUserActionApprovalTemplateStartedEventLog(EventLogDTO.EventLogTypes.CreateImpersonation_ApprovalStarted, userDocId, userDocName, onBehalfOfDocId, onBehalfOfDocName, CurrentUserInformation.CurrentUserId, CurrentUserInfo.Username, approvalProcessId, dossierId, documentText, templateId, templateName).CreateInDatabase();

            // Built from the current user information and the original request args. This object
            // is what gets serialized and later handed back to DelayedCreateOnBehalfOf.
            var delayedActionArgs = new DelayedActionCreateImpersonationArgs(CurrentUserInformation, args);

            // Serializes the args to XML in memory. The StringWriter appends into the
            // StringBuilder, and the text is read out while the writer is still open. Every
            // ...ThroughApproval method repeats this pattern with its own args type.
            var xmlActionArgs = new StringBuilder();
            using (TextWriter stringWriter = new StringWriter(xmlActionArgs))
            {
                XmlSerializerSingleton<DelayedActionCreateImpersonationArgs>.Serialize(stringWriter, delayedActionArgs);

                var xmlArgsAsString = xmlActionArgs.ToString();
                // Stored under the approval process id and tagged CreateOnBehalfOf, which lets
                // Handle pick the action to run with this XML once the process is approved. If
                // this step throws, the approval process started above has no delayed action, and
                // Handle returns without acting on its approval.
                DelayedActionToBeApprovedHandler.Create(new DelayedActionToBeApproved(approvalProcessId, DelayedActionType.CreateOnBehalfOf, xmlArgsAsString));
            }

            return approvalProcessId;
        }
        #endregion

        #region DeleteApprovalProcessTemplateThroughApproval
        /// <summary>
        /// Deleting an approval template that is in use needs approval under the 'template for
        /// changes', meaning the AdministratorControlChanges area. The deletion itself is stored as
        /// a DeleteApprovalTemplateInUse delayed action and runs only after final approval.
        /// </summary>
        public void DeleteApprovalProcessTemplateThroughApproval(DeleteTemplateArgs args)
        {

            // Throws before any dossier is created if the template to delete is missing, has a
            // step without approvers, or if no 'template for changes' is set.
            var (approvalProcessId, templateName, dossierId, documentText) = ValidateAndStartApprovalForApprovalTemplateDelete(args.Template_Id, args.StartApprovalWithInactiveConfirmed);

            // The last two arguments name the governing 'template for changes', read again from
            // the control area. The validation call above has already thrown if that area was
            // unset.
            new TemplateActionApprovalTemplateStartedEventLog(EventLogDTO.EventLogTypes.DeleteAdministratorApprovalTemplate_ApprovalStarted, args.Template_Id, templateName, CurrentUserInformation.CurrentUserId, CurrentUserInfo.Username, approvalProcessId, dossierId, documentText, AdministratorControlChangesApproval.ApprovalProcessTemplateId, AdministratorControlChangesApproval.ApprovalProcessTemplateName).CreateInDatabase();

            // Carries the acting user's context together with the delete request, for replay after
            // approval.
            var delayedActionArgs = new DelayedActionDeleteApprovalTemplateInUseArgs(CurrentUserInformation, args);

            var xmlActionArgs = new StringBuilder();
            using (TextWriter stringWriter = new StringWriter(xmlActionArgs))
            {
                XmlSerializerSingleton<DelayedActionDeleteApprovalTemplateInUseArgs>.Serialize(stringWriter, delayedActionArgs);

                var xmlArgsAsString = xmlActionArgs.ToString();
                DelayedActionToBeApprovedHandler.Create(new DelayedActionToBeApproved(approvalProcessId, DelayedActionType.DeleteApprovalTemplateInUse, xmlArgsAsString));
            }
        }
        #endregion

        #region UpdateApprovalProcessTemplateThroughApproval
        /// <summary>
        /// Same flow as the delete variant. The stored action carries the design-mode changes, to
        /// be applied to the template after approval.
        /// </summary>
        public void UpdateApprovalProcessTemplateThroughApproval(SaveDesignModeChangesToProcessArgs args)
        {

            var (approvalProcessId, templateName, dossierId, documentText) = ValidateAndStartApprovalForApprovalTemplateChange(args.ApprovalTemplateId, args.StartApprovalWithInactiveConfirmed);

            // ApprovalTemplateId cannot be null here, because the validation call above throws
            // through Condition.Requires(...).IsNotNull() when it is.
            new TemplateActionApprovalTemplateStartedEventLog(EventLogDTO.EventLogTypes.UpdateAdministratorApprovalTemplate_ApprovalStarted, args.ApprovalTemplateId.Value, templateName, CurrentUserInformation.CurrentUserId, CurrentUserInfo.Username, approvalProcessId, dossierId, documentText, AdministratorControlChangesApproval.ApprovalProcessTemplateId, AdministratorControlChangesApproval.ApprovalProcessTemplateName).CreateInDatabase();

            // Wraps the design-mode changes with the acting user's context, so they can be applied
            // unchanged once approved.
            var delayedActionArgs = new DelayedActionUpdateApprovalTemplateInUseArgs(CurrentUserInformation, args);

            var xmlActionArgs = new StringBuilder();
            using (TextWriter stringWriter = new StringWriter(xmlActionArgs))
            {
                XmlSerializerSingleton<DelayedActionUpdateApprovalTemplateInUseArgs>.Serialize(stringWriter, delayedActionArgs);

                var xmlArgsAsString = xmlActionArgs.ToString();
                DelayedActionToBeApprovedHandler.Create(new DelayedActionToBeApproved(approvalProcessId, DelayedActionType.UpdateApprovalTemplateInUse, xmlArgsAsString));
            }
        }
        #endregion

        #region CreateSecurityGroupThroughApproval
        /// <summary>
        /// Creating a security group whose role is to get a controlled privilege needs approval.
        /// The trust does not exist yet, so passing isForSecurityGroup as true lets validation pass
        /// without a trust code, and the dossier texts use ToBeCreatedTrustName.
        /// </summary>
        public void CreateSecurityGroupThroughApproval(CreateSecurityGroupThroughApprovalArgs args)
        {
            var (templateId, templateName, approvalProcessId, dossierId, documentText) = ValidateAndStartApprovalForControlledPrivilege(args.ControlledPrivilege, args.StartApprovalWithInactiveConfirmed, true, args.ToBeCreatedTrustName);
            // The trust id and group id are logged as null because neither exists until the
            // delayed action runs. The names come from the request args.
            new PrivilegeActionApprovalTemplateStartedEventLog(EventLogDTO.EventLogTypes.CreateSecurityGroup_ApprovalStarted, args.ControlledPrivilege.PrivilegeType, null, args.ToBeCreatedTrustName, null, args.SecurityGroupTitle, CurrentUserInformation.CurrentUserId, CurrentUserInfo.Username, approvalProcessId, dossierId, documentText, templateId, templateName).CreateInDatabase();

            // The whole security group request is kept, so the group can be created with the same
            // data after approval.
            var delayedActionArgs = new DelayedActionCreateSecurityGroupArgs(CurrentUserInformation, args);

            var xmlActionArgs = new StringBuilder();
            using (TextWriter stringWriter = new StringWriter(xmlActionArgs))
            {
                XmlSerializerSingleton<DelayedActionCreateSecurityGroupArgs>.Serialize(stringWriter, delayedActionArgs);

                var xmlArgsAsString = xmlActionArgs.ToString();
                DelayedActionToBeApprovedHandler.Create(new DelayedActionToBeApproved(approvalProcessId, DelayedActionType.CreateSecurityGroup, xmlArgsAsString));
            }
        }
        #endregion

        #region CreateRolePrivilegeThroughApproval
        /// <summary>
        /// Adds a controlled privilege to an existing role. Unlike the security group case, the
        /// role's trust code must exist or validation throws. Returns the approval process id.
        /// </summary>
        public long CreateRolePrivilegeThroughApproval(RolePrivilege privilege, bool startApprovalWithInactiveConfirmed)
        {
            var (templateId, templateName, approvalProcessId, dossierId, documentText) = ValidateAndStartApprovalForControlledPrivilege(privilege, startApprovalWithInactiveConfirmed);

            new PrivilegeActionApprovalTemplateStartedEventLog(EventLogDTO.EventLogTypes.CreateRolePrivilege_ApprovalStarted, privilege.PrivilegeType, privilege.TrustId, privilege.TrustName, privilege.GroupId, privilege.GroupName, CurrentUserInformation.CurrentUserId, CurrentUserInfo.Username, approvalProcessId, dossierId, documentText, templateId, templateName).CreateInDatabase();

            // Only the privilege and the acting user's context are stored; the trust and group ids
            // inside the privilege are what the replay will use.
            var delayedActionArgs = new DelayedActionCreateRolePrivilegeArgs(CurrentUserInformation, privilege);

            var xmlActionArgs = new StringBuilder();
            using (TextWriter stringWriter = new StringWriter(xmlActionArgs))
            {
                XmlSerializerSingleton<DelayedActionCreateRolePrivilegeArgs>.Serialize(stringWriter, delayedActionArgs);

                var xmlArgsAsString = xmlActionArgs.ToString();
                DelayedActionToBeApprovedHandler.Create(new DelayedActionToBeApproved(approvalProcessId, DelayedActionType.CreateRolePrivilege, xmlArgsAsString));
            }

            return approvalProcessId;
        }
        #endregion

        #region UpdateUserThroughApproval
        /// <summary>
        /// Updates a user when the change touches a role or unit under control. The governing
        /// template comes from controlledMembership. The full update, including memberships, login
        /// and the limited access flag, is stored for replay after approval. Returns the approval
        /// process id.
        /// </summary>
        public long UpdateUserThroughApproval(EsdhParty userAsParty, List<MembershipObject> memberships, string login, bool limitedUserAccess, ControlledMembership controlledMembership, bool startApprovalWithInactiveConfirmed)
        {
            // The same name is passed as both the title name and the text name, so the dossier
            // title and the approval text refer to the user identically.
            var (templateId, templateName, approvalProcessId, dossierId, documentText) = ValidateAndStartApprovalForControlledMembership(userAsParty.Name, userAsParty.Name, controlledMembership, startApprovalWithInactiveConfirmed);

            // Reads DocId.Value, so the party must already have a doc id here.
            // CreateUserThroughApproval passes the nullable DocId as it is.
            new UserActionApprovalTemplateStartedEventLog(EventLogDTO.EventLogTypes.UpdateUser_ApprovalStarted, userAsParty.DocId.Value, userAsParty.Name, controlledMembership.Membership.TrustCode, controlledMembership.Membership.TrustName, controlledMembership.Membership.OrgId, controlledMembership.Membership.OrganizationTitle, CurrentUserInformation.CurrentUserId, CurrentUserInfo.Username, approvalProcessId, dossierId, documentText, templateId, templateName).CreateInDatabase();

            // Bundles every part of the update with the acting user's context; none of it is
            // applied until the delayed action runs.
            var delayedActionArgs = new DelayedActionUpdateUserArgs(CurrentUserInformation, userAsParty, memberships, login, limitedUserAccess, controlledMembership);

            var xmlActionArgs = new StringBuilder();
            using (TextWriter stringWriter = new StringWriter(xmlActionArgs))
            {
                XmlSerializerSingleton<DelayedActionUpdateUserArgs>.Serialize(stringWriter, delayedActionArgs);

                var xmlArgsAsString = xmlActionArgs.ToString();
                DelayedActionToBeApprovedHandler.Create(new DelayedActionToBeApproved(approvalProcessId, DelayedActionType.UpdateUser, xmlArgsAsString));
            }

            return approvalProcessId;
        }
        #endregion

        #region CreateUserThroughApproval
        /// <summary>
        /// Same flow as UpdateUserThroughApproval, using the CreateUser event and action type.
        /// Nothing is returned to the caller.
        /// </summary>
        public void CreateUserThroughApproval(EsdhParty userAsParty, List<MembershipObject> memberships, string login, bool limitedUserAccess, ControlledMembership controlledMembership, bool startApprovalWithInactiveConfirmed)
        {
            var (templateId, templateName, approvalProcessId, dossierId, documentText) = ValidateAndStartApprovalForControlledMembership(userAsParty.Name, userAsParty.Name, controlledMembership, startApprovalWithInactiveConfirmed);

            new UserActionApprovalTemplateStartedEventLog(EventLogDTO.EventLogTypes.CreateUser_ApprovalStarted, userAsParty.DocId, userAsParty.Name, controlledMembership.Membership.TrustCode, controlledMembership.Membership.TrustName, controlledMembership.Membership.OrgId, controlledMembership.Membership.OrganizationTitle, CurrentUserInformation.CurrentUserId, CurrentUserInfo.Username, approvalProcessId, dossierId, documentText, templateId, templateName).CreateInDatabase();

            var delayedActionArgs = new DelayedActionCreateUserArgs(CurrentUserInformation, userAsParty, memberships, login, limitedUserAccess, controlledMembership);

            var xmlActionArgs = new StringBuilder();
            using (TextWriter stringWriter = new StringWriter(xmlActionArgs))
            {
                XmlSerializerSingleton<DelayedActionCreateUserArgs>.Serialize(stringWriter, delayedActionArgs);

                var xmlArgsAsString = xmlActionArgs.ToString();
                DelayedActionToBeApprovedHandler.Create(new DelayedActionToBeApproved(approvalProcessId, DelayedActionType.CreateUser, xmlArgsAsString));
            }
        }
        #endregion

        #region AddAndRemoveMembershipsThroughApproval
        /// <summary>
        /// When the user interaction is not yet confirmed, the membership change is first passed to
        /// MembershipService with no interaction args, and the approval is started only if that
        /// call returns. Once the interaction is confirmed, that call is skipped and the approval
        /// starts directly, with the governing template carried by ControlledMembership.
        /// </summary>
        public void AddAndRemoveMembershipsThroughApproval(AddAndRemoveMembershipsThroughApprovalArgs args, UserInteractionArgs userInteractionArgs)
        {
            if (!userInteractionArgs.Confirmed)
                new MembershipService().AddAndRemoveMembership(args.AddRoleToPartyArgs, null);

            // StartWithInactiveApproversConfirmed becomes the Confirmed flag when the approval
            // process is started.
            var (templateId, templateName, approvalProcessId, dossierId, documentText) = ValidateAndStartApprovalForControlledMembership(args.AddRoleToPartyArgs.Name, args.AddRoleToPartyArgs.Name, args.ControlledMembership, userInteractionArgs.StartWithInactiveApproversConfirmed);

            // Logged as UpdateUser_ApprovalStarted, the same event type as a full user update,
            // with the membership's trust and organization as the controlled target.
            new UserActionApprovalTemplateStartedEventLog(EventLogDTO.EventLogTypes.UpdateUser_ApprovalStarted, args.AddRoleToPartyArgs.DocId, args.AddRoleToPartyArgs.Name, args.ControlledMembership.Membership.TrustCode, args.ControlledMembership.Membership.TrustName, args.ControlledMembership.Membership.OrgId, args.ControlledMembership.Membership.OrganizationTitle, CurrentUserInformation.CurrentUserId, CurrentUserInfo.Username, approvalProcessId, dossierId, documentText, templateId, templateName).CreateInDatabase();

            var delayedActionArgs = new DelayedActionAddRoleArgs(args, CurrentUserInformation);

            var xmlActionArgs = new StringBuilder();
            using (TextWriter stringWriter = new StringWriter(xmlActionArgs))
            {
                XmlSerializerSingleton<DelayedActionAddRoleArgs>.Serialize(stringWriter, delayedActionArgs);

                var xmlArgsAsString = xmlActionArgs.ToString();
                // Uses a newly constructed handler instead of the DelayedActionToBeApprovedHandler
                // property. The row is still stored under approvalProcessId with the
                // AddAndRemoveMemberships type.
                new DelayedActionToBeApprovedHandler().Create(new DelayedActionToBeApproved(approvalProcessId, DelayedActionType.AddAndRemoveMemberships, xmlArgsAsString));
            }
        }

        #endregion

        #region AddUserToSecurityGroupThroughApproval
        /// <summary>
        /// Same two-phase shape as AddAndRemoveMembershipsThroughApproval. An unconfirmed call goes
        /// to SecurityGroupService first; then the approval is started for the controlled
        /// membership and the request is stored as AddUsersToSecurityGroup.
        /// </summary>
        public void AddUserToSecurityGroupThroughApproval(AddUsersToSecurityGroupThroughApprovalArgs args, UserInteractionArgs userInteractionArgs)
        {
            if (!userInteractionArgs.Confirmed)
                new SecurityGroupService().AddUserToSecurityGroup(args.Args);

            var (templateId, templateName, approvalProcessId, dossierId, documentText) = ValidateAndStartApprovalForControlledMembership(args.Args.Name,args.Args.Name, args.ControlledMembership, userInteractionArgs.StartWithInactiveApproversConfirmed);

            new UserActionApprovalTemplateStartedEventLog(EventLogDTO.EventLogTypes.UpdateUser_ApprovalStarted, args.Args.DocId, args.Args.Name, args.ControlledMembership.Membership.TrustCode, args.ControlledMembership.Membership.TrustName, args.ControlledMembership.Membership.OrgId, args.ControlledMembership.Membership.OrganizationTitle, CurrentUserInformation.CurrentUserId, CurrentUserInfo.Username, approvalProcessId, dossierId, documentText, templateId, templateName).CreateInDatabase();

            var delayedActionArgs = new DelayedActionAddUserToSecurityGroupArgs(args, CurrentUserInformation);

            var xmlActionArgs = new StringBuilder();
            using (TextWriter stringWriter = new StringWriter(xmlActionArgs))
            {
                XmlSerializerSingleton<DelayedActionAddUserToSecurityGroupArgs>.Serialize(stringWriter, delayedActionArgs);

                var xmlArgsAsString = xmlActionArgs.ToString();
                new DelayedActionToBeApprovedHandler().Create(new DelayedActionToBeApproved(approvalProcessId, DelayedActionType.AddUsersToSecurityGroup, xmlArgsAsString));
            }
        }
        #endregion

        #region AddAdministratorApprovalTemplateForUnit
        /// <summary>
        /// Puts a unit, and optionally its operational child units, under an approval template. The
        /// checks run in order: license and privilege, unit exists, element is an organizational
        /// unit, template is valid. Rows are created only after all of them pass. Returns the full
        /// updated list of controlled units.
        /// </summary>
        public AddAdministratorApprovalTemplateForUnitResult AddAdministratorApprovalTemplateForUnit(AddAdministratorApprovalTemplateForUnitArgs args)
        {
            Condition.Requires(args, "args");

            ValidateLicenseAndPrivilege();

            // The unit is read as a party with the acting user's info; null means no unit with
            // this doc id could be found.
            var esdhUnit = EsdhPartyHandler.GetOrganizationAsEsdhParty(args.UnitDocId, CurrentUserInfo, true);
            if (esdhUnit == null)
            {
                Logger.Warn($"Cannot find unit with docId '{args.UnitDocId}'.");
                throw new MissingResourceException(_("The unit could not be found."));
            }

            // A doc id that resolves to a party other than an organizational unit is rejected
            // before any row is written.
            if (!esdhUnit.IsOrganizationalUnit)
            {
                Logger.Warn($"DocId '{args.UnitDocId}' is not a unit.");
                throw new ValidationException(_("The choosen element is not a unit."));
            }

            // The template is only checked here; its id, not the returned object, is what gets
            // stored for each unit.
            var apt = ValidateApprovalProcessTemplateThrows(args.ApprovalProcessTemplateId);

            // With IncludeSubUnits set, the doc ids come from the organization handler. Otherwise
            // the sequence holds just the unit's own doc id.
            var docIds = args.IncludeSubUnits ? EsdhOrganizationHandler.GetOperationalChildOrganizations(args.UnitDocId, true, true) : args.UnitDocId.AsSingleton();

            foreach (var docId in docIds)
            {
                try
                {
                    // If a unit is already protected, the insert fails on a duplicate key. The
                    // catch below turns that SqlException into a ValidationException naming the
                    // unit, and units later in the list are not processed.
                    UnitUnderAdministratorControlHandler.Create(docId, args.ApprovalProcessTemplateId);
                }
                catch (System.Data.SqlClient.SqlException ex) when (ex.Message.StartsWith("Cannot insert duplicate key row in object"))
                {
                    // Only SqlExceptions whose message begins with the duplicate-key text are
                    // caught; any other database error propagates unchanged. The unit is looked up
                    // again only for its name, and a generic message is used when that lookup
                    // returns null.
                    var docOrg = EsdhPartyHandler.GetOrganizationAsEsdhParty(docId, CurrentUserInfo, true);
                    var warningMessage = docOrg == null ? _("The unit is already protected.") : _("The unit '{0}' is already protected.", docOrg.Name);

                    Logger.Warn($"Unit with docId '{docId}' is already protected.");
                    throw new ValidationException(warningMessage, ex);
                }
            }

            // Rebuilt from a full read, so the result shows every controlled unit, not just the
            // ones added now.
            var result = new AddAdministratorApprovalTemplateForUnitResult(GetUnitsWithAdministratorApprovalTemplateInternal());
            return result;
        }

        /// <summary>
        /// Delayed variant, run from a stored action. It hands UnitUnderAdministratorControlRemover
        /// a full rich read of the current controlled units and, unlike the immediate variant,
        /// returns nothing.
        /// </summary>
        public void DelayedRemoveAdministratorApprovalTemplateForUnit(DelayedActionRemoveAdministratorApprovalTemplateForIds args)
        {
            Condition.Requires(args, "args");
            ValidateLicenseAndPrivilege();

            var remover = new UnitAdministratorControlRemover(UnitUnderAdministratorControlHandler);
            remover.DelayedRemoveItemsUnderAdministrationControlTemplateControl(args, UnitUnderAdministratorControlHandler.RichReadAll());
        }

        /// <summary>
        /// Immediate removal through the same remover, followed by a fresh read of all controlled
        /// units for the result.
        /// </summary>
        public RemoveAdministratorApprovalTemplateForUnitResult RemoveAdministratorApprovalTemplateForUnit(RemoveAdministratorApprovalTemplateForUnitArgs args)
        {
            Condition.Requires(args, "args");
            ValidateLicenseAndPrivilege();

            var remover = new UnitAdministratorControlRemover(UnitUnderAdministratorControlHandler);
            remover.RemoveItemsUnderAdministrationTemplateControl(args, UnitUnderAdministratorControlHandler.RichReadAll());
            var result = new RemoveAdministratorApprovalTemplateForUnitResult(GetUnitsWithAdministratorApprovalTemplateInternal());
            return result;
        }
        #endregion

        #region AddAdministratorApprovalTemplateForRole
        /// <summary>
        /// Puts one role, identified by its trust code id, under an approval template. An existing
        /// row for that trust code is rejected up front with a ValidationException, so this path
        /// never gives one role two templates.
        /// </summary>
        public AddAdministratorApprovalTemplateForRoleResult AddAdministratorApprovalTemplateForRole(AddAdministratorApprovalTemplateForRoleArgs args)
        {
            Condition.Requires(args, "args");

            ValidateLicenseAndPrivilege();

            var existingRoleWithProtection = RoleUnderAdministratorControlHandler.ReadSingleNullable(args.TrustCodeId);
            if (existingRoleWithProtection != null)
            {
                Logger.Warn($"TrustCode with id '{args.TrustCodeId}' is already protected.");
                throw new ValidationException(_("The role is already protected."));
            }

            // Throws if the template is missing or has a step without approvers, so no row is
            // created for an unusable template.
            var apt = ValidateApprovalProcessTemplateThrows(args.AdministratorApprovalTemplateId);

            // Stored only after both checks above have passed.
            RoleUnderAdministratorControlHandler.Create(args.TrustCodeId, args.AdministratorApprovalTemplateId);

            var result = new AddAdministratorApprovalTemplateForRoleResult(GetRolesWithAdministratorApprovalTemplateInternal());
            return result;
        }

        /// <summary>
        /// Delayed role removal, run from a stored action against a full rich read of the
        /// controlled roles.
        /// </summary>
        public void DelayedRemoveAdministratorApprovalTemplateForRole(DelayedActionRemoveAdministratorApprovalTemplateForRolesArgs args)
        {
            Condition.Requires(args, "args");
            ValidateLicenseAndPrivilege();

            var remover = new RoleAdministratorControlRemover(RoleUnderAdministratorControlHandler);
            remover.DelayedRemoveItemsUnderAdministrationControlTemplateControl(args, RoleUnderAdministratorControlHandler.RichReadAll());
        }

        /// <summary>
        /// Immediate role removal, followed by a fresh read of every controlled role for the
        /// result.
        /// </summary>
        public RemoveAdministratorApprovalTemplateForRoleResult RemoveAdministratorApprovalTemplateForRole(RemoveAdministratorApprovalTemplateForRoleArgs args)
        {
            Condition.Requires(args, "args");

            ValidateLicenseAndPrivilege();

            var remover = new RoleAdministratorControlRemover(RoleUnderAdministratorControlHandler);
            remover.RemoveItemsUnderAdministrationTemplateControl(args, RoleUnderAdministratorControlHandler.RichReadAll());

            var result = new RemoveAdministratorApprovalTemplateForRoleResult(GetRolesWithAdministratorApprovalTemplateInternal());
            return result;
        }
        #endregion

        #region AddAdministratorApprovalTemplateForPrivilege
        /// <summary>
        /// Same pattern as the role version, keyed by privilege type. An already protected
        /// privilege is refused before the template is checked.
        /// </summary>
        public AddAdministratorApprovalTemplateForPrivilegeResult AddAdministratorApprovalTemplateForPrivilege(AddAdministratorApprovalTemplateForPrivilegeArgs args)
        {
            Condition.Requires(args, "args");

            ValidateLicenseAndPrivilege();

            var existingPrivilegeWithProtection = PrivilegeUnderAdministratorControlHandler.ReadSingleNullable(args.Privilege);
            if (existingPrivilegeWithProtection != null)
            {
                Logger.Warn($"Privilege '{args.Privilege}' is already protected.");
                throw new ValidationException(_("The privilege is already protected."));
            }

            var apt = ValidateApprovalProcessTemplateThrows(args.AdministratorApprovalTemplateId);

            PrivilegeUnderAdministratorControlHandler.Create(args.Privilege, args.AdministratorApprovalTemplateId);

            var result = new AddAdministratorApprovalTemplateForPrivilegeResult(GetPrivilegesWithAdministratorApprovalTemplateInternal());
            return result;
        }

        /// <summary>
        /// Delayed privilege removal, run from a stored action against a full rich read of the
        /// controlled privileges.
        /// </summary>
        public void DelayedRemoveAdministratorApprovalTemplateForPrivilege(DelayedActionRemoveAdministratorApprovalTemplateForPrivilegeArgs args)
        {
            Condition.Requires(args, "args");
            ValidateLicenseAndPrivilege();
            var remover = new PrivilegeAdministratorControlRemover(PrivilegeUnderAdministratorControlHandler);
            remover.DelayedRemoveItemsUnderAdministrationControlTemplateControl(args, PrivilegeUnderAdministratorControlHandler.RichReadAll());
        }

        /// <summary>
        /// Immediate privilege removal, followed by a fresh read for the result.
        /// </summary>
        public RemoveAdministratorApprovalTemplateForPrivilegeResult RemoveAdministratorApprovalTemplateForPrivilege(RemoveAdministratorApprovalTemplateForPrivilegeArgs args)
        {
            Condition.Requires(args, "args");
            ValidateLicenseAndPrivilege();

            var remover = new PrivilegeAdministratorControlRemover(PrivilegeUnderAdministratorControlHandler);
            remover.RemoveItemsUnderAdministrationTemplateControl(args, PrivilegeUnderAdministratorControlHandler.RichReadAll());
            var result = new RemoveAdministratorApprovalTemplateForPrivilegeResult(GetPrivilegesWithAdministratorApprovalTemplateInternal());
            return result;
        }
        #endregion

        #region SetAdministratorControlApprovalProcess
        /// <summary>
        /// Sets, replaces or clears the 'template for changes'. When none is set, the change is
        /// applied at once. When one is set, the change itself needs approval under the current
        /// template, unless approved is true. Returns the approval process id when an approval was
        /// started, otherwise null.
        /// </summary>
        public long? SetAdministratorControlApprovalProcess(SetAdministratorControlApprovalProcessArgs args, bool approved = false)
        {
            Condition.Requires(args, "args");

            ValidateLicenseAndPrivilege();

            // The current control row is read once into a local. The property queries the handler
            // on every access; the event log call further down reads it again.
            var existingAdministratorControl = AdministratorControlChangesApproval;
            if (existingAdministratorControl != null)
            {
                // approved is true only on the replay path after approval. The old row is deleted
                // and execution falls through to create the new one, or leaves the area empty when
                // ApprovalProcessTemplateId is null.
                if (approved)
                    AdministratorControlApprovalProcessHandler.Delete(existingAdministratorControl);
                else
                {
                    // An unconfirmed request gets AdministratorControlChangesException, carrying
                    // the question and the title to show the user. Calling again with Confirmed
                    // set goes on to start the approval.
                    if(!args.Confirmed)
                        throw new AdministratorControlChangesException(_("Changes to 'Template for changes' is under approval. Do you want to start the approval now?"), _("'Template for changes' is under approval"));

                    // The existing template governs its own replacement or removal, because its id
                    // is the one the approval is started from.
                    var (approvalProcessId, templateName, dossierId, documentText) = 
                        ValidateAndStartApprovalForAdministratorControl(existingAdministratorControl.ApprovalProcessTemplateId, args.ApprovalProcessTemplateId, args.StartApprovalWithInactiveConfirmed);
                        
                    // Logs the requested new template id with its name; both are null when the
                    // request clears the area.
                    new TemplateActionApprovalTemplateStartedEventLog(EventLogDTO.EventLogTypes.SetAdministratorControl_ApprovalStarted, args.ApprovalProcessTemplateId, templateName, CurrentUserInformation.CurrentUserId, CurrentUserInfo.Username, approvalProcessId, dossierId, documentText, AdministratorControlChangesApproval.ApprovalProcessTemplateId, AdministratorControlChangesApproval.ApprovalProcessTemplateName).CreateInDatabase();

                    // Only the new template id is stored;
                    // DelayedSetAdministratorControlApprovalProcess rebuilds the args from it on
                    // replay.
                    var delayedActionArgs = new DelayedActionSetAdministratorControlArgs(CurrentUserInformation, args.ApprovalProcessTemplateId);

                    var xmlActionArgs = new StringBuilder();
                    using (TextWriter stringWriter = new StringWriter(xmlActionArgs))
                    {
                        XmlSerializerSingleton<DelayedActionSetAdministratorControlArgs>.Serialize(stringWriter, delayedActionArgs);

                        var xmlArgsAsString = xmlActionArgs.ToString();
                        DelayedActionToBeApprovedHandler.Create(new DelayedActionToBeApproved(approvalProcessId, DelayedActionType.SetAdministratorControl, xmlArgsAsString));
                    }
                    // Returns before the create step below, so the new template is not set until
                    // the delayed action runs after approval.
                    return approvalProcessId;

                }
            }

            // Reached when no control exists yet, or after the deletion on the approved path.
            // Example: with no current template and ApprovalProcessTemplateId 12, template 12 is
            // validated and stored at once, and null is returned.
            if(args.ApprovalProcessTemplateId != null)
                CreateAdministratorControlApprovalProcess(args.ApprovalProcessTemplateId.Value);

            return null;
        }

        /// <summary>
        /// Replay entry for SetAdministratorControl delayed actions. It rebuilds the args from the
        /// stored template id and passes approved as true, so the existing row is replaced instead
        /// of another approval being requested.
        /// </summary>
        internal void DelayedSetAdministratorControlApprovalProcess(DelayedActionSetAdministratorControlArgs args)
        {
            var controlArgs = new SetAdministratorControlApprovalProcessArgs(args.ApprovalProcessTemplateId);
            controlArgs.StartApprovalWithInactiveConfirmed = args.StartApprovalWithInactiveConfirmed;            
            SetAdministratorControlApprovalProcess(controlArgs, true);
        }
        #endregion

        #region SetOnBehalfOfControlApprovalProcess
        /// <summary>
        /// Sets or clears the template that governs on-behalf-of creation, the
        /// OnBehalfOfControlChanges area. Changing it needs approval only when both the 'template
        /// for changes' and an on-behalf-of template exist, and that approval runs under the
        /// 'template for changes'. Returns the approval process id when one was started, otherwise
        /// null.
        /// </summary>
        public long? SetOnBehalfOfControlApprovalProcess(SetOnBehalfOfControlApprovalProcessArgs args, bool approved = false)
        {
            Condition.Requires(args, "args");

            ValidateLicenseAndPrivilege();

            var existingAdministratorControl = AdministratorControlChangesApproval;
            // OnBehalfOfUnderControlChangesApproval is a property that queries the handler each
            // time, so every mention in this method is a separate read of the same area.
            if (existingAdministratorControl != null && OnBehalfOfUnderControlChangesApproval != null)
            {
                if (approved)
                {
                    // Replay path after approval: the current on-behalf-of row is dropped, then
                    // execution falls through to create the new one if an id was given.
                    AdministratorControlApprovalProcessHandler.Delete(OnBehalfOfUnderControlChangesApproval);
                }
                else
                {
                    // As in the 'template for changes' case, an unconfirmed request becomes a
                    // question for the user rather than an approval.
                    if (!args.Confirmed)
                        throw new AdministratorControlChangesException(_("Changes to the administrator control is under approval. Do you want to start the approval now?"), _("Changes to the administrator control is under approval"));

                    // Validates both the 'template for changes' and the current on-behalf-of
                    // template before starting an approval under the former.
                    var (approvalProcessId, templateName, dossierId, documentText) = ValidateAndStartApprovalForOnBehalfOfControl(existingAdministratorControl.ApprovalProcessTemplateId, OnBehalfOfUnderControlChangesApproval.ApprovalProcessTemplateId, args.ApprovalProcessTemplateId, args.StartApprovalWithInactiveConfirmed);

                    // A removal is logged for the current template and an addition for the new
                    // one. A switch therefore writes two 'started' logs, and a plain removal
                    // writes one.
                    if(OnBehalfOfUnderControlChangesApproval != null)
                        new TemplateActionApprovalTemplateStartedEventLog(EventLogDTO.EventLogTypes.RemoveOnBehalfOfControl_ApprovalStarted, OnBehalfOfUnderControlChangesApproval.ApprovalProcessTemplateId, templateName, CurrentUserInformation.CurrentUserId, CurrentUserInfo.Username, approvalProcessId, dossierId, documentText, AdministratorControlChangesApproval.ApprovalProcessTemplateId, AdministratorControlChangesApproval.ApprovalProcessTemplateName).CreateInDatabase();

                    if (args.ApprovalProcessTemplateId != null)
                        new TemplateActionApprovalTemplateStartedEventLog(EventLogDTO.EventLogTypes.AddOnBehalfOfControl_ApprovalStarted, args.ApprovalProcessTemplateId, templateName, CurrentUserInformation.CurrentUserId, CurrentUserInfo.Username, approvalProcessId, dossierId, documentText, AdministratorControlChangesApproval.ApprovalProcessTemplateId, AdministratorControlChangesApproval.ApprovalProcessTemplateName).CreateInDatabase();

                    // Stores only the requested template id, which may be null for a removal.
                    var delayedActionArgs = new DelayedActionSetOnBehalfOfControlArgs(CurrentUserInformation, args.ApprovalProcessTemplateId);

                    var xmlActionArgs = new StringBuilder();
                    using (TextWriter stringWriter = new StringWriter(xmlActionArgs))
                    {
                        XmlSerializerSingleton<DelayedActionSetOnBehalfOfControlArgs>.Serialize(stringWriter, delayedActionArgs);

                        var xmlArgsAsString = xmlActionArgs.ToString();
                        DelayedActionToBeApprovedHandler.Create(new DelayedActionToBeApproved(approvalProcessId, DelayedActionType.SetOnBehalfOfControl, xmlArgsAsString));
                    }
                    return approvalProcessId;

                }
            }
            else if (OnBehalfOfUnderControlChangesApproval != null)
                AdministratorControlApprovalProcessHandler.Delete(OnBehalfOfUnderControlChangesApproval);

            // Reached when no approval is needed. If the 'template for changes' is unset but an
            // on-behalf-of row exists, the branch above deletes that row directly. Example: the
            // area is on template 4, no 'template for changes' is set, and 9 is requested; row 4
            // is deleted, 9 is created, and null is returned.
            if (args.ApprovalProcessTemplateId != null)
                CreateOnBehalfOfControlApprovalProcess(args.ApprovalProcessTemplateId.Value);

            return null;
        }

        /// <summary>
        /// Replay entry for SetOnBehalfOfControl delayed actions. Passing approved as true takes
        /// the delete-and-create path.
        /// </summary>
        internal void DelayedSetOnBehalfOfControlApprovalProcess(DelayedActionSetOnBehalfOfControlArgs args)
        {
            SetOnBehalfOfControlApprovalProcess(new SetOnBehalfOfControlApprovalProcessArgs(args.ApprovalProcessTemplateId), true);
        }
        #endregion

        #region DelayedCreateOnBehalfOf

        /// <summary>
        /// Replay entry for CreateOnBehalfOf delayed actions. It hands the stored CreateArgs to
        /// ImpersonationService, with true as the second argument.
        /// </summary>
        internal void DelayedCreateOnBehalfOf(DelayedActionCreateImpersonationArgs args)
        {
            new ImpersonationService().CreateImpersonation(args.CreateArgs, true);
        }
        #endregion

        #region DeleteDelayedAction
        /// <summary>
        /// Removes the delayed action of an approval process. A process without one is ignored, so
        /// repeating the call or calling it for an unrelated process does nothing.
        /// </summary>
        public void DeleteDelayedAction(long approvalProcessId)
        {
            var delayedAction = DelayedActionToBeApprovedHandler.GetFromApprovalProcessId(approvalProcessId);
            if (delayedAction == null)
                return;
            DelayedActionToBeApprovedHandler.Delete(approvalProcessId);
        }
        #endregion

        #region DeleteControlApprovals
        /// <summary>
        /// Removes every control reference to one approval template: the controlled units, roles
        /// and privileges that use it, and either control area row whose template it is. Example:
        /// if template 7 is used by two units and by the on-behalf-of area, those three rows go,
        /// and rows on other templates stay.
        /// </summary>
        public void DeleteControlApprovals(long approvalProcessTemplateId)
        {
            // Each collection is a fresh FastReadAll. The Where is lazy, so Any and Select each
            // enumerate the same in-memory list again.
            var unitUnderControl = AllUnitsUnderAdministratorControl.Where(ua => ua.ApprovalProcessTemplateId == approvalProcessTemplateId);
            if (unitUnderControl.Any())
                UnitUnderAdministratorControlHandler.Delete(unitUnderControl.Select(ua => ua.Id), false);

            var roleUnderControl = AllRolesUnderAdministratorControl.Where(ra => ra.ApprovalProcessTemplateId == approvalProcessTemplateId);
            // Roles and privileges follow the same filter-then-bulk-delete pattern as units, each
            // skipped when nothing matches.
            if (roleUnderControl.Any())
                RoleUnderAdministratorControlHandler.Delete(roleUnderControl.Select(ra => ra.Id), false);

            var privilegeUnderControl = AllPrivilegesUnderAdministratorControl.Where(pa => pa.ApprovalProcessTemplateId == approvalProcessTemplateId);
            if (privilegeUnderControl.Any())
                PrivilegeUnderAdministratorControlHandler.Delete(privilegeUnderControl.Select(pa => pa.Id), false);

            // The null-conditional comparison is false when the area is unset, so an empty area is
            // skipped rather than throwing.
            var administratorControlApprovalProcess = AdministratorControlChangesApproval;
            if(administratorControlApprovalProcess?.ApprovalProcessTemplateId == approvalProcessTemplateId)
                AdministratorControlApprovalProcessHandler.Delete(administratorControlApprovalProcess);

            var onBehalfOfUnderControlApprovalProcess = OnBehalfOfUnderControlChangesApproval;
            if (onBehalfOfUnderControlApprovalProcess?.ApprovalProcessTemplateId == approvalProcessTemplateId)
                AdministratorControlApprovalProcessHandler.Delete(onBehalfOfUnderControlApprovalProcess);
        }
        #endregion

        #region CreateEventLogForCancelledApproval
        /// <summary>
        /// The cancel, resume and delete logs each look up the 'started' log of the same approval
        /// process and pass it along, tying the follow-up entry to the original request.
        /// </summary>
        public void CreateEventLogForCancelledApproval(long approvalProcessId, long dossierNodeId)
        {
            var startedEventLog = AdministratorApprovalActionEventLogHandler.GetStartedEventLogFromApprovalProcessId(approvalProcessId);
            new AdministratorApprovalCancelledEventLog(EventLogDTO.EventLogTypes.AdministratorApprovalCancelled, CurrentUserInformation.CurrentUserId, CurrentUserInformation.CurrentUserInfo.Username, approvalProcessId, dossierNodeId, startedEventLog).CreateInDatabase();
        }
        #endregion

        #region CreateEventLogForResumedApproval
        /// <summary>
        /// Same as the cancelled case, recorded as AdministratorApprovalResumed.
        /// </summary>
        public void CreateEventLogForResumedApproval(long approvalProcessId, long dossierNodeId)
        {
            var startedEventLog = AdministratorApprovalActionEventLogHandler.GetStartedEventLogFromApprovalProcessId(approvalProcessId);
            new AdministratorApprovalResumedEventLog(EventLogDTO.EventLogTypes.AdministratorApprovalResumed, CurrentUserInformation.CurrentUserId, CurrentUserInformation.CurrentUserInfo.Username, approvalProcessId, dossierNodeId, startedEventLog).CreateInDatabase();
        }
        #endregion

        #region CreateEventLogForDeletedApproval
        /// <summary>
        /// Same as the cancelled case, recorded as AdministratorApprovalDeleted.
        /// </summary>
        public void CreateEventLogForDeletedApproval(long approvalProcessId, long dossierNodeId)
        {
            var startedEventLog = AdministratorApprovalActionEventLogHandler.GetStartedEventLogFromApprovalProcessId(approvalProcessId);
            new AdministratorApprovalDeletedEventLog(EventLogDTO.EventLogTypes.AdministratorApprovalDeleted, CurrentUserInformation.CurrentUserId, CurrentUserInformation.CurrentUserInfo.Username, approvalProcessId, dossierNodeId, startedEventLog).CreateInDatabase();
        }
        #endregion

        #region DeleteAdministratorApprovalTempatesForUnit
        /// <summary>
        /// Delete all units under administration control at given unit
        /// </summary>
        public void DeleteAdministratorApprovalTempatesForUnit(int unitDocId)
        {
            // Matches on the DTO's Unit doc id, so rows whose Unit is null never match. License
            // and privilege are checked only when there is something to delete, so a call for an
            // unprotected unit returns without those checks.
            var unitsWithApprovalTemplate = GetUnitsWithAdministratorApprovalTemplateInternal().Where(u => u.Unit?.DocId == unitDocId);
            if (unitsWithApprovalTemplate.Any())
            {
                ValidateLicenseAndPrivilege();

                foreach (var id in unitsWithApprovalTemplate.Select(u => u.Id))
                {
                    // Deletes one row at a time by its id, with the same false second argument the
                    // bulk deletes pass.
                    UnitUnderAdministratorControlHandler.Delete(id, false);
                }
            }
        }
        #endregion

        #region DelayedActionForApprovalExists
        /// <summary>
        /// Lets callers ask whether an approval process carries a stored action before acting on
        /// it.
        /// </summary>
        public bool DelayedActionForApprovalExists(long approvalProcessId) => DelayedActionToBeApprovedHandler.DelayedActionForApprovalExists(approvalProcessId);
        #endregion

        #region ValidateControlledMembershipsThrows
        /// <summary>
        /// Returns silently for an empty list. With two or more controlled memberships,
        /// ValidateMultipleControlledMembershipsThrows always throws. A single one is handed to its
        /// own ThrowException along with its membership.
        /// </summary>
        public void ValidateControlledMembershipsThrows(List<ControlledMembership> controlledMemberships)
        {
            if (!controlledMemberships.Any())
                return;

            ValidateMultipleControlledMembershipsThrows(controlledMemberships);

            if (controlledMemberships.Count == 1)
            {
                var controlledMembership = controlledMemberships.First();
                controlledMembership.ThrowException(controlledMembership.Membership);
            }
        }
        #endregion

        #region RoleRequiresApproval
        /// <summary>
        /// True when any controlled role has this trust code. The list is read fresh on each call.
        /// </summary>
        public bool RoleRequiresApproval(int trustCode)
        {
            return AllRolesUnderAdministratorControl.Any(r => r.TrustCode == trustCode);
        }
        #endregion

        #region RoleInUnitRequiresApproval
        /// <summary>
        /// True when any controlled unit has this doc id; child units count only if they have their
        /// own rows.
        /// </summary>
        public bool RoleInUnitRequiresApproval(int unitDocId)
        {
            return AllUnitsUnderAdministratorControl.Any(u => u.UnitDocId == unitDocId);
        }
        #endregion

        #region PrivilegeToRoleRequiresApproval
        /// <summary>
        /// True when any controlled privilege row matches this privilege type.
        /// </summary>
        public bool PrivilegeToRoleRequiresApproval(RolePrivilege.PrivilegeTypeType privilege)
        {
            return AllPrivilegesUnderAdministratorControl.Any(p => p.Privilege == privilege);
        }
        #endregion

        #region GetAttachToAdministratorApprovalModel
        /// <summary>
        /// Builds the selection model for the 'template for changes': the valid templates owned by
        /// the acting user's authority, plus the currently selected one. AuthorityId must be set,
        /// because GetValidAdministratorApprovalTemplates reads its Value.
        /// </summary>
        public GetAttachToAdministratorApprovalModelResult GetAttachToAdministratorApprovalModel()
        {
            Condition.Requires(CurrentUserInfo.AuthorityId, "AuthorityId");
            ValidateLicenseAndPrivilege();

            var result = new GetAttachToAdministratorApprovalModelResult();
            result.AdministratorApprovalTemplates = GetValidAdministratorApprovalTemplates();
            // Fills SelectedTemplate and ErrorMessage on the result in place.
            GetSelectedAdministratorApprovalTemplate(result);

            return result;
        }
        #endregion

        #region GetAttachToOnBehalfOfControlModel
        /// <summary>
        /// Like the model above but for on-behalf-of. The selected template is taken from the
        /// control row's stored id and name, without checking it against the valid list.
        /// </summary>
        public GetAttachToOnBehalfOfControlModelResult GetAttachToOnBehalfOfControlModel()
        {
            Condition.Requires(CurrentUserInfo.AuthorityId, "AuthorityId");
            ValidateLicenseAndPrivilege();

            var result = new GetAttachToOnBehalfOfControlModelResult();
            result.AdministratorApprovalTemplates = GetValidAdministratorApprovalTemplates();

            if (OnBehalfOfUnderControlChangesApproval != null)
                result.SelectedTemplate = new AdministratorApprovalTemplateDTO(OnBehalfOfUnderControlChangesApproval.ApprovalProcessTemplateId, OnBehalfOfUnderControlChangesApproval.ApprovalProcessTemplateName);

            return result;
        }
        #endregion

        #region ReadAllAdministratorControlApprovalProcesses
        /// <summary>
        /// Returns the rows of both control areas after the license and privilege check.
        /// </summary>
        public List<AdministratorControlApprovalProcess> ReadAllAdministratorControlApprovalProcesses()
        {
            ValidateLicenseAndPrivilege();
            return AdministratorControlApprovalProcessHandler.ReadAll();
        }
        #endregion

        #region GetAdministratorApprovalTemplates
        /// <summary>
        /// Lists only templates that pass the step check, so every template offered can be
        /// attached.
        /// </summary>
        public GetAdministratorApprovalTemplatesResult GetAdministratorApprovalTemplates()
        {
            ValidateLicenseAndPrivilege();
            var templates = GetValidAdministratorApprovalTemplates();
            return new GetAdministratorApprovalTemplatesResult(templates);
        }
        #endregion

        #region GetUnitsWithAdministratorApprovalTemplate
        /// <summary>
        /// The three getters below share one shape: license and privilege check, then a full rich
        /// read mapped to DTOs.
        /// </summary>
        public GetUnitsWithAdministratorApprovalTemplateResult GetUnitsWithAdministratorApprovalTemplate()
        {
            ValidateLicenseAndPrivilege();
            return new GetUnitsWithAdministratorApprovalTemplateResult(GetUnitsWithAdministratorApprovalTemplateInternal());
        }
        #endregion

        #region GetRolesWithAdministratorApprovalTemplate
        public GetRolesWithAdministratorApprovalTemplateResult GetRolesWithAdministratorApprovalTemplate()
        {
            ValidateLicenseAndPrivilege();
            return new GetRolesWithAdministratorApprovalTemplateResult(GetRolesWithAdministratorApprovalTemplateInternal());
        }
        #endregion

        #region GetPrivilegesWithAdministratorApprovalTemplate
        public GetPrivilegesWithAdministratorApprovalTemplateResult GetPrivilegesWithAdministratorApprovalTemplate()
        {
            ValidateLicenseAndPrivilege();
            return new GetPrivilegesWithAdministratorApprovalTemplateResult(GetPrivilegesWithAdministratorApprovalTemplateInternal());
        }
        #endregion


        #region IsAdministratorControlUnderApproval
        /// <summary>
        /// Both flags query their control area each time they are read.
        /// </summary>
        public bool IsAdministratorControlUnderApproval => AdministratorControlChangesApproval != null;
        #endregion

        #region IsOnBehalfOfUnderApproval
        public bool IsOnBehalfOfUnderApproval => OnBehalfOfUnderControlChangesApproval != null;
        #endregion

        #region AllApprovalTemplatesUsed
        /// <summary>
        /// Collects the distinct template ids referenced by either control area and by all
        /// controlled units, roles and privileges. Union drops duplicates and keeps first-seen
        /// order. With both areas on 5, units on 5 and 7, roles on 7 and no privileges, the result
        /// is [5, 7].
        /// </summary>
        public IReadOnlyList<long> AllApprovalTemplatesUsed()
        {
            var templatesId = (AdministratorControlChangesApproval == null ? Enumerable.Empty<long>() : AdministratorControlChangesApproval.ApprovalProcessTemplateId.AsSingleton())
                .Union(OnBehalfOfUnderControlChangesApproval == null ? Enumerable.Empty<long>() : OnBehalfOfUnderControlChangesApproval.ApprovalProcessTemplateId.AsSingleton())
                .Union(AllUnitsUnderAdministratorControl.Select(u => u.ApprovalProcessTemplateId))
                .Union(AllRolesUnderAdministratorControl.Select(p => p.ApprovalProcessTemplateId))
                .Union(AllPrivilegesUnderAdministratorControl.Select(p => p.ApprovalProcessTemplateId));

            return templatesId.ToList().AsReadOnly();
        }
        #endregion


        #region Private Methods
        /// <summary>
        /// NB: CanAccessApprovalControl license required.
        /// </summary>
        /// <exception cref="MissingPrivilegeException"></exception>
        /// <exception cref="System.UnauthorizedAccessException"></exception>
        private void ValidateLicenseAndPrivilege()
        {
            // The license is checked first, so an unlicensed installation gets
            // AccessDeniedException even for a user who holds the privilege.
            ValidateLicense();

            // Only the UserAdministrationControlAdministrator privilege passes; a missing
            // privilege is reported as MissingPrivilegeException naming it.
            if (!CurrentUserInformation.HasPrivilege(RolePrivilege.PrivilegeTypeType.UserAdministrationControlAdministrator))
                throw new MissingPrivilegeException(RolePrivilege.PrivilegeTypeType.UserAdministrationControlAdministrator);
        }

        private void ValidateLicense()
        {
            // The log message names the license flag, while the user message is localized.
            if (!HasLicense)
            {
                var logMessage = "The license: 'UserAdministrationControlLicensed' has not been activated.";
                var userMessage = _("UserAdministrationControl has not been licensed.");
                throw new AccessDeniedException(logMessage, userMessage, false);
            }
        }

        /// <summary>
        /// Returns the template for callers that need its name. A missing template gives
        /// MissingResourceException, and a template with missing steps or approvers gives
        /// ValidationException. The callers in this class run it before they create rows or
        /// dossiers.
        /// </summary>
        private ApprovalProcessTemplate ValidateApprovalProcessTemplateThrows(long approvalTemplateId)
        {
            // Read through GetRecursiveNullable, and its StepTemplates and their approvers are
            // what the step check below inspects.
            var apt = ApprovalProcessTemplateHandler.GetRecursiveNullable(approvalTemplateId);
            if (apt.IsNull())
            {
                Logger.Warn($"Cannot find approval process template with id '{approvalTemplateId}'.");
                throw new MissingResourceException(_("The approval process template could not be found."));
            }
            if (ApprovalProcessTemplateStepsIsInvalid(apt))
            {
                throw new ValidationException(_("The approval process template must have an approver at each step."));
            }
            return apt;
        }

        /// <summary>
        /// Non-throwing twin of the check above, used to filter template lists.
        /// </summary>
        private bool ApprovalProcessTemplateIsValid(long approvalTemplateId)
        {
            var apt = ApprovalProcessTemplateHandler.GetRecursiveNullable(approvalTemplateId);
            if (apt.IsNull())
                return false;

            if (ApprovalProcessTemplateStepsIsInvalid(apt))
                return false;

            return true;
        }



        /// <summary>
        /// A template is invalid when it has no steps, when any step has no approver templates, or
        /// when any approver template lacks a Doc_Id. Example: step A with one approver on doc 3
        /// and step B with none make the template invalid because of B.
        /// </summary>
        public bool ApprovalProcessTemplateStepsIsInvalid(ApprovalProcessTemplate approvalTemplate) => approvalTemplate.StepTemplates.IsNullOrEmpty() || approvalTemplate.StepTemplates.Any(st => st.ApproverTemplates.IsNullOrEmpty() || StepApproverIsMissingDocIdOrIsInactiveUser(st));

        /// <summary>
        /// True when any approver template of the step has no Doc_Id value.
        /// </summary>
        private static bool StepApproverIsMissingDocIdOrIsInactiveUser(ApprovalStepTemplate step) => step.ApproverTemplates.Any(at => !at.Doc_Id.HasValue);


        /// <summary>
        /// Each Internal reader does a full rich read and maps every row to its DTO. The Add and
        /// Remove methods return these, so the caller sees the stored state.
        /// </summary>
        List<UnitWithAdministratorApprovalTemplateDTO> GetUnitsWithAdministratorApprovalTemplateInternal()
        {
            var unitsWithTemplates = UnitUnderAdministratorControlHandler.RichReadAll();
            return unitsWithTemplates.Select(model => model.ToDTO()).ToList();
        }

        List<RoleWithAdministratorApprovalTemplateDTO> GetRolesWithAdministratorApprovalTemplateInternal()
        {
            var rolesWithTemplates = RoleUnderAdministratorControlHandler.RichReadAll();
            return rolesWithTemplates.Select(model => model.ToDTO()).ToList();
        }

        List<PrivilegeWithAdministratorApprovalTemplateDTO> GetPrivilegesWithAdministratorApprovalTemplateInternal()
        {
            var privilegesWithTemplates = PrivilegeUnderAdministratorControlHandler.RichReadAll();
            return privilegesWithTemplates.Select(model => model.ToDTO()).ToList();
        }

        /// <summary>
        /// Validates before writing, so an invalid template is never set as the 'template for
        /// changes' through this path.
        /// </summary>
        private void CreateAdministratorControlApprovalProcess(long approvalProcessTemplateId)
        {
            ValidateApprovalProcessTemplateThrows(approvalProcessTemplateId);

            AdministratorControlApprovalProcessHandler.Create(approvalProcessTemplateId, ControlAreaType.AdministratorControlChanges);
        }

        /// <summary>
        /// Same as above, for the on-behalf-of control area.
        /// </summary>
        private void CreateOnBehalfOfControlApprovalProcess(long approvalProcessTemplateId)
        {
            ValidateApprovalProcessTemplateThrows(approvalProcessTemplateId);

            AdministratorControlApprovalProcessHandler.Create(approvalProcessTemplateId, ControlAreaType.OnBehalfOfControlChanges);
        }

        /// <summary>
        /// Lists the templates owned by the acting user's authority that pass the step check.
        /// Templates with a step lacking approvers, or an approver lacking a doc id, are left out.
        /// </summary>
        private List<AdministratorApprovalTemplateDTO> GetValidAdministratorApprovalTemplates()
        {
            var validTemplates = new List<AdministratorApprovalTemplateDTO>();

            var templates = ApprovalProcessTemplateHandler.GetTemplatesWithOwnerDocId(CurrentUserInfo.AuthorityId.Value);
            foreach (var template in templates)
            {
                if (ApprovalProcessTemplateIsValid(template.Id))
                    validTemplates.Add(new AdministratorApprovalTemplateDTO(template.Id, template.Name));
            }
            return validTemplates;
        }

        /// <summary>
        /// Sets SelectedTemplate and possibly ErrorMessage rather than throwing, so the model still
        /// loads when the stored template is missing or no longer valid. It reads with GetNullable,
        /// and only the id and name of the result are used.
        /// </summary>
        private void GetSelectedAdministratorApprovalTemplate(GetAttachToAdministratorApprovalModelResult result)
        {
            var approvalProcess = AdministratorControlChangesApproval;
            if (approvalProcess == null)
                return;

            var selectedAPTemplate = ApprovalProcessTemplateHandler.GetNullable(approvalProcess.ApprovalProcessTemplateId);
            if (selectedAPTemplate.IsNull())
            {
                Logger.Error($"Cannot retrieve the selected administrator approval process template with id '{approvalProcess.ApprovalProcessTemplateId}'.");
                result.ErrorMessage = _("Cannot retrieve the selected administrator approval process template.");
                return;
            }
            else
                result.SelectedTemplate = new AdministratorApprovalTemplateDTO(selectedAPTemplate.Id, selectedAPTemplate.Name);

            // A template can be selected yet absent from the valid list, for example after one of
            // its steps loses all approvers. The selection is kept and the error message is added.
            if (!result.AdministratorApprovalTemplates.Exists(t => t.Id == selectedAPTemplate.Id))
            {
                Logger.Error($"The selected administrator approval process template with id '{approvalProcess.ApprovalProcessTemplateId}' does not appear in the list of valid aministrator approval process templates.");
                result.ErrorMessage = _("The selected administrator approval process template does not appear in the list of valid aministrator approval process templates.");
            }
        }

        /// <summary>
        /// Builds newline-joined titles of the controlled units and roles, and picks a message by
        /// which list is empty. Example: two role memberships leave the unit list empty, so the
        /// roles-only message lists both trust names. One unit plus one role gives the combined
        /// message.
        /// </summary>
        private void ValidateMultipleControlledMembershipsThrows(List<ControlledMembership> controlledMemberships)
        {
            if (controlledMemberships.Count > 1)
            {
                var unitTitles = string.Join("\n", controlledMemberships.Where(c => c is ControlledUnitMembership).Select(m => m.Membership.OrganizationTitle));
                var roleTitles = string.Join("\n", controlledMemberships.Where(c => c is ControlledRoleMembership).Select(m => m.Membership.TrustName));

                if (string.IsNullOrEmpty(unitTitles))
                    throw new UIApplicationException("The user attempted to add multiple roles under administrator control to a user.",
                        _("Only one role under approval control can be handled at a time.\n\nThe following role types are under approval control:\n\n{0}", roleTitles));

                if (string.IsNullOrEmpty(roleTitles))
                    throw new UIApplicationException("The user attempted to add multiple memberships to units under administrator control to a user.",
                        _("Only one membership under approval control can be handled at a time.\n\nJob memberships in the follwing units are under approval control:\n\n{0}", unitTitles));

                throw new UIApplicationException("The user attempted to add atleast one memberships to a unit- and one role under administrator control to a user.",
                    _("Only one membership or role under approval control can be handled at a time.\n\nJob memberships in the follwing units are under approval control:\n\n{0}\n\nThe following role types are under approval control:\n\n{1}", unitTitles, roleTitles));
            }
        }
        #endregion

        #region Private ApprovalMethods

        /// <summary>
        /// Creates a dossier with the given title, then creates an immutable approval process from
        /// the template on that dossier, with the text converted to HTML as its document, and
        /// starts it. startWithInactiveApproved becomes Confirmed on the start call. Returns both
        /// ids for the event logs and delayed actions.
        /// </summary>
        private (long approvalProcessId, long dossierNodeId) StartApprovalProcessFromTemplate(long approvalProcessTemplateId, string dossierTitle, string approvalDocumentText, bool startWithInactiveApproved)
        {
            var dossierNodeId = new F2DossierHandler().CreateBasicDossier(CurrentUserInfo, dossierTitle, "", true);
            var approvalProcess = ApprovalProcessService.CreateApprovalProcess(new CreateApprovalProcessArgs() { ApprovalProcessTemplate_Id = approvalProcessTemplateId, DossierNodeId = dossierNodeId, IsImmutable = true }, false, HtmlUtil.ConvertTextToHtml(approvalDocumentText), true);
            ApprovalProcessService.StartApprovalProcess(new StartApprovalProcessArgs() { ApprovalProcessId = approvalProcess.ApprovalProcessId, Confirmed = startWithInactiveApproved });

            return (approvalProcess.ApprovalProcessId, dossierNodeId);
        }

        /// <summary>
        /// The governing template comes from the privilege's control row. The trust-code check runs
        /// before the control check, so a missing trust is reported even for an uncontrolled
        /// privilege, except for security groups, whose trust is created later.
        /// </summary>
        private (long templateId, string templateName, long approvalProcessId, long dossierNodeId, string documentText) ValidateAndStartApprovalForControlledPrivilege(RolePrivilege privilege, bool startApprovalWithInactiveConfirmed, bool isForSecurityGroup = false, string toBeCreatedTrustName = null)
        {

            long? validateControlAreaId = PrivilegeUnderAdministratorControlHandler.ReadSingleNullable(privilege.PrivilegeType)?.ApprovalProcessTemplateId;
            var esdhMembershipSourceApi = new MembershipEsdhApi();
            var trustCode = esdhMembershipSourceApi.GetTrustCodeById(privilege.TrustId);
            // For security groups, trustCode may be null; the isForSecurityGroup branch below then
            // never reads it.
            if (trustCode == null && !isForSecurityGroup)
            {
                throw new ValidationException(_("The chosen trust code does not exist, and therefore, cannot be assigned a privilege"));
            }
            // Reached when the privilege has no control row at this point; the user is told to try
            // again.
            if (!validateControlAreaId.HasValue)
                throw new UIApplicationException("The privilege seems to not be under control. Try the action again.");

            var apt = ValidateApprovalProcessTemplateThrows(validateControlAreaId.Value);

            // The trust name goes through the localizer with '{noext}' appended, for both the
            // to-be-created name and an existing trust's name.
            var trustName = isForSecurityGroup ? _(toBeCreatedTrustName + "{noext}") : _(trustCode.TrustName + "{noext}");

            // The privilege name is the enum's localized description, used in both the dossier
            // title and the approval text.
            var mainDocument = _("Approval of privilege '{0}' added to the role '{1}'", EnumLocalizer.GetEnumDescription(privilege.PrivilegeType, true), trustName);
                
            var approvalDocument = _("The administrator '{0}' wishes to add the privilege '{1}' to the role '{2}'. Adding the privilege '{1}' to a role requires an approval. The privilege will be added to the role upon final approval.",
                CurrentUserInfo.Username, EnumLocalizer.GetEnumDescription(privilege.PrivilegeType, true), trustName);
            // The dossier title is also returned as the document text recorded in the event log.
            var (approvalProcessId, dossierId) = StartApprovalProcessFromTemplate(validateControlAreaId.Value, mainDocument, approvalDocument, startApprovalWithInactiveConfirmed);

            return (validateControlAreaId.Value, apt.Name, approvalProcessId, dossierId, mainDocument);
        }

        /// <summary>
        /// Uses the template of the controlled role or unit, which the server set on the membership
        /// when it found the role or unit under control. The dossier title names titleUserName and
        /// the approval text names textUserName.
        /// </summary>
        private (long templateId, string templateName, long approvalProcessId, long dossierNodeId, string documentText) ValidateAndStartApprovalForControlledMembership(string titleUserName, string textUserName, ControlledMembership controlledMembership, bool startApprovalWithInactiveConfirmed)
        {
            // The membership object supplies the template id and both dossier texts. This method
            // adds only the validation and the start of the approval.
            var templateId = controlledMembership.GetApprovalProcessTemplateId();
            var apt = ValidateApprovalProcessTemplateThrows(templateId);

            var mainDocument = controlledMembership.ApprovalDossierTitle(titleUserName);
            var approvalDocument = controlledMembership.ApprovalDossierText(textUserName, CurrentUserInfo.Username);
            var (approvalProcessId, dossierId) = StartApprovalProcessFromTemplate(templateId, mainDocument, approvalDocument, startApprovalWithInactiveConfirmed);

            return (templateId, apt.Name, approvalProcessId, dossierId, mainDocument);
        }

        private (long approvalProcessId, string templateName, long dossierNodeId, string documentText) ValidateAndStartApprovalForAdministratorControl(long existingApprovalProcessTemplateId, long? newApprovalProcessTemplateId, bool startApprovalWithInactiveConfirmed)
        { 
            var existingTemplate = ValidateApprovalProcessTemplateThrows(existingApprovalProcessTemplateId);

            // A new template id that is absent or not found yields a null name, which selects the
            // 'remove' text. Otherwise the 'switch' text names the old and new templates.
            var approvalProcessTemplateName = newApprovalProcessTemplateId.HasValue ? ApprovalProcessTemplateHandler.GetRecursiveNullable(newApprovalProcessTemplateId.Value)?.Name : null;
            
            var approvalDocument = (approvalProcessTemplateName.IsNullOrEmpty())
                ? _("The administrator {0} wishes to remove the approval template '{1}' for changes to administrator approvals. This approval template protects and controls the entire setup for the administrator approval module in F2.\n\nIt is used when an administrator does the following:\n1. Removing administrator approval protection for a unit, role or privilege\n2. Makes changes in an approval template that is used in administrator approvals.\n 3. Changes 'template for changes', which this administrator approval is an example of.",
                    CurrentUserInfo.Username, existingTemplate.Name)
                : _("The administrator {0} wishes to switch the approval template for changes to administrator approvals from '{1}' to '{2}'. This approval template protects and controls the entire setup for the administrator approval module in F2.\n\nIt is used when an administrator does the following:\n1. Removing administrator approval protection for a unit, role or privilege\n2. Makes changes in an approval template that is used in administrator approvals.\n 3. Changes 'template for changes', which this administrator approval is an example of.",
                    CurrentUserInfo.Username, existingTemplate.Name, approvalProcessTemplateName);

            var mainDocument = _("Approval of changes to 'Template for changes'");
            // The approval runs under the existing template, so the current 'template for changes'
            // approves its own replacement.
            var (approvalProcessId, dossierId) = StartApprovalProcessFromTemplate(existingApprovalProcessTemplateId, mainDocument, approvalDocument, startApprovalWithInactiveConfirmed);

            return (approvalProcessId, approvalProcessTemplateName, dossierId, mainDocument);
        }

        private (long approvalProcessId, string templateName, long dossierNodeId, string documentText) ValidateAndStartApprovalForOnBehalfOfControl(long administratorControlTemplateId, long currentOnBehalfOfUnderControlTemplateId, long? newApprovalProcessTemplateId, bool startApprovalWithInactiveConfirmed)
        {
            // The 'template for changes' is validated only so that it throws if unusable. The
            // current on-behalf-of template is also kept for its name.
            ValidateApprovalProcessTemplateThrows(administratorControlTemplateId);
            var existingOnBehalfOfTemplate = ValidateApprovalProcessTemplateThrows(currentOnBehalfOfUnderControlTemplateId);

            // As in the administrator control case, a missing or unknown new id leads to the
            // 'remove' text.
            var approvalProcessTemplateName = newApprovalProcessTemplateId.HasValue ? ApprovalProcessTemplateHandler.GetRecursiveNullable(newApprovalProcessTemplateId.Value)?.Name : null;

            var approvalDocument = (approvalProcessTemplateName.IsNullOrEmpty())
                ? _("The administrator {0} wishes to remove the approval template '{1}' for changes to on-behalf-of. This approval template protects adding on-behalf-of privileges to users in F2.",
                    CurrentUserInfo.Username, existingOnBehalfOfTemplate.Name)
                : _("The administrator {0} wishes to switch the approval template for changes to on-behalf-of from '{1}' to '{2}'. This approval template protects adding on-behalf-of to users in F2.",
                    CurrentUserInfo.Username, existingOnBehalfOfTemplate.Name, approvalProcessTemplateName);

            var mainDocument = _("Approval of changes to 'on behalf of'");
            // The approval runs under the 'template for changes', not under the on-behalf-of
            // template being changed.
            var (approvalProcessId, dossierId) = StartApprovalProcessFromTemplate(administratorControlTemplateId, mainDocument, approvalDocument, startApprovalWithInactiveConfirmed);

            return (approvalProcessId, approvalProcessTemplateName, dossierId, mainDocument);
        }

        private (long approvalProcessId, string templateName, long dossierNodeId, string documentText) ValidateAndStartApprovalForApprovalTemplateChange(long? changedApprovalProcessTemplateId, bool startApprovalWithInactiveConfirmed)
        {
            // Throws through the conditions library when no template id is given, before anything
            // is read.
            Condition.Requires(changedApprovalProcessTemplateId).IsNotNull();
            var existingTemplate = ValidateApprovalProcessTemplateThrows(changedApprovalProcessTemplateId.Value);


            // Throws UIApplicationException when no 'template for changes' is set. That template,
            // not the one being changed, governs the approval.
            var administratorControlApprovalProcessTemplate = AdministratorControlChangesApproval ?? throw new UIApplicationException(_("Administrator control changes are no longer under approval. Conduct the change again."));
            var approvalDocument = _("The user '{0}' wishes to change the approval template '{1}'. Since the approval template is used for administrator control of units, roles or privileges, this requires and administrator approval. The template changes will automatically be made upon final approval.",
                CurrentUserInfo.Username, existingTemplate.Name);

            // The returned template name is that of the template being changed, which the event
            // log records as the target.
            var mainDocument = _("Approval of changes to the approval template '{0}'", existingTemplate.Name);
            var (approvalProcessId, dossierId) = StartApprovalProcessFromTemplate(administratorControlApprovalProcessTemplate.ApprovalProcessTemplateId, mainDocument, approvalDocument, startApprovalWithInactiveConfirmed);

            return (approvalProcessId, existingTemplate.Name, dossierId, mainDocument);
        }

        private (long approvalProcessId, string templateName, long dossierNodeId, string documentText) ValidateAndStartApprovalForApprovalTemplateDelete(long deletedApprovalProcessTemplateId, bool startApprovalWithInactiveConfirmed)
        {
            var existingTemplate = ValidateApprovalProcessTemplateThrows(deletedApprovalProcessTemplateId);


            // Same requirement as for template changes: a deletion cannot be approved without a
            // 'template for changes'.
            var administratorControlApprovalProcessTemplate = AdministratorControlChangesApproval ?? throw new UIApplicationException(_("Administrator control changes are no longer under approval. Conduct the change again."));
            var approvalDocument = _("The user '{0}' wishes to delete the approval template '{1}'. Since the approval template is used for administrator control of units, roles or privileges, this requires and administrator approval. The template deletion as well as removal of use of the template in administrator control will automatically be made upon final approval.",
                CurrentUserInfo.Username, existingTemplate.Name);

            var mainDocument = _("Approval of deletion of the approval template '{0}'", existingTemplate.Name);
            var (approvalProcessId, dossierId) = StartApprovalProcessFromTemplate(administratorControlApprovalProcessTemplate.ApprovalProcessTemplateId, mainDocument, approvalDocument, startApprovalWithInactiveConfirmed);

            return (approvalProcessId, existingTemplate.Name, dossierId, mainDocument);
        }

        private (long templateId, string templateName, long approvalProcessId, long dossierNodeId, string documentText) ValidateAndStartApprovalForOnBehalfOfCreation(string userName, string onBehalfOfName, bool startApprovalWithInactiveConfirmed)
        {
            long? validateControlAreaId = OnBehalfOfUnderControlChangesApproval.ApprovalProcessTemplateId;

            if (!validateControlAreaId.HasValue)
                throw new UIApplicationException("On Behalf of addition seems to not be under control. Try the action again.");

            var apt = ValidateApprovalProcessTemplateThrows(validateControlAreaId.Value);

            #region On Behalf Of - Creation

            var mainDocument = _("Approval of on behalf of added to the user '{0}' for '{1}'", userName, onBehalfOfName);
            // When the acting user is impersonating someone, the text names both the logon user
            // and the user acted for; otherwise it names only the administrator's username.
            var approvalDocument = CurrentUserInfo.IsImpersonating ?
                _("The user '{0}' on behalf of the administrator '{1}' wishes to add 'on behalf of'-privilege for '{2}' to the user '{3}'. Adding 'on behalf of'-privilege to a user requires an approval. The 'on behalf of'-privilege will be added upon final approval.",
                    CurrentUserInfo.LogOnUsername, CurrentUserInfo.Username, userName, onBehalfOfName) :
                _("The administrator '{0}' wishes to add 'on behalf of'-privilege for '{1}' to the user '{2}'. Adding 'on behalf of'-privilege to a user requires an approval. The 'on behalf of'-privilege will be added upon final approval.",
                    CurrentUserInfo.Username, userName, onBehalfOfName);

            // Started under the on-behalf-of control template; its id and name are returned for
            // the event log.
            var (approvalProcessId, dossierId) = StartApprovalProcessFromTemplate(validateControlAreaId.Value, mainDocument, approvalDocument, startApprovalWithInactiveConfirmed);

            #endregion On Behalf Of - Creation

            return (validateControlAreaId.Value, apt.Name, approvalProcessId, dossierId, mainDocument);
        }
        #endregion

        #region Handle
        /// <summary>
        /// Runs for every approved approval process. A process without a stored delayed action is
        /// ignored.
        /// </summary>
        public void Handle(ApprovalProcessApprovedDomainEvent e)
        {
            var delayedAction = DelayedActionToBeApprovedHandler.GetFromApprovalProcessId(e.ApprovalId);
            if (delayedAction == null)
                return;

            // The action type executes the stored argument string, which the ...ThroughApproval
            // methods above write as XML.
            delayedAction.DelayedActionType.ExecuteAction(delayedAction.DelayedActionAsJson);
        }
        #endregion
        #region Properties
        /// <summary>
        /// These collections query their handler on every access and are never cached, so a method
        /// that reads one several times makes several reads.
        /// </summary>
        List<FastUnitUnderAdministratorControl> AllUnitsUnderAdministratorControl => UnitUnderAdministratorControlHandler.FastReadAll();

        List<FastRoleUnderAdministratorControl> AllRolesUnderAdministratorControl => RoleUnderAdministratorControlHandler.FastReadAll();

        List<FastPrivilegeUnderAdministratorControl> AllPrivilegesUnderAdministratorControl => PrivilegeUnderAdministratorControlHandler.FastReadAll();

        /// <summary>
        /// Each control area property returns the area's row, or null when the area has no template
        /// set. The paths above treat null as 'apply directly, without approval'.
        /// </summary>
        AdministratorControlApprovalProcess AdministratorControlChangesApproval => AdministratorControlApprovalProcessHandler.GetFromControlArea(ControlAreaType.AdministratorControlChanges);

        AdministratorControlApprovalProcess OnBehalfOfUnderControlChangesApproval => AdministratorControlApprovalProcessHandler.GetFromControlArea(ControlAreaType.OnBehalfOfControlChanges);
        #endregion
    }
}
