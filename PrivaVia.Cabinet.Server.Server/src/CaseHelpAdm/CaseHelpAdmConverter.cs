using System.Collections.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CaseHelpAdm.DTOs.Features;

namespace PrivaVia.Cabinet.Server.Server.CaseHelpAdm
{
    /// <summary>
    /// Responsible for converting an ServerSideObject into a ClientCaseHelpConfig
    /// </summary>
    public class CaseHelpAdmConverter
    {
        /// <summary>
        /// The server side object
        /// </summary>
        private readonly Server.CaseHelpAdm.CaseHelpAdm CaseHelpAdm;
        
        /// <summary>
        /// The case help configuration
        /// </summary>
        private ClientCaseHelpConfig Config;

        /// <summary>
        /// The client case help
        /// </summary>
        private ClientCaseHelp ClientCaseHelp;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="caseHelpAdm">The <see cref="Server.CaseHelpAdm.CaseHelpAdm" /></param>
        public CaseHelpAdmConverter(Server.CaseHelpAdm.CaseHelpAdm caseHelpAdm)
        {
            CaseHelpAdm = caseHelpAdm;
        }


        /// <summary>
        /// Converts the server object to a client config object
        /// Returns the configuration or null
        /// </summary>
        public ClientCaseHelpConfig ConvertServerObjectToConfig()
        {
            // Without settings there is nothing to convert, so callers get null rather than an
            // empty configuration.
            if (null == CaseHelpAdm)
                return null;

            // The converter writes into fields that are rebuilt on every call, so one instance can
            // be reused, but it should not run on two threads at once.
            Config = new ClientCaseHelpConfig();
            Config.Enabled = true;
            Config.CaseHelps = new List<ClientCaseHelp>();

            // Every setting ends up on one ClientCaseHelp. The configuration always holds exactly
            // one entry, even when no event is enabled.
            ClientCaseHelp = new ClientCaseHelp();
            ClientCaseHelp.Activate = true;
            ClientCaseHelp.Enabled = true;
            ClientCaseHelp.Events = new List<ClientCaseHelpEvent>();

            // Events must be built before the case help is added to the configuration. The add is
            // by reference, so later additions would still show, but this order keeps the result
            // whole at return.
            ConvertToEvents();

            Config.CaseHelps.Add(ClientCaseHelp);

            return Config;
        }


        /// <summary>
        /// Converts to events
        /// </summary>
        private void ConvertToEvents()
        {
            // Each converter adds its own event only when at least one of its settings is enabled.
            // Disabled events are left out, not sent as disabled.
            ConvertToCaseCreateEvent();
            ConvertToDossierEditEvent();
            ConvertToCaseEditEvent();
            ConvertToDossierSaveEvent();
            ConvertToSaveExternalMailEvent();
            ConvertToDossierSendMyUnitEvent();
            ConvertToDossierSendExternalUnitEvent();
            ConvertToDossierSendExternalEvent();
        }


        /// <summary>
        /// Converts to case create event
        /// </summary>
        private void ConvertToCaseCreateEvent()
        {
            // When setting the responsible on a new case is switched off, no OnCaseCreate event is
            // produced at all.
            if (!CaseHelpAdm.NewCase_SetResponsibleEnabled)
                return;

            var clientCaseHelpEvent = CreateClientCaseHelpEvent(ClientCaseHelpEvent.EventType.CaseCreate);

            clientCaseHelpEvent.Responsible = CreateClientCaseHelpResponsible();
            clientCaseHelpEvent.Responsible.Responsible = ClientCaseHelpResponsible.ResponsibleEnum.Blank;
            // A value of TheUsersUnit sets the user's unit as responsible. Any other value sets
            // the user.
            clientCaseHelpEvent.Responsible.Type = CaseHelpAdm.NewCase_SetResponsibleValue == SetResponsibleValue.TheUsersUnit
                ? ClientCaseHelpResponsible.ResponsibleTypeEnum.MyUnit
                : ClientCaseHelpResponsible.ResponsibleTypeEnum.Me;

            ClientCaseHelp.AddEvent(clientCaseHelpEvent);
        }


        /// <summary>
        /// Converts to dossier edit event
        /// </summary>
        private void ConvertToDossierEditEvent()
        {
            if (!CaseHelpAdm.EditDossier_SetResponsibleEnabled)
                return;

            var clientCaseHelpEvent = CreateClientCaseHelpEvent(ClientCaseHelpEvent.EventType.DossierEdit);

            clientCaseHelpEvent.Responsible = CreateClientCaseHelpResponsible();
            // Edit events use the three-way SetResponsibleMode, unlike case creation, which uses
            // the two-way SetResponsibleValue.
            GetResponsibleType(CaseHelpAdm.EditDossier_SetResponsibleMode, clientCaseHelpEvent.Responsible);

            ClientCaseHelp.AddEvent(clientCaseHelpEvent);
        }


