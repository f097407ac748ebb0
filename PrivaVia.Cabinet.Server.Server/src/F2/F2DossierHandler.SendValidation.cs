/*
 * Checks whether a dossier may be sent and prepares the addresses and party settings that sending
 * needs. The public send check collects the parent case status and whether sender and receiver
 * parties exist, then leaves the decision to the server business logic. The on-behalf-of sender
 * account is chosen in stages: the sender party, then the organization or extra-email account,
 * then the extra-email lookup, which runs only when shared mailboxes are licensed. Failures reach
 * the caller as NonCriticalServerException, ValidationException or MalformedEmailException, with
 * text localized through _.
 */
using PrivaVia;
using PrivaVia.Utility;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.Organization;
using PrivaVia.Cabinet.Server.Server.Users;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.ExtraEmails;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using CsvHelper;
using CsvHelper.Configuration;
using ValidationException = PrivaVia.ErrorHandling.ValidationException;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Net.Mail;
using System.Net.Sockets;
using PrivaVia.Cabinet.Server.Server.Node;
using PrivaVia.Cabinet.Server.Server.ExtraEmails;
using Newtonsoft.Json.Linq;
using System.Dynamic;
using Newtonsoft.Json;
using PrivaVia.Windows;
using PrivaVia.Product.F2.Common.F2UserSettings;
using Newtonsoft.Json.Serialization;
using Rebus.Handlers;


