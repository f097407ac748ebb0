/*
 * Parameter bag for a publish: acting user and urgent session, titles for the shadow dossier and
 * the mail, case, meeting and CShare ids, and an optional MD5 override string.
 */
using System;

namespace PrivaVia.F2.Messages.F2CShare
{
    public class F2ManagerPublishArgs
    {
        public int UserId { get; set; }
        public DateTime? UrgentSession { get; set; }

        public string ShadowDossierTitle { get; set; }
        public string MailTitle { get; set; }
        public long CaseNodeId { get; set; }
        public long MeetingId { get; set; }
        public long CShareId { get; set; }

        public bool SendPublicationDossiers { get; set; }

        public string OverrideMD5 { get; set; }
    }
}