        /// <summary>
        /// Converts to case edit event
        /// </summary>
        private void ConvertToCaseEditEvent()
        {
            if (!CaseHelpAdm.EditCase_SetResponsibleEnabled)
                return;

            var clientCaseHelpEvent = CreateClientCaseHelpEvent(ClientCaseHelpEvent.EventType.CaseEdit);

            clientCaseHelpEvent.Responsible = CreateClientCaseHelpResponsible();
            GetResponsibleType(CaseHelpAdm.EditCase_SetResponsibleMode, clientCaseHelpEvent.Responsible);

            ClientCaseHelp.AddEvent(clientCaseHelpEvent);
        }


        /// <summary>
        /// Converts to dossier save event
        /// </summary>
        private void ConvertToDossierSaveEvent()
        {
            // The event is built up front and dropped afterwards if none of archive, case
            // attachment or access widening is enabled.
            var clientCaseHelpEvent = CreateClientCaseHelpEvent(ClientCaseHelpEvent.EventType.DossierSave);

            var add = ConvertToSentDossierEvent(
                clientCaseHelpEvent,
                CaseHelpAdm.SaveDossier_ArchiveEnabled,
                CaseHelpAdm.SaveDossier_ArchiveActionType,
                CaseHelpAdm.SaveDossier_SuggestAssignToCaseEnabled,
                CaseHelpAdm.SaveDossier_SuggestAssignToCaseOnlyIfArchivedOrToBeArchived,
                CaseHelpAdm.SaveDossier_SuggestAssignToCaseRequireConfirmation,
                CaseHelpAdm.SaveDossier_ExpandAccessTypeEnabled,
                CaseHelpAdm.SaveDossier_ExpandAccessTypeActionType,
                CaseHelpAdm.SaveDossier_ExpandAccessTypeValue);

            // Must run after ConvertToSentDossierEvent, because it reads the Archive object and
            // Action set there. Only the plain dossier save has this letter-date option.
            ConvertToLetterDate(
                clientCaseHelpEvent,
                CaseHelpAdm.SaveDossier_ArchiveEnabled,
                CaseHelpAdm.SaveDossier_ArchiveSetLetterDayToToday);

            if (add)
                ClientCaseHelp.AddEvent(clientCaseHelpEvent);
        }


        /// <summary>
        /// Converts to save external mail event
        /// </summary>
        private void ConvertToSaveExternalMailEvent()
        {

            // Inbound external mail uses the same three sub-settings as a dossier save, but it has
            // no letter-date option.
            var clientCaseHelpEvent = CreateClientCaseHelpEvent(ClientCaseHelpEvent.EventType.SaveExternalMail);

            var add = ConvertToSentDossierEvent(
                clientCaseHelpEvent,
                CaseHelpAdm.SaveInboundDossier_ArchiveEnabled,
                CaseHelpAdm.SaveInboundDossier_ArchiveActionType,
                CaseHelpAdm.SaveInboundDossier_SuggestAssignToCaseEnabled,
                CaseHelpAdm.SaveInboundDossier_SuggestAssignToCaseOnlyIfArchivedOrToBeArchived,
                CaseHelpAdm.SaveInboundDossier_SuggestAssignToCaseRequireConfirmation,
                CaseHelpAdm.SaveInboundDossier_ExpandAccessTypeEnabled,
                CaseHelpAdm.SaveInboundDossier_ExpandAccessTypeActionType,
                CaseHelpAdm.SaveInboundDossier_ExpandAccessTypeValue);

            if (add)
                ClientCaseHelp.AddEvent(clientCaseHelpEvent);
        }


