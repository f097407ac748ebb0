/*
 * Input for publishing meeting material: the user, the case node, meeting and share ids, the
 * titles for the shadow dossier and the mail, and flags that control how dossiers are sent.
 */
using System;

namespace PrivaVia.Product.F2.Common.F2Manager
{
    public class F2ManagerPublishArgs
    {
        public int UserId { get; set; }
        /// <summary>
        /// Nullable, so a publish can carry no urgent session time.
        /// </summary>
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