using CaseStatus = PrivaVia.Product.F2.Common.CaseBase.CaseStatus;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    public partial class F2DossierHandler : EsdhDossierBaseHandler
    {
        public CanResult CanSendDossier(F2Dossier dossier)
        {
            // The status stays null unless the dossier lies on a case and that parent case can be
            // read, so callers must accept an unknown status.
            var caseStatus = default(F2Case.CaseStatus?);
            if (dossier.IsOnCase)
            {
                var parentCase = (new CaseHandler()).Read(dossier.parentId, false);
                if (parentCase != null)
                {
                    caseStatus = parentCase.Status;
                }
            }

            // Only the number of sender parties is needed here, so counting avoids loading the
            // sender party itself.
            var hasSender = EsdhPartyHandler.GetPartyCount(dossier.NodeId, PartyType.Sender) > 0;

            var receivers = GetAllReceivers(dossier.NodeId);
            var hasReceivers = receivers.Count > 0;

            if (!dossier.IsPrivate)
            {
                var allUsersInAuthorityOnly = ExpandDistributionListsGetUsersInAuthorityOnly(receivers);
                var conflicts = NodeAccessHandler.CheckSecurityGroupAccessForUsers(allUsersInAuthorityOnly, dossier.NodeId, CurrentUserInfo);
            }

            // The gathered facts go to the overload below, so that callers who already know them
            // can skip these lookups.
            return CanSendDossier(dossier, hasSender, hasReceivers, caseStatus);
        }

        public CanResult CanSendDossier(F2Dossier dossier, bool hasSender, bool hasReceivers, F2Case.CaseStatus? caseStatus)
        {
            // The rules are evaluated by the server business logic, built from the dossier and the
            // current user's context.
            return new ServerDossierBusinessLogic(dossier, new ServerContextInformation(CurrentUserInfo)).CanSendDossierWithResult(hasSender, hasReceivers, caseStatus);
        }

        public string[] GetTrustedDomains()
        {
            // The setting is a single string of domains separated by semicolons.
            var domains = (string)DossierAppSettings.MetadataAssistentTrustedDomains;

            // When the setting is empty, the method still returns a one-element array instead of
            // an empty one.
            var domainsArray = new[] { "" };
            if (!string.IsNullOrEmpty(domains))
            {
                // Lower-casing makes the later domain comparisons ignore case; for example
                // "Example.ORG;Foo.dk" becomes the entries "example.org" and "foo.dk".
                domains = domains.ToLower();
                domainsArray = domains.Split(';');
            }

            return domainsArray;
        }
    
        public ExternalReceiverTypes CanActivateMetaDataAssistent(long dossierNodeId, List<EsdhParty> parties, EsdhUserInfo userInfo)
        {

            // The trusted domains are re-read from settings on every call, so a change to the
            // setting applies to the next check.
            return EsdhPartyHandler.HasExternalReceiverAndTrustedReceiver(parties, userInfo.AuthorityId, GetTrustedDomains(), true, userInfo);
        }

        private string GetSentOnBehalfOfEmailAccount(long dossierNodeId, User user)
        {
            EsdhParty sender = EsdhPartyHandler.GetSender(dossierNodeId, CurrentUserInfo);
            // A null result means no on-behalf-of account is needed, because the sender party is
            // the sending user.
            if (user.Id == sender.DocId.Value)
                return null;

            string senderEmail;
            if (sender.IsOrganization)
            {
                senderEmail = GetOrganizationSenderWithExtraEmails(sender, (new OrganizationAPI()).Get(sender.DocId.Value));
            }
            else
            {
                senderEmail = UserHandler.GetUserById(sender.DocId.Value).MailserverAccountId;
            }
            // An empty account ends sending with a non-critical error rather than falling back to
            // the user's own mailbox.
            if (string.IsNullOrEmpty(senderEmail))
                throw new NonCriticalServerException(_("Send on behalf of account has no E-mail account"));

            // A user without a mail server account, or one whose account already matches the
            // sender, needs no on-behalf-of address.
            if (user.MailserverAccountId == null || senderEmail == user.MailserverAccountId)
                return null;

            return senderEmail;
        }

        private string GetOrganizationSenderWithExtraEmails(EsdhParty sender, DataRow senderOrganization)
        {
            // An extra email chosen as the sender takes precedence over the organization's own
            // account, but only when it resolves to a non-empty address.
            if (sender.IsExtraEmail)
            {
                var extraSenderEmail = GetExtraEmailSender(sender);

                if (!string.IsNullOrEmpty(extraSenderEmail))
                    return extraSenderEmail;
            }

            // If the organization row has no mail server account (DBNull), the sender party's own
            // email address is used instead.
            return senderOrganization["mailServerAccountId"] == DBNull.Value ? sender.EMail : (string)senderOrganization["mailServerAccountId"];
        }

        private string GetExtraEmailSender(EsdhParty sender)
        {
            // A party without a document id cannot own extra emails, so the lookup is skipped.
            if (!sender.DocId.HasValue)
                return null;

            var result = FindExtraEmail(sender.DocId.Value, sender.EMail);
            if (result == null)
                return null;

            // An extra email with no separate account is sent from its own address; otherwise the
            // account is preferred.
            if (string.IsNullOrEmpty(result.Account))
                return result.Email;

            return result.Account;
        }

        private ExtraEmailDTO FindExtraEmail(int docId, string email)
        {
            // Without the shared-mailbox licence, extra emails are ignored and callers fall back
            // to the organization account.
            if (!SharedMailboxesLicensed)
                return null;

            // The first extra email whose address matches exactly is used, and the match is
            // case-sensitive.
            return new ExtraEmailsService().GetExtraEmails(docId).FirstOrDefault((ExtraEmailDTO e) => e.Email == email);
        }

        public MailAddress ValidateSenderEmailAddress(F2Dossier dossier)
        {
            var sender = EsdhPartyHandler.GetSender(dossier.NodeId, CurrentUserInfo);
            if (sender == null)
                throw new NonCriticalServerException("Please specify a sender for the dossier.");

            MailAddress senderAddress = null;
            try
            {
                // BuildMailAddress reports a bad address or name by throwing
                // MalformedEmailException, which is turned into a message the user can act on.
                senderAddress = BuildMailAddress(sender.EMail, sender.Name);
            }
            catch (MalformedEmailException e)
            {
                var senderText = new StringBuilder();
                senderText.AppendLine(_("The dossier could not be sent, because there is a problem with the sender email address:\n{0}", e.Message));
                senderText.AppendLine().AppendLine();
                // The advice depends on the party-editor privilege: editors are told to fix the
                // address, and others to contact the administrator.
                var hasEditPriv = CurrentUserInfo.HasUserPrivilege(PrivilegeTypeType.PartyEditor);
                if (hasEditPriv)
                    senderText.Append(_("Please update the email address."));
                else
                    senderText.Append(_("Please contact the system administrator to update the email address for '{0}'.", sender.Name));

                throw new NonCriticalServerException(senderText.ToString());
            }

            return senderAddress;
        }

        private void ValidateSupplementaryParties(IEnumerable<EsdhParty> supplementaryParties)
        {
            // A null collection is treated like an empty one, so there is nothing to validate.
            if (supplementaryParties == null)
                return;

            foreach (EsdhParty supplementaryParty in supplementaryParties)
            {
                if (string.IsNullOrWhiteSpace(supplementaryParty.Name))
                {
                    throw new ValidationException(_("All parties must have a valid name (must contain characters other than whitespace)."));
                }

                // A supplementary caseworker must be a private person, a user, an internal
                // organization or an access group; an external organization is rejected.
                bool hasSupplementaryCaseworkerAccess = supplementaryParty.PartyCategory == PartyCategory.Private ||
                                                        supplementaryParty.PartyCategory == PartyCategory.User ||
                                                        (supplementaryParty.IsOrganization && !supplementaryParty.IsExternal) ||
                                                        supplementaryParty.PartyCategory == PartyCategory.AccessGroup;
                if (!hasSupplementaryCaseworkerAccess)
                {
                    throw new ValidationException(_("Only F2 users are allowed as supplementary caseworkers. as case workers"));
                }

                // Defaults are applied only to parties that do not yet have read access, so rights
                // already set by the caller are kept.
                if (!supplementaryParty.ReadAccessToNode)
                {
                    supplementaryParty.ReadAccessToNode = true;

                    DossierAccessControl additionalCaseWorkerDefaultAccessRights = F2UserSettingsHandler
                        .GetSettingsForUser().AdditionalCaseWorkerDefaultAccessRights;

                    // Only one write flag can be true. For example, a DocumentWrite setting gives
                    // DocumentWriteAccess true and WriteAccessToNode false, and any other value
                    // except Write leaves both flags false.
                    supplementaryParty.DocumentWriteAccess = additionalCaseWorkerDefaultAccessRights == DossierAccessControl.DocumentWrite;

                    supplementaryParty.WriteAccessToNode = additionalCaseWorkerDefaultAccessRights == DossierAccessControl.Write;
                }
            }
        }

        private List<MailAddress> ValidateEmailAdressesForExtendedSMTPSend(List<EsdhParty> parties, F2Dossier dossier)
        {
            List<MailAddress> toParties = new List<MailAddress>();
            foreach (EsdhParty party in parties)
            {
                // Distribution lists add no address of their own, so they are left out of the
                // returned list.
                if (!party.IsDistributionList)
                {
                    try
                    {
                        toParties.Add(BuildEsdhPartyMailAddress(party));
                    }
                    catch (MalformedEmailException e)
                    {
                        // The longer explanation is used only for non-private dossiers when this
                        // party is not itself sent as email, meaning an internal receiver whose
                        // address is still shown to external receivers.
                        if (!dossier.IsPrivate && !EsdhPartyHandler.SendToThisPartyAsEmail(party, CurrentUserInfo))
                        {
                            throw new MalformedEmailException(_("There is a problem with the email-address of one of the internal receivers:\n - {0}\n\nThe dossier has both internal and external receivers. The internal receivers will receive the dossier inside F2, and the external receivers will receive an email.\nTo allow the external receivers to see which internal receivers the dossier has been sent to, we need a valid email-address for the internal receivers.", e.Message));
                        }
                        // In every other case the original exception is rethrown with its stack
                        // trace kept, so one bad address stops the whole validation.
                        throw;
                    }
                }
            }

            return toParties;
        }
    }
}
