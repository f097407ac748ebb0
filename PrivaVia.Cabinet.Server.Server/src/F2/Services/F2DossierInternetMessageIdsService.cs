/*
 * Stores and queries the internet message ids (Message-ID, reply-to and reference ids) recorded
 * per dossier through F2DossierInternetMessageIdsHandler. It uses them to link replies to the
 * dossiers they answer. Ids are written from a parsed email, generated for new outgoing mail,
 * carried over to a reply or forward, or copied on internal send. Lookups map a dossier's reply-to
 * ids back to the dossier that owns the matching Message-ID. A dossier is only returned when its
 * authority matches the current user's authority.
 */
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Utility;
using PrivaVia.CMail;
using System.Collections.Generic;
using System.Linq;

using System;

namespace PrivaVia.Cabinet.Server.Server.F2.Services
{
    public class F2DossierInternetMessageIdsService
    {
        // Properties Assignment
        public ICurrentUserService CurrentUserService {get {return ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();}}
        private ICurrentUserInformation CurrentUserInformation { get { return CurrentUserService.Context;}}
        private EsdhUserInfo CurrentUserInfo { get { return CurrentUserInformation.CurrentUserInfo;}}
        private IEsdhOrganizationHandler EsdhOrganizationHandler { get { return Castle.ObjectContainer.Instance.Resolve<IEsdhOrganizationHandler>(); } }
        private MailSubjectSettingsService MailSubjectSettingsService { get { return new MailSubjectSettingsService(); } }
        private F2DossierInternetMessageIdsHandler Handler;

        public F2DossierInternetMessageIdsService() : base() 
        {
			// Instantiate handlers
            Handler = new F2DossierInternetMessageIdsHandler();
		}

        /// <summary>
        /// Each of the email's own ids is stored as MessageId, each parent id as ReplyTo, and all
        /// conversation paths flattened in order as Reference. References get indices counting up
        /// from 1. For example, paths of 2 and 3 ids give indices 1 to 5.
        /// </summary>
        public void CreateMessageIds(F2Dossier dossier,SimpleEmail simpleEmail)
        {

            foreach (var messageId in simpleEmail.MessageIds)
                Handler.Create(new F2DossierInternetMessageId(dossier.NodeId,MessageIdTypes.MessageId,null, messageId.MessageId));

            foreach (var parentMessageId in simpleEmail.ParentMessageIds)
                Handler.Create(new F2DossierInternetMessageId(dossier.NodeId,MessageIdTypes.ReplyTo,null, parentMessageId.MessageId));

            int referenceIndex = 0;
            foreach (var reference in simpleEmail.ConversationPaths.SelectMany(c=>c))
                Handler.Create(new F2DossierInternetMessageId(dossier.NodeId, MessageIdTypes.Reference, ++referenceIndex, reference.MessageId));

        }

        public void CreateNewMessageId(F2Dossier dossier)
        {
            var settings = MailSubjectSettingsService.GetSettingsForCurrentAuthority();

            // The left part is a Base32 encoding of a new Guid joined to the current local time
            // text. The Guid makes it unique, and the result is wrapped as "<left@F2>".
            var messageIdLeftString = Base32.EncodeAsBase32String(Guid.NewGuid().ToString() + DateTime.Now.ToString(), true);

            var domain = "F2";

            var messageId = string.Format("<{0}@{1}>", messageIdLeftString, domain);

            Handler.Create(new F2DossierInternetMessageId(dossier.NodeId, MessageIdTypes.MessageId,null, messageId));
        }

        /// <summary>
        /// Any ApplicationException while resolving the node's authority leaves inSameUnit false,
        /// so lookup failures yield null instead of a dossier.
        /// </summary>
        private F2Dossier ReturnDossierInSameAuthorityAsUser(F2DossierInternetMessageId messageId)
        {
            bool inSameUnit = false;
            try
            {
                // Is dossier send to users own organization? ==> open dossier
                var auth = EsdhOrganizationHandler.GetAuthorityForNode(messageId.NodeId);
                inSameUnit = auth.AuthorityOrganizationId == CurrentUserInfo.AuthorityId;
            }
            catch (ApplicationException)
            {
            }
            // Notice that it is critical that a user is not allowed to open dossiers that he is not allowed to, if a reply is done for such a case the dossier must be set binned or moved away from the user(and still allow the user to read them).
            if (inSameUnit)
                return new F2DossierHandler().Read(messageId.NodeId, false);
            else
                return null;

        }