        /// <summary>
        /// Converts to dossier send my unit event
        /// </summary>
        private void ConvertToDossierSendMyUnitEvent()
        {

            var clientCaseHelpEvent = CreateClientCaseHelpEvent(ClientCaseHelpEvent.EventType.DossierSendMyUnit);

            var add = ConvertToSentDossierEvent(
                clientCaseHelpEvent,
                CaseHelpAdm.SendDossierToOwnUnit_ArchiveEnabled,
                CaseHelpAdm.SendDossierToOwnUnit_ArchiveActionType,
                CaseHelpAdm.SendDossierToOwnUnit_SuggestAssignToCaseEnabled,
                CaseHelpAdm.SendDossierToOwnUnit_SuggestAssignToCaseOnlyIfArchivedOrToBeArchived,
                CaseHelpAdm.SendDossierToOwnUnit_SuggestAssignToCaseRequireConfirmation,
                CaseHelpAdm.SendDossierToOwnUnit_ExpandAccessTypeEnabled,
                CaseHelpAdm.SendDossierToOwnUnit_ExpandAccessTypeActionType,
                CaseHelpAdm.SendDossierToOwnUnit_ExpandAccessTypeValue);

            if (add)
            {
                ClientCaseHelp.AddEvent(clientCaseHelpEvent);
            }
        }


        /// <summary>
        /// Converts to dossier send external unit event
        /// </summary>
        private void ConvertToDossierSendExternalUnitEvent()
        {

            // SendDossierInternally settings feed the OnDossierSendExternalUnit event, meaning a
            // send to another unit.
            var clientCaseHelpEvent = CreateClientCaseHelpEvent(ClientCaseHelpEvent.EventType.DossierSendExternalUnit);

            var add = ConvertToSentDossierEvent(
                clientCaseHelpEvent,
                CaseHelpAdm.SendDossierInternally_ArchiveEnabled,
                CaseHelpAdm.SendDossierInternally_ArchiveActionType,
                CaseHelpAdm.SendDossierInternally_SuggestAssignToCaseEnabled,
                CaseHelpAdm.SendDossierInternally_SuggestAssignToCaseOnlyIfArchivedOrToBeArchived,
                CaseHelpAdm.SendDossierInternally_SuggestAssignToCaseRequireConfirmation,
                CaseHelpAdm.SendDossierInternally_ExpandAccessTypeEnabled,
                CaseHelpAdm.SendDossierInternally_ExpandAccessTypeActionType,
                CaseHelpAdm.SendDossierInternally_ExpandAccessTypeValue);

            if (add)
            {
                ClientCaseHelp.AddEvent(clientCaseHelpEvent);
            }
        }


        /// <summary>
        /// Converts to dossier send external event
        /// </summary>
        private void ConvertToDossierSendExternalEvent()
        {

            var clientCaseHelpEvent = CreateClientCaseHelpEvent(ClientCaseHelpEvent.EventType.DossierSendExternal);

            var add = ConvertToSentDossierEvent(
                clientCaseHelpEvent,
                CaseHelpAdm.SendDossierExternally_ArchiveEnabled,
                CaseHelpAdm.SendDossierExternally_ArchiveActionType,
                CaseHelpAdm.SendDossierExternally_SuggestAssignToCaseEnabled,
                CaseHelpAdm.SendDossierExternally_SuggestAssignToCaseOnlyIfArchivedOrToBeArchived,
                CaseHelpAdm.SendDossierExternally_SuggestAssignToCaseRequireConfirmation,
                CaseHelpAdm.SendDossierExternally_ExpandAccessTypeEnabled,
                CaseHelpAdm.SendDossierExternally_ExpandAccessTypeActionType,
                CaseHelpAdm.SendDossierExternally_ExpandAccessTypeValue);

            if (add)
            {
                ClientCaseHelp.AddEvent(clientCaseHelpEvent);
            }
        }


        /// <summary>
        /// Convert to client case help event
        /// </summary>
        /// <param name="clientCaseHelpEvent">The client case help event</param>
        /// <param name="archiveEnabled">Archive enabled</param>
        /// <param name="archiveActionType">Archive action type</param>
        /// <param name="suggestAssignToCaseEnabled">Suggest assign to case enabled</param>
        /// <param name="suggestAssignToCaseOnlyIfArchivedOrToBeArchived">Suggest assign to case only if archived or to be archived</param>
        /// <param name="suggestAssignToCaseRequireConfirmation">Suggest assign to case require confirmation</param>
        /// <param name="expandAccessTypeEnabled">Expand access type enabled</param>
        /// <param name="expandAccessTypeActionType">Expand access type action type</param>
        /// <param name="expandAccessTypeValue">Expand access type value</param>
        /// <returns>The <see cref="bool" /></returns>
        private bool ConvertToSentDossierEvent(ClientCaseHelpEvent clientCaseHelpEvent, bool archiveEnabled, CaseHelpActionType archiveActionType, bool suggestAssignToCaseEnabled, bool suggestAssignToCaseOnlyIfArchivedOrToBeArchived, bool suggestAssignToCaseRequireConfirmation, bool expandAccessTypeEnabled, CaseHelpActionType expandAccessTypeActionType, ExpandAccessTypeValue expandAccessTypeValue)
        {
            // All three converters always run, with no short-circuit, so each enabled sub-setting
            // fills in its own part of the same event.
            var converted1 = ConvertToJournalize(clientCaseHelpEvent, archiveEnabled, archiveActionType);
            var converted2 = ConvertToAttachToCase(clientCaseHelpEvent, suggestAssignToCaseEnabled, suggestAssignToCaseOnlyIfArchivedOrToBeArchived, suggestAssignToCaseRequireConfirmation);
            var converted3 = ConvertToAccess(clientCaseHelpEvent, expandAccessTypeEnabled, expandAccessTypeActionType, expandAccessTypeValue);
            
            // True if any part was filled in. For example, archive off, attach on and access off
            // gives true, so the event is kept.
            return converted1 || converted2 || converted3;
        }

