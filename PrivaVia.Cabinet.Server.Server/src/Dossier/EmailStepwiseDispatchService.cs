/*
 * Sends a dossier stepwise: validation checks the sender address, the pre-send step queues the
 * dossier document for PDF generation, and Send performs the dispatch. Send reads senders and
 * receivers once and marks the dossier received when an internal receiver is present. It then
 * creates receiver registrations and inbox events and hands requisitions on. Unless the dossier is
 * locked, it emails external receivers and creates dossier locations. Finally it grants read
 * access and refreshes node access. All of Send runs synchronously and returns an already
 * completed task.
 */
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.F2.Services;
using PrivaVia.CMail;
using PrivaVia.ErrorHandling;
using PrivaVia.F2;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.MergeFields;
using PrivaVia.Product.F2.Common.OutputManager;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Rebus;
using PrivaVia.Utility;
using PushService.Messages;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.Dossier
{
    public class EmailStepwiseDispatchService : DossierMailService, DossierSend.IStepwiseDispatchService, DossierSend.ISendDossierServiceBase
    {
        private static readonly PrivaVia.Log.ILog Logger = PrivaVia.Log.LogManager.GetLogger(typeof(EmailStepwiseDispatchService));

        public EmailStepwiseDispatchService()
        {

        }

        public override void ValidateForSend(DossierSend.ValidateForSendArgs args)
        {
            DossierHandler.ValidateSenderEmailAddress(args.Dossier);
        }

        public void UpdateBeforeSend(PrivaVia.Product.F2.Common.DossierOperations.SendWithCheckArgs dispatchArgs, F2Dossier dossier)
        {
            DocumentService.QueueDossierDocumentForPDFGeneration(dossier.NodeId, 0, true);
        }

        public CanResult CanSendAsPdf(F2Dossier dossier)
        {
            return new DossierSend.CanSendDocumentsAsPdfService().CanSendDocumentsAsPdf(dossier.NodeId, null, true);
        }

        public CanResult CanSendAsCleaned(F2Dossier dossier)
        {
            return new DossierSend.CanSendDocumentsAsCleanedService().CanSendDocumentsAsCleaned(dossier.NodeId);
        }

        public System.Threading.Tasks.Task Send(F2Dossier dossier)
        {
            Logger.InfoFormat("Sending dossier with nodeid = {0}", dossier.NodeId);
            var parties = DossierHandler.GetAllSendersAndReceivers(dossier.NodeId);
            var desiredSender = parties.Sender;
            // True when any receiver is internal; this later decides both the received date and
            // whether a failed external send is tolerated.
            var internalReceiver = EsdhPartyHandler.HasInternalReceiver(parties.AllReceivers, CurrentUserInfo);

            if (internalReceiver)
            {
                // Hvis dokumentet sendes til én modtager INDEN FOR autoriteten skal dette ændres til modtaget nu.
                dossier.MailReceivedDate = DateTime.Now;
                DossierHandler.UpdateInternal(dossier);
            }

            var createdReceiverRegistrations = new List<EsdhParty>();
            // Any setting value other than exactly "false", including a missing setting, leaves
            // unit case working on; "False" also enables it because the string comparison is
            // case-sensitive.
            var unitsCaseWorkingEnabled = ConfigurationManager.AppSettings["UnitsCaseWorkingEnabled"] != "false";
            if (dossier.CreateReceiverRegistrations && unitsCaseWorkingEnabled)
            {
                // Collects distinct organisation ids, so the Contains checks keep one registration
                // per organisation. Example: two persons from the same unit plus the unit itself
                // yield one id.
                var registrationOrganizationIds = new List<int>();
                foreach (var receiver in parties.AllReceivers)
                {
                    // An internal organisation that is not a distribution list registers under its
                    // own id. If that id is already listed, it falls through to the membership
                    // checks below instead of being skipped.
                    if (receiver.IsOrganization && receiver.DocId.HasValue && receiver.IsInternalToAuthority(CurrentUserInfo.AuthorityId.Value) &&
                        (!registrationOrganizationIds.Contains(receiver.DocId.Value)) && !receiver.IsDistributionList)
                    {
                        registrationOrganizationIds.Add(receiver.DocId.Value);
                        continue;
                    }
                    // Other receivers count only through a membership, which is mapped to its
                    // organisation; mailbox-only receivers with a non-empty address are left out.
                    if (!receiver.MembershipId.HasValue)
                    {
                        continue;
                    }
                    if (receiver.AlwaysUseMailBox && receiver.EMail != null && receiver.EMail != "")
                        continue;
                    var organizationId = EsdhPartyHandler.GetOrganizationIdByMembershipId(receiver.MembershipId.Value, true);
                    if (organizationId.HasValue && !registrationOrganizationIds.Contains(organizationId.Value))
                    {
                        registrationOrganizationIds.Add(organizationId.Value);
                    }
                }
                // Each registration party gets the dossier's deadline and the current time as
                // inbox date, and a receiver-registration event is logged against its organisation
                // id.
                foreach (var registrationOrganizationId in registrationOrganizationIds)
                {
                    var organizationAsParty = EsdhPartyHandler.GetOrganizationAsEsdhParty(registrationOrganizationId, CurrentUserInfo, true);
                    organizationAsParty.InitAsReceiverRegistration(dossier.DeadLine);
                    organizationAsParty.AddedToInboxDate = DateTime.Now;
                    new PrivaVia.Cabinet.Server.Server.F2.F2DossierEventHandler().Create(dossier.NodeId, F2DossierEvent.F2DossierEventTypes.ReceiverRegistration, organizationAsParty.DocId.Value);
                    createdReceiverRegistrations.Add(organizationAsParty);
                }
            }
            // Called even when no registrations were created, in which case an empty list is
            // passed.
            EsdhPartyHandler.SetReceiverRegistrations(dossier, createdReceiverRegistrations, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo);
            // Separate from the organisation pass above: every internal receiver with an id gets
            // an inbox event, apart from mailbox-only receivers with an address. An internal
            // organisation can therefore get both a registration and an inbox event.
            foreach (var receiver in parties.AllReceivers)
            {
                if (!receiver.IsInternalToAuthority(CurrentUserInfo.AuthorityId.Value) || !receiver.DocId.HasValue)
                    continue;

                if (receiver.AlwaysUseMailBox && receiver.EMail != null && receiver.EMail != "")
                    continue;
                new PrivaVia.Cabinet.Server.Server.F2.F2DossierEventHandler().Create(dossier.NodeId, F2DossierEvent.F2DossierEventTypes.AddedToInbox, receiver.DocId.Value);
            }

            var alsoGiveReadAccessToParties = new List<EsdhParty>();
            // The sender gets read access at the end, even for locked dossiers, which skip the
            // whole dispatch block below.
            alsoGiveReadAccessToParties.Add(desiredSender);

            if (dossier.ExternalMessageType == PrivaVia.Product.F2.Common.ExternalMessage.ExternalMessageTypes.Requisition)
            {
                var requisitionService = new PrivaVia.Cabinet.Server.Server.Requisition.RequisitionService();
                requisitionService.SendExternalRequisition(dossier);
            }

            if ((dossier.DossierType != DossierTypes.LockedDossier))
            {
                if (parties.HasExternalReceiver || dossier.IsPrivate)
                {
                    // A failed external send is tolerated when an internal receiver exists.
                    // Otherwise it throws, after the received date, registrations and inbox events
                    // above have already been written. The attachment format comes from the user
                    // settings handler.
                    if (!SendEmailToExternalRecipients(dossier, parties.ToReceivers, parties.CcReceivers, parties.BccReceivers, f2UserSettingsHandler.GetSettingsForUser(0, null).DossierDefaultAttachementFormat))
                    {
                        if (!internalReceiver)
                        {
                            throw new ValidationException(_("The dossier was not sent. No valid receivers found!!"));
                        }
                    }
                }
                else
                {
                    // With no external receiver and a non-private dossier, nothing is emailed, so
                    // the dossier is just taken out of the outbox.
                    var tmpHandler = new Server.F2.Services.DossierLocationService();
                    tmpHandler.RemoveDossierFromOutbox(dossier.NodeId);
                }

                // Receivers sharing the sender's DocId are left out, so the sender gets no dossier
                // location as a receiver.
                var receiversWithoutSender = parties.AllReceivers.Where(receiver => receiver.DocId != desiredSender.DocId).ToList();

                EsdhPartyHandler.CreateDossierLocationsForParties(dossier, receiversWithoutSender, CurrentUserInfo);
            }


            EsdhPartyHandler.GiveReadAccessToParties(alsoGiveReadAccessToParties);
            EsdhPartyHandler.GiveReadAccessToParties(parties.AllReceivers);
            AccessHandler.UpdateDossierNodeAccess(dossier.NodeId);

            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
