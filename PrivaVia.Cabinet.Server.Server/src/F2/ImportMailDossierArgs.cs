using PrivaVia.Castle;
using PrivaVia.CMail;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.F2UserSettings;

using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    /// <summary>
    /// Wrapper to encapsulate arguments used for <see cref="ImportMailDossier"/>.
    /// </summary>
    public class ImportMailDossierArgs
    {
        /// <summary>
        /// Source of the email, used to persist the name of the folder and the origin of the email. Also used to determine
        /// default <see cref="F2Dossier.AccessTypes"/>.
        /// 
        /// Enumeration must not be changed!
        /// </summary>
        public enum SourceTypes
        {
            /// <summary>Email resides in a personal mailbox of a single user.</summary>
            PersonalMailbox,

            /// <summary>Email resides in an E-Mailbox operated by an entire organization unit.</summary>
            UnitMailbox
        }

        /// <summary>
        /// Email to import.
        /// </summary>
        public ICMMail Mail { get; }

        /// <summary>
        /// Full content of the email, i.e. everything stored in a .eml file (SMTP header and body including attachments).
        /// </summary>
        public byte[] MailContent { get; }

        /// <summary>
        /// <see cref="Mail"/>'s unique ID that must not change while moving emails between folders (PEC mailbox folders are not based on a single file system, so the primary Outlook mail key changes whenever an email is moved).
        /// </summary>
        public string MailUniqueId { get; }

        /// <see cref="SourceTypes"/>
        public SourceTypes Source { get; }

        /// <summary>
        /// The name of the folder that the email resides in.
        /// </summary>
        public string FromFolderName { get; }

        /// <see cref="PrivaVia.Product.F2.Common.Mail.ImportAccessTypes"/>
        private PrivaVia.Product.F2.Common.Mail.ImportAccessTypes AccessType { get; }

        /// <see cref="PrivaVia.Product.F2.Common.DossierOperations.DeliveryTypes"/>
        public DeliveryTypes DeliveryType { get; }

        /// <summary>
        /// Returns true if the email originates from a personal mailbox (<see cref="SourceTypes.PersonalMailbox"/>).
        /// </summary>
        public bool FromPersonalMailbox => Source == SourceTypes.PersonalMailbox;

        /// <summary>
        /// Returns true if the email originates from an unit mailbox (<see cref="SourceTypes.UnitMailbox"/>).
        /// </summary>
        public bool FromUnitMailbox => Source == SourceTypes.UnitMailbox;

        /// <summary>
        /// Wrapper used to store arguments for <see cref="ImportMailDossier"/>.
        /// </summary>
        public ImportMailDossierArgs(ICMMail mail, byte[] mailContent, SourceTypes source, string fromFolderName, string mailUniqueId, PrivaVia.Product.F2.Common.Mail.ImportAccessTypes accessType, DeliveryTypes deliveryType)
        {
            Mail = mail;
            MailContent = mailContent;
            Source = source;
            FromFolderName = fromFolderName;
            MailUniqueId = mailUniqueId;
            AccessType = accessType;
            DeliveryType = deliveryType;

            // Validation runs after assignment. A failed check throws from the constructor, so no
            // half-valid instance escapes. Only Email and M4Mail are accepted as delivery
            // types.
            Condition.Requires(Mail, nameof(Mail)).IsNotNull();
            Condition.Requires(MailContent, nameof(MailContent)).IsNotEmpty();
            Condition.Requires(FromFolderName, nameof(FromFolderName)).IsNotEmpty();
            Condition.Requires(MailUniqueId, nameof(MailUniqueId)).IsNotEmpty();
            Condition.Requires(DeliveryType, nameof(DeliveryType)).Evaluate(dt => dt == DeliveryTypes.Email || dt == DeliveryTypes.M4Mail);
        }

        /// <see cref="F2Dossier.AccessTypes"/>
        public F2Dossier.AccessTypes GetAccessType()
        {
            // UseDefaultForMailbox gives a unit mailbox the dossier default access type, while a personal
            // mailbox uses the user's imported-mail setting. Any other value throws.
            switch (AccessType)
            {
                case PrivaVia.Product.F2.Common.Mail.ImportAccessTypes.UseDefaultForMailbox:
                    return FromUnitMailbox
                        ? F2Dossier.GetDossierDefaultAccessType(true)
                        : UserSettings.ImportedMailsAccessType;

                case PrivaVia.Product.F2.Common.Mail.ImportAccessTypes.All:
                    return F2Dossier.AccessTypes.All;

                case PrivaVia.Product.F2.Common.Mail.ImportAccessTypes.Unit:
                    return F2Dossier.AccessTypes.Unit;

                case PrivaVia.Product.F2.Common.Mail.ImportAccessTypes.Involved:
                    return F2Dossier.AccessTypes.Involved;

                default:
                    throw new System.ApplicationException($"Unknown accesstype: {AccessType}");
            }
        }

        /// <summary>
        /// This is resolved on every access, so it reflects the settings of the user current at
        /// that moment.
        /// </summary>
        private F2UserSettings UserSettings => ObjectContainer.Instance.Resolve<IF2UserSettingsHandler>().GetSettingsForUser();
    }
}