        /// <summary>
        /// Convert to journalize
        /// </summary>
        /// <param name="clientCaseHelpEvent">Client case help event</param>
        /// <param name="archiveEnabled">ArchiveEnabled</param>
        /// <param name="archiveActionType">Archive action type</param>
            /// <returns>The <see cref="bool" /></returns>
        private bool ConvertToJournalize(ClientCaseHelpEvent clientCaseHelpEvent, bool archiveEnabled, CaseHelpActionType archiveActionType)
        {
            if (!archiveEnabled)
                return false;

            // All three sub-converters set the same Journalize type, so the type stays the same
            // whichever of them are enabled.
            clientCaseHelpEvent.CaseHelpType = ClientCaseHelpEvent.CaseHelpTypes.Journalize;

            clientCaseHelpEvent.Archive = new ClientCaseHelpArchive();
            // This is always true here, because the method has already returned when archiving is
            // disabled.
            clientCaseHelpEvent.Archive.Archive = archiveEnabled;

            // Every action type other than Suggest maps to Mandatory, including any value added to
            // the enum later.
            clientCaseHelpEvent.Archive.Action = archiveActionType == CaseHelpActionType.Suggest
                ? ClientCaseHelpConfig.Actions.Ask
                : ClientCaseHelpConfig.Actions.Force;

            return true;
        }

        /// <summary>
        /// Convert to attach to case
        /// </summary>
        /// <param name="clientCaseHelpEvent">Client case help event</param>
        /// <param name="suggestAssignToCaseEnabled">Suggest assign to case enabled</param>
        /// <param name="suggestAssignToCaseOnlyIfArchivedOrToBeArchived">Suggest assign to case only if archived or to be archived</param>
        /// <param name="suggestAssignToCaseRequireConfirmation">Suggest assign to case require confirmation</param>
            /// <returns>The <see cref="bool" /></returns>
        private bool ConvertToAttachToCase(ClientCaseHelpEvent clientCaseHelpEvent, bool suggestAssignToCaseEnabled, bool suggestAssignToCaseOnlyIfArchivedOrToBeArchived, bool suggestAssignToCaseRequireConfirmation)
        {

            if (!suggestAssignToCaseEnabled)
                return false;

            clientCaseHelpEvent.CaseHelpType = ClientCaseHelpEvent.CaseHelpTypes.Journalize;

            clientCaseHelpEvent.CaseControl = new ClientCaseHelpCaseControl();
            clientCaseHelpEvent.CaseControl.Selected = suggestAssignToCaseEnabled;

            // Assigning to a case is always offered as Suggest. A confirmation requirement is
            // expressed through Mandatory instead.
            clientCaseHelpEvent.CaseControl.Action = ClientCaseHelpConfig.Actions.Ask;

            if (suggestAssignToCaseOnlyIfArchivedOrToBeArchived)
            {
                // When the flag is false, BoundTo keeps its default, so the suggestion is shown
                // whether or not the dossier is archived.
                clientCaseHelpEvent.CaseControl.BoundTo = ClientCaseHelpCaseControl.CaseControlBoundTo.Archive;
            }

            if (suggestAssignToCaseRequireConfirmation)
            {
                clientCaseHelpEvent.CaseControl.Mandatory = true;
            }

            return true;
        }

