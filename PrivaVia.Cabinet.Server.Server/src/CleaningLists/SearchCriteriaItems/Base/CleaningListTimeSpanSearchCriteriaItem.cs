/*
 * Base for month-count criteria. The stored text is parsed as an integer, so "6" becomes 6, while
 * null, non-numeric or out-of-range text leaves SearchCriteriaValue null.
 */
using PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.DBObject;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.CleaningLists.SearchCriteriaItems.Base;

public abstract class CleaningListTimeSpanSearchCriteriaItem : CleaningListSearchCriteriaItemBase
{
    public int? SearchCriteriaValue { get; set; }

    public CleaningListTimeSpanSearchCriteriaItem(CleaningListSearchCriteriaItem item) : base(item)
    {
        var parseResult = int.TryParse(item.Value, out var parsedValue);
        SearchCriteriaValue = parseResult ? parsedValue : null;
    }
}
