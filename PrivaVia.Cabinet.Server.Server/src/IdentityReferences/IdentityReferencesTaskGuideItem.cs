/*
 * Item that holds a task-guide key. Its constructor sets Type to TaskGuide, so every instance
 * carries the tag without callers setting it.
 */
using PrivaVia.Product.F2.Common.IdentityReferences;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    public class IdentityReferencesTaskGuideItem : IdentityReferencesItem
    {
        public string TaskGuideKey { get; set; }
        public IdentityReferencesTaskGuideItem()
        {
            Type = IdentityReferenceItemType.TaskGuide;
        }

    }
}
