/*
 * Bitmask of navigation areas to refresh: each member is a distinct power of two, so Favorites |
 * Folders is 1 | 4 = 5.
 */
namespace PrivaVia.Product.F2.Common.Navigation {
    public enum TypesToUpdate {
        Favorites = 1 << 0,
        Searches = 1 << 1,
        Folders = 1 << 2,
        Meetings = 1 << 3,
        ManagementCabinet = 1 << 4,
        PersonalInboxes = 1 << 5,
        PublicDisclosures = 1 << 6,
        Parties = 1 << 7,
        ApprovalSecretariat = 1 << 8,
        /// <summary>
        /// The OR of all nine areas, which is 511.
        /// </summary>
        All = Favorites | Searches | Folders | Meetings | ManagementCabinet | PersonalInboxes | PublicDisclosures | Parties | ApprovalSecretariat
    }
}
