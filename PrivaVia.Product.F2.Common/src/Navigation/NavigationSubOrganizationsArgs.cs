/*
 * Arguments for fetching the sub-organizations under ParentDocId, where IncludeInactive chooses
 * whether inactive ones are included.
 */
namespace PrivaVia.Product.F2.Common.Navigation
{
    public class NavigationSubOrganizationsArgs
    {
        public long ParentDocId { get; set; }
        public bool IncludeInactive { get; set; }

        public NavigationSubOrganizationsArgs()
        {
        }

        public NavigationSubOrganizationsArgs(long parentDocId, bool includeInactive)
        {
            ParentDocId = parentDocId;
            IncludeInactive = includeInactive;
        }
    }
}