        /// <summary>
        /// Convert to access
        /// </summary>
        /// <param name="clientCaseHelpEvent">Client case help event</param>
        /// <param name="expandAccessTypeEnabled">Expand access type enabled</param>
        /// <param name="expandAccessTypeActionType">Expand access type action type</param>
        /// <param name="expandAccessType">Expand access access type</param>
            /// <returns>The <see cref="bool" /></returns>
        private bool ConvertToAccess(ClientCaseHelpEvent clientCaseHelpEvent, bool expandAccessTypeEnabled, CaseHelpActionType expandAccessTypeActionType, ExpandAccessTypeValue expandAccessType)
        {
            if (!expandAccessTypeEnabled)
                return false;

            clientCaseHelpEvent.CaseHelpType = ClientCaseHelpEvent.CaseHelpTypes.Journalize;

            clientCaseHelpEvent.AccessControl = new ClientCaseHelpAccessControl();

            clientCaseHelpEvent.AccessControl.Action = expandAccessTypeActionType == CaseHelpActionType.Suggest
                ? ClientCaseHelpConfig.Actions.Ask
                : ClientCaseHelpConfig.Actions.Force;

            // Every value other than All falls back to MyUnit.
            clientCaseHelpEvent.AccessControl.DefaultValue = expandAccessType == ExpandAccessTypeValue.All
                ? ClientCaseHelpAccessControl.DefaultValues.All
                : ClientCaseHelpAccessControl.DefaultValues.Unit;

            return true;
        }

        /// <summary>
        /// Convert to letter date
        /// </summary>
        /// <param name="clientCaseHelpEvent">Client case help event</param>
        /// <param name="saveDossierArchiveEnabled">Save dossier archive enabled</param>
        /// <param name="saveDossierArchiveSetLetterDayToToday">Save dossier archive set letter day to today</param>
        private void ConvertToLetterDate(ClientCaseHelpEvent clientCaseHelpEvent, bool saveDossierArchiveEnabled, bool saveDossierArchiveSetLetterDayToToday)
        {

            // The null check on Archive guards against the case where archiving was not converted.
            // The letter date takes the archive's Suggest or Mandatory action, so it behaves the
            // same way as archiving.
            if (saveDossierArchiveEnabled & saveDossierArchiveSetLetterDayToToday && null != clientCaseHelpEvent.Archive)
            {
                clientCaseHelpEvent.Archive.LetterDate = new ClientCaseHelpLetterDate();
                clientCaseHelpEvent.Archive.LetterDate.SetLetterDateToday = true;
                clientCaseHelpEvent.Archive.LetterDate.Action = clientCaseHelpEvent.Archive.Action;
            }
        }

        /// <summary>
        /// Gets the responsible type
        /// </summary>
        /// <param name="responsible">Responsible</param>
        /// <param name="mode">Mode</param>
        private void GetResponsibleType(SetResponsibleMode mode, ClientCaseHelpResponsible responsible)
        {
            // A mode not listed here leaves Responsible and Type at their defaults, while the
            // event is still added.
            switch (mode)
            {
                case SetResponsibleMode.WhenBlankSetUser:

                    responsible.Responsible = ClientCaseHelpResponsible.ResponsibleEnum.Blank;
                    responsible.Type = ClientCaseHelpResponsible.ResponsibleTypeEnum.Me;
                    break;
                
                case SetResponsibleMode.WhenBlankSetUsersUnit:

                    responsible.Responsible = ClientCaseHelpResponsible.ResponsibleEnum.Blank;
                    responsible.Type = ClientCaseHelpResponsible.ResponsibleTypeEnum.MyUnit;
                    break;

                case SetResponsibleMode.WhenNotUserSetUser:

                    responsible.Responsible = ClientCaseHelpResponsible.ResponsibleEnum.BlankOrUnit;
                    responsible.Type = ClientCaseHelpResponsible.ResponsibleTypeEnum.Me;
                    break;
            }
        }

        /// <summary>
        /// Create the client case help responsible 
        /// </summary>
        /// <returns>The <see cref="ClientCaseHelpResponsible" /></returns>
        private ClientCaseHelpResponsible CreateClientCaseHelpResponsible()
        {
            var result = new ClientCaseHelpResponsible();
            // Responsible events are always mandatory. Only who is made responsible and whether an
            // existing value is overwritten can vary.
            result.Action = ClientCaseHelpConfig.Actions.Force;

            return result;
        }

        /// <summary>
        /// Create the client case help event
        /// </summary>
        /// <param name="type">Type</param>
        /// <returns>The <see cref="ClientCaseHelpEvent" /></returns>
        private ClientCaseHelpEvent CreateClientCaseHelpEvent(ClientCaseHelpEvent.EventType type)
        {
            var result = new ClientCaseHelpEvent();
            result.Type = type;
            // Events are enabled on creation. Settings that are disabled are expressed by leaving
            // the event out.
            result.Enabled = true;

            return result;
        }


    }
}
