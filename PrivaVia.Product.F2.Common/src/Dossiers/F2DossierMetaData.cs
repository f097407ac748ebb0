/*
 * Builds the mail header data shown for a dossier from its title, sender, receivers and documents.
 * The constructor resolves the sender first and then applies the optional name and address
 * overrides. It stores To and Cc as deferred projections through GetNameAndEmailForParty, and
 * keeps the document list so that Attachments can filter it each time it is read. ReplyTo and the
 * SentOnBehalfOf properties are never assigned here, so they stay null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Dossiers
{
    public class F2DossierMetaData : IHtmlMailHeaderMetadata
    {
        #region -- Delegates and Static --

        /// <summary>
        /// Points the short name "_" at the file localizer's Localize method, so that localized
        /// text reads as _("Distributionlist").
        /// </summary>
        static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        #endregion

        #region Properties

        #region IHtmlMailHeaderMetadata interface

        public IEnumerable<string> To { get; private set; }

        public IEnumerable<string> Cc { get; private set; }

        public string Subject { get; private set; }

        public string OriginalSubject { get; private set; }

        public DateTime? Sent { get; private set; }

        public string FromName { get; private set; }

        public string From { get; private set; }

        public IEnumerable<string> ReplyTo { get; private set; }

        public string SentOnBehalfOfName { get; private set; }

        public string SentOnBehalfOfEmailAddress { get; private set; }

        /// <summary>
        /// Lazily yields "Title + FileExtension" for None (plain) and DossierMetadataDescription
        /// documents only, and yields nothing when no document list was given.
        /// </summary>
        public IEnumerable<string> Attachments
        {
            get
            {
                if (_documents != null)
                {
                    foreach (var document in _documents)
                    {
                        if (document.F2DocumentType == F2DocumentType.None ||
                            document.F2DocumentType == F2DocumentType.DossierMetadataDescription)
                        {
                            yield return document.Title + document.FileExtension;
                        }
                    }
                }
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Kept by reference and read only by Attachments, so changes the caller makes to the list
        /// later show up on the next enumeration.
        /// </summary>
        private List<Document> _documents;

        public F2DossierMetaData(F2Dossier dossier, UserInfo userInfo, List<Document> documents,
            EsdhParty sender, List<EsdhParty> receivers, List<EsdhParty> ccReceivers, string senderName = null, string senderEMail = null)
        {
            _documents = documents;

            // When a sender has SpecificPartyEmail, both From and FromName come from the specific
            // fields, even if SpecificPartyName is empty. A null sender leaves both values null
            // unless the overrides below set them.
            if (sender != null)
            {
                if (!string.IsNullOrEmpty(sender.SpecificPartyEmail))
                {
                    From = sender.SpecificPartyEmail;
                    FromName = sender.SpecificPartyName;
                }
                else
                {
                    FromName = sender.Name;
                    From = sender.EMail;
                }
            }

            // The overrides run after the sender step and each one is applied on its own. A
            // non-null value wins, and an empty string still replaces the sender's value.
            if (senderName != null)
                FromName = senderName;

            if (senderEMail != null)
                From = senderEMail;

            // Select is deferred, so each party is formatted only when To or Cc is enumerated, and
            // again on every enumeration. A null list gives a null property, not an empty
            // sequence.
            To = receivers == null ? null : receivers.Select(p => GetNameAndEmailForParty(p));
            Cc = ccReceivers == null ? null : ccReceivers.Select(p => GetNameAndEmailForParty(p));

            // The dossier must not be null. Subject, OriginalSubject and Sent are copied from it
            // as they are when the object is built.
            Subject = dossier.Title;
            OriginalSubject = dossier.OriginalTitle;
            Sent = dossier.MailSendDate;
        }

        /// <summary>
        /// Formats one party for display. A distribution list gives "Name (localized
        /// Distributionlist)". Otherwise the specific pair is used when SpecificPartyEmail is set,
        /// and the plain pair when it is not. With name N and email E the result is "N (E)",
        /// because the format swaps the argument order. An empty name gives just E.
        /// </summary>
        private string GetNameAndEmailForParty(EsdhParty party)
        {
            string result = null;
            if (party.IsDistributionList)
                result = string.Format("{0} ({1})", party.Name, _("Distributionlist"));
            else
            {
                if (!string.IsNullOrEmpty(party.SpecificPartyEmail))
                {
                    if (string.IsNullOrEmpty(party.SpecificPartyName))
                        result = string.Format("{0}", party.SpecificPartyEmail);
                    else
                        result = string.Format("{1} ({0})", party.SpecificPartyEmail, party.SpecificPartyName);
                }
                else
                {
                    if (string.IsNullOrEmpty(party.Name))
                        result = string.Format("{0}", party.EMail);
                    else
                        result = string.Format("{1} ({0})", party.EMail, party.Name);
                }
            }
            return result;
        }
    }
}
