/*
 * Unread counts for staff inboxes. Inboxes compare equal by StaffId only, so sets and lookups
 * treat them as one inbox per staff member. The args class wraps a list of inboxes for an unread
 * count update.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.PersonalInbox
{
    public class PersonalInboxDTO
    {
        public int StaffId { get; set; }

        public string Username { get; set; }

        public int NumberOfUnread { get; set; }

        public bool NumberOfUnreadLimitExceded { get; set; }

        public List<OrganizationTrustFolder> TrustFolders { get; set; }

        /// <summary>
        /// Username "Sales" with 12 unread and the limit exceeded shows "Sales (12+)"; with 0
        /// unread it shows just "Sales".
        /// </summary>
        public string DisplayTitle => NumberOfUnread > 0 ? $"{Username} ({NumberOfUnread}{(NumberOfUnreadLimitExceded ? "+" : "")})" : Username;

        /// <summary>
        /// Equals and GetHashCode both use StaffId alone, so two instances with different unread
        /// counts still match.
        /// </summary>
        public override bool Equals(object obj) =>
            obj is PersonalInboxDTO other ? other.StaffId == StaffId : base.Equals(obj);
        
        public override int GetHashCode() => StaffId;
    }

    public class UpdateUnreadCountArgs
    {
        public List<PersonalInboxDTO> Inboxes { get; set; }

        private UpdateUnreadCountArgs() { }

        public UpdateUnreadCountArgs(List<PersonalInboxDTO> inboxes)
        {
            Inboxes = inboxes;
        }
    }
}
