/*
 * Base for criteria whose stored text is used as is. The constructor copies the row's Value, null
 * or empty text included, without checking it.
 */
using PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.DBObject;

namespace PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.Base;

public abstract class CleaningListStringSearchCriteriaItem : CleaningListSearchCriteriaItemBase
{
    public string Value { get; set; }

    public CleaningListStringSearchCriteriaItem(CleaningListSearchCriteriaItem item) : base(item)
    {
        this.Value = item.Value;
    }
}