        /// <summary>
        /// Checks candidates in list order and returns the first dossier the user's authority owns,
        /// or null when none match or the list is empty.
        /// </summary>
        private F2Dossier ReturnDossierInSameAuthorityAsUser(List<F2DossierInternetMessageId> messageIds)
        {
            foreach (var messageid in messageIds)
            {
                var dossier = ReturnDossierInSameAuthorityAsUser(messageid);
                if (dossier != null)
                    return dossier;
            }
            return null;
        }

        /// <summary>
        /// Follows the dossier's ReplyTo ids to the records stored as MessageId with the same id
        /// strings. It then returns the first owning dossier in the user's authority, and returns
        /// early with null when either lookup is empty.
        /// </summary>
        public F2Dossier GetReplyDossier(F2Dossier dossier)
        {
            var replyMessageIds = GetReplyToMessageIds(dossier);
            if (replyMessageIds.Count == 0)
                return null;
            var dossierMessageIds = Handler.Read(MessageIdTypes.MessageId, "", replyMessageIds.Select(p => p.MessageId).ToList());
            if (dossierMessageIds.Count == 0)
                return null;

            return ReturnDossierInSameAuthorityAsUser(dossierMessageIds);

        }

        public F2DossierInternetMessageId GetMessageId(F2Dossier dossier)
        {
            return Handler.Read(MessageIdTypes.MessageId, dossier.NodeId).FirstOrDefault();
        }

        public List<F2DossierInternetMessageId> GetReplyToMessageIds(F2Dossier dossier)
        {
            return Handler.Read(MessageIdTypes.ReplyTo, dossier.NodeId);
        }

        public List<F2DossierInternetMessageId> GetReferencesMessageIds(F2Dossier dossier)
        {
            return Handler.Read(MessageIdTypes.Reference, dossier.NodeId);
        }

        /// <summary>
        /// With 10 or more references, index 1 plus those above Count - 8 are kept. For indices 1
        /// to 12, that keeps 1 and 5 to 12, nine entries renumbered 1 to 9. The source dossier's
        /// own Message-ID is then added as ReplyTo and as the last Reference, index 10. Below 10,
        /// all references are copied in the order read.
        /// </summary>
        public void CreateReplyToOrForwardToMessageIds(F2Dossier dossier, F2Dossier replyDossier)
        {
            //keeping the first reference and only the most up to date ones
            var existingReferenceMessageIds = GetReferencesMessageIds(dossier);
            var referenceIndex = 0;
            if (existingReferenceMessageIds.Count >= 10)
            {
                existingReferenceMessageIds = existingReferenceMessageIds.Where(r => r.ReferenceIndex == 1 || r.ReferenceIndex > existingReferenceMessageIds.Count - 8).ToList();
                existingReferenceMessageIds = existingReferenceMessageIds.OrderBy(r => r.ReferenceIndex).ToList();
            }

            foreach (var exitingReferenceMessageId in existingReferenceMessageIds)
            {
                Handler.Create(new F2DossierInternetMessageId(replyDossier.NodeId, MessageIdTypes.Reference, ++referenceIndex, exitingReferenceMessageId.MessageId));
            }

            var exitingMessageId = GetMessageId(dossier);
            if (exitingMessageId != null)
            {
                Handler.Create(new F2DossierInternetMessageId(replyDossier.NodeId, MessageIdTypes.ReplyTo, null, exitingMessageId.MessageId));

                Handler.Create(new F2DossierInternetMessageId(replyDossier.NodeId, MessageIdTypes.Reference, ++referenceIndex, exitingMessageId.MessageId));
            }
        }

        public void CreateMessageIdsForInternalSend(F2Dossier dossier,F2Dossier newDossier)
        {
            // Clears the target's ids first, so the copy replaces any existing ids instead of
            // adding duplicates. Type, reference index and id value are copied unchanged.
            Handler.DeleteAllMessages(newDossier.NodeId);
            var dossierMessageIds = Handler.ReadDossieMessageIds(dossier.NodeId);
            foreach (var dossierMessageId in dossierMessageIds)
            {
                Handler.Create(new F2DossierInternetMessageId(newDossier.NodeId, dossierMessageId.Type, dossierMessageId.ReferenceIndex, dossierMessageId.MessageId));
            }
        }

        /// <summary>
        /// Finds the records of type MessageId matching the reference's id string. It returns the
        /// first dossier among them in the user's authority.
        /// </summary>
        public F2Dossier GetDossier(F2DossierInternetMessageId reference)
        {
            var masterMessageId = Handler.Read(MessageIdTypes.MessageId, reference.MessageId);
            if (masterMessageId != null)
            {
                var dossier = ReturnDossierInSameAuthorityAsUser(masterMessageId);
                return dossier;
            }
            return null;
        }        
	}
}
